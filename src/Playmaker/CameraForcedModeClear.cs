/*
 * Builds a new CameraForcedModeClearAction aimed at the configured Camera on each call.
 */
namespace Pankapu.Playmaker
{
    public class CameraForcedModeClear : AbstractPlaymakerAction
    {
        public GameCamera Camera;

        public override IAbstractAction CreateAction()
        {
            return new CameraForcedModeClearAction(){Target=Camera};
        }
    }
}
