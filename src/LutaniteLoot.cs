/*
 * Lutanite pickup identified by Index within the current chapter, level and part; it deactivates
 * at start when already caught or during a time trial. Looting deactivates it and adds 100 to the
 * looter's maximum life points.
 */
using UnityEngine;

namespace Pankapu
{
    public class LutaniteLoot : Loot
    {
        public int Index;

        public override ELootType LootType
        {
            get
            {
                return ELootType.Lutanite;
            }
        }

        protected override void Start()
        {
            base.Start();

            if (GameDataManager.Singleton.HasCaughtLutanite(GameManager.Singleton.Chapter,
                GameManager.Singleton.Level, GameManager.Singleton.Part, this.Index) || GameManager.TimeTrialEnabled)
            {
                this.gameObject.SetActive(false);
            }
        }

        protected override void Looted(LootEvent e)
        {
            // Deactivation also unregisters the loot from Loot events through the base OnDisable.
            this.gameObject.SetActive(false);
            var action = new FeatureMaxValueChangeAction(e.Looter);
            action.FeatureType = EFeatureType.LifePoints;
            action.Modifier = 100;
            action.Operation = EOperationType.Add;
            action.Start();
        }
    }
}
