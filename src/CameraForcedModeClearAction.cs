/*
 * Instant action that sets ForcedModeEnabled to false on Target when it starts. It creates no
 * events, and Target must be set beforehand.
 */
namespace Pankapu
{
    public class CameraForcedModeClearAction : AbstractAction
    {
        public CameraForcedModeClearAction()
        {
        }

        public override EActionType Type
        {
            get { return EActionType.CameraForcedModeClear; }
        }

        public override bool IsInstant
        {
            get { return true; }
        }

        public GameCamera Target { get; set; }

        protected override void StartImpl()
        {
            base.StartImpl();

            Target.ForcedModeEnabled = false;
        }
    }
}
