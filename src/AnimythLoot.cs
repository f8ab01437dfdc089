/*
 * Animyth pickup that deactivates itself at start when the save data already records its ID as
 * caught. When looted it starts the catch action, stops the floating motion, swaps the body for
 * the loot particle effect and waits for that effect to raise Disabled before deactivating the
 * whole object.
 */
using UnityEngine;
using System;
using FMODUnity;

namespace Pankapu
{
    public class AnimythLoot : Loot
    {
        public AnimythData Data;
        public GameObject Body;
        public ParticleSystemController LootFX;
        public StudioEventEmitter LootSoundEmitter;
        public FloatingObject FloatingObject;

        public override ELootType LootType
        {
            get
            {
                return ELootType.Animyth;
            }
        }

        protected override void Start()
        {
            base.Start();
            if (GameDataManager.Singleton.HasCaughtAnimyth(this.Data.ID))
            {
                this.gameObject.SetActive(false);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.Data = null;
            this.Body = null;
            this.LootFX = null;
            this.LootSoundEmitter = null;
            this.FloatingObject = null;
        }

        protected override void Looted(LootEvent e)
        {
            var action = new AnimythCatchAction(this.Data);
            action.Start();
            this.FloatingObject.enabled = false;
            this.Body.SetActive(false);
            this.LootFX.Disabled += this.LootFX_Disabled;
            this.LootFX.gameObject.SetActive(true);
            // The emitter is optional: Unity's bool conversion skips the sound when no emitter is
            // assigned or it was destroyed.
            if ((bool)this.LootSoundEmitter)
            {
                this.LootSoundEmitter.Play();
            }
        }

        /// <summary>
        /// Waiting for the effect's Disabled event keeps the object active until the loot effect
        /// has ended.
        /// </summary>
        private void LootFX_Disabled(object sender, EventArgs e)
        {
            this.gameObject.SetActive(false);
        }
    }
}
