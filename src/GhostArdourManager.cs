/*
 * Declares GhostArdourManager, an ActorManager over itself with no members of its own.
 */
namespace Pankapu
{
    public class GhostArdourManager : ActorManager<GhostArdourManager>
    {
    }
}
