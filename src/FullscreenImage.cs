/*
 * In Awake, sizes a UI RectTransform to cover the whole screen while keeping InitialSize's aspect
 * ratio. For example, a 16:9 image on a 1024x768 screen becomes about 1365.3x768 and overflows at
 * the sides.
 */
using UnityEngine;

namespace Pankapu
{
    public class FullscreenImage : MonoBehaviour
    {
        public RectTransform Transform;
        public Vector2 InitialSize;
        private float m_ratio;

        private void Awake()
        {
            m_ratio = InitialSize.x / InitialSize.y;
            UpdateScale();
        }

        private void UpdateScale()
        {
            float screenRatio = (float)Screen.width / (float)Screen.height;
            if (m_ratio > screenRatio)
            {
                Transform.sizeDelta = new Vector2(Screen.height * m_ratio, Screen.height);
            }
            else
            {
                Transform.sizeDelta = new Vector2(Screen.width, Screen.width / m_ratio);
            }
        }
    }
}
