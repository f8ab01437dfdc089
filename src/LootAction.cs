/*
 * Instant action reporting that a loot was collected. The constructor sets the loot, the looter is
 * set afterwards, and each start copies both into a new LootEvent.
 */
using UnityEngine;

namespace Pankapu
{
    public class LootAction : AbstractAction
    {
        public LootAction(Loot target)
        {
            Loot = target;
        }

        public override EActionType Type { get { return EActionType.Loot; } }

        public override bool IsInstant { get { return true; } }

        public Loot Loot { get; set; }
        /// <summary>
        /// The constructor does not set this, so it stays null unless assigned before the action
        /// starts.
        /// </summary>
        public GameElement Looter { get; set; }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            LootEvent lootEvent = new LootEvent();
            lootEvent.Loot = Loot;
            lootEvent.Looter = Looter;
            StartEvents.Add(lootEvent);
        }
    }
}
