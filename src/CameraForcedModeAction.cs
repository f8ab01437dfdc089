/*
 * Instant action that, on start, forces Target into Mode with the given follow transform, fixed
 * position and limits flag. It adds no events, and Target must be set before it starts.
 */
using UnityEngine;

namespace Pankapu
{
    public class CameraForcedModeAction : AbstractAction
    {
        public CameraForcedModeAction()
        {
        }

        public override EActionType Type
        {
            get { return EActionType.CameraForcedMode; }
        }

        public override bool IsInstant
        {
            get { return true; }
        }

        public GameCamera Target { get; set; }

        public GameCamera.ECameraType Mode { get; set; }

        public Transform CameraTarget { get; set; }

        public Vector2 CameraPosition { get; set; }

        public bool IgnoreLimits { get; set; }

        protected override void StartImpl()
        {
            base.StartImpl();

            Target.ForceMode(Mode, CameraTarget, CameraPosition, IgnoreLimits);
        }

    }

}
