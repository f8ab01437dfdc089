/*
 * Keeps a transform centred on the main camera's x and stretched to cover the camera's full view
 * width, once per late run.
 */
using UnityEngine;

namespace Pankapu
{
    [ExecuteInEditMode]
    public class MudjinsPondAnimaParallax : GameElement
    {
        public Transform Transform;
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Transform = null;
        }
        public override bool HasLateRun { get { return true; } }

        public override void LateRun()
        {
            base.LateRun();
            updateDisplay();
        }

        private void updateDisplay()
        {
            Camera camera = null;
            camera = InSceneSingleton<GameManager>.Singleton.MainCamera.Camera;
            var cameraPosition = InSceneSingleton<GameManager>.Singleton.MainCamera.Position;
            // Only x follows the camera; y and z stay as placed.
            Transform.position = new Vector3(cameraPosition.x,
                                              Transform.position.y,
                                              Transform.position.z);
            // Width in scale units is the view width plus 1: size 5 at 16:9 gives 17.78 + 1 =
            // 18.78.
            Transform.localScale = new Vector3(camera.orthographicSize * 2f * camera.aspect + 1f, Transform.localScale.y, Transform.localScale.z);
        }
    }
}
