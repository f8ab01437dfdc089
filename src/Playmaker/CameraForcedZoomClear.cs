/*
 * Creates a CameraForcedZoomClearAction for the configured Camera, passed through its constructor,
 * on each call.
 */
namespace Pankapu.Playmaker
{
    public class CameraForcedZoomClear : AbstractPlaymakerAction
    {
        public GameCamera Camera;

        public override IAbstractAction CreateAction()
        {
            CameraForcedZoomClearAction action = new CameraForcedZoomClearAction(Camera);
			return action;
        }
    }
}
