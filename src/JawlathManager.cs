/*
 * Declares the Jawlath actor manager, which adds nothing to ActorManager parameterized with its
 * own type.
 */
namespace Pankapu
{
    public class JawlathManager : ActorManager<JawlathManager>
    {
    }
}
