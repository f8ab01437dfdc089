 /*
  * Declares the actor manager type for Zoldate, an empty subclass of ActorManager keyed on itself.
  */
 namespace Pankapu
{
    public class ZoldateManager : ActorManager<ZoldateManager>
    {

    }
}
