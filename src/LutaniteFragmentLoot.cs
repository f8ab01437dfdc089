/*
 * Lutanite fragment pickup tied to a stele, identified by Index within the current chapter, level
 * and part. At start the stele loops its off animation, with body hidden and collider off, when
 * the fragment is already caught or a time trial runs, and loops its on animation otherwise.
 * Looting plays a one-shot pop effect that hides itself when complete, shuts the stele down and,
 * when the fragment count is a multiple of four, raises the looter's maximum life points by 100.
 */
using UnityEngine;
using System;
using Spine.Unity;
using FMODUnity;

namespace Pankapu
{
    public class LutaniteFragmentLoot : Loot
    {
        public GameObject Body;
        public SkeletonAnimation FX;
        public SkeletonAnimation Stele;
        public StudioEventEmitter LootEmitter;
        public int Index;

        public override ELootType LootType
        {
            get
            {
                return ELootType.LutaniteFragment;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.Body = null;
            this.FX = null;
            this.Stele = null;
            this.LootEmitter = null;
        }

        protected override void Start()
        {
            base.Start();
            string animation;
            if (GameDataManager.Singleton.HasCaughtLutaniteFragment(GameManager.Singleton.Chapter,
                GameManager.Singleton.Level, GameManager.Singleton.Part, this.Index) || GameManager.TimeTrialEnabled)
            {
                this.Collider.enabled = false;
                this.Body.SetActive(false);
                animation = "Lutanite_Static_off";
            }
            else
            {
                animation = "Lutanite_Static_on";
            }
            this.Stele.state.SetAnimation(0, animation, true);
        }

        protected override void Looted(LootEvent e)
        {
            this.Collider.enabled = false;
            this.Body.SetActive(false);
            this.FX.gameObject.SetActive(true);
            this.FX.state.SetAnimation(0, "Pop_rouge", false);
            this.FX.state.Complete += this.OnFXCompleteEventHandler;
            this.Stele.state.SetAnimation(0, "Lutanite_Shutting_down", false);
            // The off loop is queued right behind the shutting down animation with no delay.
            this.Stele.state.AddAnimation(0, "Lutanite_Static_off", true, 0f);
            this.LootEmitter.Play();

            // The test uses the count returned for these arguments: 8 gives 8 % 4 = 0 and grants
            // the raise, 9 gives 1 and does not.
            if (GameDataManager.Singleton.GetLutaniteFragmentCount(true, false) % 4 == 0)
            {
                var action = new FeatureMaxValueChangeAction(e.Looter);
                action.FeatureType = EFeatureType.LifePoints;
                action.Modifier = 100;
                action.Operation = EOperationType.Add;
                action.Reason = EFeatureChangeReason.LutaniteFragment;
                action.Start();
            }
        }

        private void OnFXCompleteEventHandler(Spine.TrackEntry trackEntry)
        {
            // The handler detaches itself, so each loot hides the effect once.
            this.FX.state.Complete -= this.OnFXCompleteEventHandler;
            this.FX.gameObject.SetActive(false);
        }
    }
}
