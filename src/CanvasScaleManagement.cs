/*
 * Fits a canvas to the screen. In edit mode it only fills a missing world camera with the main
 * camera. In play mode it sets a uniform scale factor once, on Awake, from the screen size against
 * ShrinkAt.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    [ExecuteInEditMode]
    public class CanvasScaleManagement : MonoBehaviour
    {
        #region Public
        #region Unity inspector

        public Canvas           Canvas;
        public CanvasScaler     CanvasScaler;
        public Vector2 ShrinkAt = new Vector2(1280f, 1024f); 

        #endregion
        #endregion

        #region Private
        #region Unity events

        private void Awake()
        {
            // The edit-mode branch only links a missing camera; scaling is left to play mode.
            if (!Application.isPlaying)
            {
                if (!Canvas.worldCamera)
                {
                    Canvas.worldCamera = Camera.main;
                }
            }
            else
            {
                UpdateScale();
            }
        }

        #endregion

        private void UpdateScale()
        {
            Vector2 shrink = new Vector2
            (
                Screen.width / ShrinkAt.x,
                Screen.height / ShrinkAt.y
            );

            // The smaller axis ratio wins so the layout fits both ways: 1920x1080 against
            // 1280x1024 gives 1.5 and about 1.05, so the factor is about 1.05.
            float value = Mathf.Min(shrink.x, shrink.y);
            CanvasScaler.scaleFactor = value;
        }

        #endregion
    }
}
