/*
 * Declares the Jawlath flame manager, which adds nothing to ActorManager parameterized with its
 * own type.
 */
namespace Pankapu
{
    public class JawlathFlameManager : ActorManager<JawlathFlameManager>
    {
    }
}
