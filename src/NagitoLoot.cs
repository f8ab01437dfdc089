/*
 * Nagito pickup tied to a stele, identified by Index within the current chapter, level and part;
 * when already caught or during a time trial it starts with body hidden, collider off and the
 * stele looping off, otherwise looping on. Looting plays a one-shot pop effect that hides itself
 * on completion, shuts the stele down, raises the looter's maximum action points by 100 and then
 * sets the looter's action points to the main character's TotalActionPoints.
 */
using System;
using UnityEngine;
using FMODUnity;
using Spine.Unity;
using Spine;

namespace Pankapu
{
    public class NagitoLoot : Loot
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
                return ELootType.Nagito;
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
            if (GameDataManager.Singleton.HasCaughtNagito(GameManager.Singleton.Chapter,
                GameManager.Singleton.Level, GameManager.Singleton.Part, this.Index) || GameManager.TimeTrialEnabled)
            {
                this.Collider.enabled = false;
                this.Body.SetActive(false);
                this.Stele.state.SetAnimation(0, "Nagito_Static_off", true);
            }
            else
            {
                this.Stele.state.SetAnimation(0, "Nagito_Static_on", true);
            }
        }

        protected override void Looted(LootEvent e)
        {
            this.Collider.enabled = false;
            this.Body.SetActive(false);
            this.FX.gameObject.SetActive(true);
            this.FX.state.SetAnimation(0, "Pop_bleu", false);
            this.FX.state.Complete += this.OnFXCompleteEventHandler;
            this.Stele.state.SetAnimation(0, "Nagito_Shutting_down", false);
            // Queued with no delay, so the stele loops its off state right after shutting down.
            this.Stele.state.AddAnimation(0, "Nagito_Static_off", true, 0f);
            this.LootEmitter.Play();

            var action = new FeatureMaxValueChangeAction(e.Looter);
            action.FeatureType = EFeatureType.ActionPoints;
            action.Modifier = 100;
            action.Operation = EOperationType.Add;
            action.Start();

            // This second action starts after the maximum raise was started and uses Set,
            // replacing the action points outright instead of adding.
            var action2 = ActionPool<FeatureChangeAction>.GetAction();
            action2.Target = e.Looter;
            action2.FeatureType = EFeatureType.ActionPoints;
            action2.BaseModifier = GameManager.Singleton.MainCharacter.TotalActionPoints;
            action2.Operation = EOperationType.Set;
            action2.Reason = EFeatureChangeReason.Undefined;
            action2.Start();
        }

        private void OnFXCompleteEventHandler(TrackEntry trackEntry)
        {
            // The handler detaches itself, so each loot hides the effect once.
            this.FX.state.Complete -= this.OnFXCompleteEventHandler;
            this.FX.gameObject.SetActive(false);
        }
    }
}
