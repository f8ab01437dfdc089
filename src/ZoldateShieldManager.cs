/*
 * Specializes ActorManager for this type and adds no members of its own.
 */
namespace Pankapu
{
   public class ZoldateShieldManager : ActorManager<ZoldateShieldManager>
   {

   }
}
