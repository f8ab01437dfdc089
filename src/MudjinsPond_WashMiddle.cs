/*
 * Shows only the body variant chosen through Body and starts its Loop animation at a random point
 * in the cycle.
 */
using UnityEngine;

namespace Pankapu
{
[ExecuteInEditMode]
public class MudjinsPond_WashMiddle : MonoBehaviour
{
    public GameObject[] Bodies;

    [SerializeField]
    private GameObject m_body;

    public GameObject Body
    {
        get { return m_body; }
        // Visibility is refreshed only through this setter, and only when the value changes; a
        // null Body hides every entry in Bodies.
        set
        {
            if (m_body != value)
            {
                m_body = value;
                UpdateBodyVisibility();
            }
        }
    }

    public void UpdateBodyVisibility()
    {
        for (int i = 0; i < Bodies.Length; i++)
        {
            GameObject body = Bodies[i];
            body.gameObject.SetActive(body == Body);
        }
    }

    private void Start()
    {
        Body.GetComponent<Animator>().Play("Loop", -1, Random.Range(0f, 1f));
    }

    private void OnDestroy()
    {
        Bodies = null;
        m_body = null;
    }
}
}
