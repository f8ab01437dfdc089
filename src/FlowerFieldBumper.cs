/*
 * Adds presentation to a bumper platform. Each time the base class triggers a jump, it plays the
 * bump sound and the POP Spine clip once, then queues the looping static clip.
 */
using Spine.Unity;
using UnityEngine;

namespace Pankapu
{
    public class FlowerFieldBumper : BumperPlatform
    {
        public SkeletonAnimation Body;
        public FMODUnity.StudioEventEmitter BumpEmitter;

        private const string ANIMATION_NAME_POP = "POP";
        private const string ANIMATION_NAME_STATIC = "static";

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Body = null;
            BumpEmitter = null;
        }

        protected override void causeJumpImpl()
        {
            base.causeJumpImpl();
            BumpEmitter.Play();

            Body.state.SetAnimation(0, ANIMATION_NAME_POP, false);
            Body.state.AddAnimation(0, ANIMATION_NAME_STATIC, true, 0f);
        }
    }
}
