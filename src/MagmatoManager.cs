/*
 * Actor manager for Magmato; all of its behaviour is inherited.
 */
namespace Pankapu
{
    public class MagmatoManager : ActorManager<MagmatoManager>
    {
    }
}
