/*
 * Key object pickup that deactivates at start when the save data already records it as caught and
 * otherwise plays its nearby sound. Looting starts the catch action, swaps the body for the loot
 * effect, switches from the near sound to the loot sound and deactivates the object once the
 * effect raises Disabled.
 */
using UnityEngine;
using FMODUnity;
using System;

namespace Pankapu
{
    /// <summary>
    /// ExecuteInEditMode makes Unity run Start in the editor as well, so the save-data check and
    /// the near sound also happen outside play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class KeyObjectLoot : Loot
    {
        public KeyObjectData Data;
        public GameObject Body;
        public ParticleSystemController LootFX;
        [Header("SFX")]
        public StudioEventEmitter NearEmitter;
        public StudioEventEmitter LootEmitter;

        public override ELootType LootType
        {
            get
            {
                return ELootType.KeyObject;
            }
        }

        protected override void Start()
        {
            base.Start();
            if (GameDataManager.Singleton.HasCaughtKeyObject(this.Data))
            {
                this.gameObject.SetActive(false);
            }
            else
            {
                this.NearEmitter.Play();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.Data = null;
            this.Body = null;
            this.LootFX = null;
            this.NearEmitter = null;
            this.LootEmitter = null;
        }

        protected override void Looted(LootEvent e)
        {
            var action = new KeyObjectCatchAction(this.Data);
            action.Start();
            this.Body.SetActive(false);
            this.LootFX.Disabled += this.onLootFxDisabledEventHandler;
            this.LootFX.gameObject.SetActive(true);
            this.NearEmitter.Stop();
            this.LootEmitter.Play();
        }

        private void onLootFxDisabledEventHandler(object sender, EventArgs e)
        {
            this.gameObject.SetActive(false);
        }
    }
}
