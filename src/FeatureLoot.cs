/*
 * Pickup that changes one feature of whoever loots it through a pooled FeatureChangeAction tagged
 * with the Loot reason, by default LifePoints with a modifier of 10 and the configured operation,
 * then plays its sound and deactivates itself.
 */
using UnityEngine;
using FMODUnity;

namespace Pankapu
{
    public class FeatureLoot : Loot
    {
        public EFeatureType Feature = EFeatureType.LifePoints;
        public float Modifier = 10f;
        public EOperationType Operation;
        public StudioEventEmitter LootEmitter;

        public override ELootType LootType
        {
            get
            {
                return ELootType.Feature;
            }
        }

        protected override void Looted(LootEvent e)
        {
            var action = ActionPool<FeatureChangeAction>.GetAction();
            action.Target = e.Looter;
            action.FeatureType = this.Feature;
            action.BaseModifier = this.Modifier;
            action.Operation = this.Operation;
            action.Source = this;
            action.Reason = EFeatureChangeReason.Loot;
            action.Start();
            this.LootEmitter.Play();
            // Deactivating also runs the base OnDisable, which unregisters this loot from Loot
            // events.
            this.gameObject.SetActive(false);
        }

        private void OnVanishAnimationEnded()
        {
        }
    }
}
