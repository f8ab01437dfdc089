/*
 * Declares the ItopianBall actor manager, which adds nothing to ActorManager parameterized with
 * its own type.
 */
namespace Pankapu
{
    public class ItopianBallManager : ActorManager<ItopianBallManager>
    {
    }
}
