using Spine.Unity;

namespace Pankapu
{
    public partial class MagmatoAnimator : GravityActorAnimator
    {
    }
}
