/*
 * Event data tagged EEventType.Loot; Looter is typed as any GameElement, so not only actors can
 * take the Loot it carries.
 */
namespace Pankapu
{
    /// <summary>
    /// Looter takes Loot.
    /// </summary>
    public class LootEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public LootEvent()
            : base(EEventType.Loot)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public Loot Loot { get; set; }
        public GameElement Looter { get; set; }
        #endregion
    }
}
