/*
 * Actor manager type for the Gelaflor that adds nothing to its ActorManager base.
 */
namespace Pankapu
{
    public class GelaflorManager : ActorManager<GelaflorManager>
    {

    }
}
