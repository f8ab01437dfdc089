/*
 * Instant action given its camera at construction. On start it calls DisableForcedZoom on that
 * camera and creates no events.
 */
namespace Pankapu
{
    public class CameraForcedZoomClearAction : AbstractAction
    {
        public CameraForcedZoomClearAction(GameCamera target)
        {
            Target = target;
        }

        public override EActionType Type
        {
            get { return EActionType.CameraForcedZoomClear; }
        }

        public override bool IsInstant
        {
            get { return true; }
        }

        public GameCamera Target { get; set; }

        protected override void StartImpl()
        {
            base.StartImpl();


            Target.DisableForcedZoom();
        }
    }
}
