/*
 * Stretches a quad each LateRun to cover the main game camera's orthographic view. Scale becomes
 * the view's width and height, and x and y follow the camera while z keeps its value; for example,
 * size 5 at aspect 2 gives a 20 by 10 scale.
 */
using UnityEngine;

namespace Pankapu
{
    [ExecuteInEditMode]
    public class FullscreenQuad : GameElement
    {
        public Transform Transform;

        public override bool HasLateRun
        {
            get
            {
                return true;
            }
        }

        public override void LateRun()
        {
            base.LateRun();

            GameCamera gameCamera = GameManager.Singleton.MainCamera;

            updateDisplay(gameCamera.Camera, gameCamera.Position);
        }

        private void updateDisplay(Camera camera, Vector3 cameraPosition)
        {
            float height = camera.orthographicSize * 2f;
            float width = height * camera.aspect;
            Transform.localScale = new Vector3(width, height);
            Transform.position = new Vector3(cameraPosition.x, cameraPosition.y, Transform.position.z);
        }
    }
}
