/*
 * On Awake, records the object's parent and its local position, scale and rotation; each time it
 * is enabled, it is detached to the scene root.
 */
using UnityEngine;

namespace Pankapu
{
    public class KeepLocalPosition : MonoBehaviour
    {
        Transform m_parent;
        Transform m_transform;

        Vector3 m_localPosition;
        Vector3 m_localScale;
        Vector3 m_localEulerAngles;

        void Awake()
        {
            m_transform = GetComponent<Transform>();
            m_parent = m_transform.parent;
            m_localPosition = m_transform.localPosition;
            m_localScale = m_transform.localScale;
            m_localEulerAngles = m_transform.localEulerAngles;
        }

        void OnDestroy()
        {
            m_parent = null;
            m_transform = null;
        }

        void OnEnable()
        {
            // If it was moved under another parent, it is first put back under the recorded one
            // with its recorded local values. This way it detaches from its original place.
            if (m_parent && m_transform.parent != m_parent)
            {
                m_transform.SetParent(m_parent);
                m_transform.localPosition = m_localPosition;
                m_transform.localScale = m_localScale;
                m_transform.localEulerAngles = m_localEulerAngles;
            }

            // Keeps the world pose but stops following the parent.
            m_transform.SetParent(null);
        }
    }
}
