/*
 * Mudjin pickup that can follow a track and whose state depends on save data: absent during time
 * trials, faded when already caught, hidden until its linked MioSplinter key object is caught, and
 * otherwise playing its near sound once the level has started. Looting shows the loot effect,
 * counts the Mudjin for the chapter only on a first catch and grants action points on every loot;
 * the object deactivates when the effect raises Disabled. m_hasLevelStartHandler and
 * m_mioSplinterCaught tell OnDestroy which dispatcher handlers to remove.
 */
using System;
using UnityEngine;
using Spine.Unity;
using FMODUnity;

namespace Pankapu
{
    public class MudjinLoot : Loot
    {
        /// <summary>
        /// Name of the loot sound parameter that receives the chapter's caught Mudjin count.
        /// </summary>
        public const string PARAM_NAME_COUNT = "count";
        public GameObject Body;
        public GameObject GlowFX;
        public AnimatorController LootFX;
        public StudioEventEmitter LootEmitter;
        public StudioEventEmitter NearEmitter;
        public KeyObjectData MioSplinter;
        public TrackFollower TrackFollower;
        public int Index;
        public int ActionPointsModifier = 100;

        private bool m_mioSplinterCaught;
        private bool m_hasLevelStartHandler;
        private bool m_alreadyCaught; // true if the Mudjin has already been caught

        public override ELootType LootType
        {
            get
            {
                return ELootType.Mudjin;
            }
        }

        protected override void Start()
        {
            base.Start();
            this.m_mioSplinterCaught = GameDataManager.Singleton.HasCaughtKeyObject(this.MioSplinter);
            this.m_alreadyCaught = false;
            if (GameManager.TimeTrialEnabled)
            {
                this.gameObject.SetActive(false);
            }
            else if (GameDataManager.Singleton.HasCaughtMudjin(GameManager.Singleton.Chapter,
                GameManager.Singleton.Level, GameManager.Singleton.Part, this.Index))
            {
                this.m_alreadyCaught = true;
                var anim = this.Body.GetComponent<SkeletonAnimation>();
                // An already caught Mudjin is drawn at 0.3 alpha without its glow but stays
                // lootable, and m_alreadyCaught keeps it from being counted again.
                anim.skeleton.a = 0.3f;
                this.GlowFX.SetActive(false);
            }
            else if (!this.m_mioSplinterCaught)
            {
                // Body and collider stay off until the key object handler sees MioSplinter caught;
                // Start runs after the base OnEnable, so this disable holds.
                EventDispatcher.Singleton.addEventHandler(EEventType.KeyObjectCatch, EventDispatcher.EPriority.Condition, this.OnKeyObjectCatchConditionEventHandler);
                this.Body.SetActive(false);
                this.Collider.enabled = false;
            }
            else if (GameManager.Singleton.LevelHasStarted)
            {
                this.NearEmitter.Play();
            }
            else
            {
                // The flag makes removeLevelStartEventHandler unregister only when this branch
                // registered the handler.
                this.m_hasLevelStartHandler = true;
                EventDispatcher.Singleton.addEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Condition, this.onLevelStartEventHandler);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.Body = null;
            this.GlowFX = null;
            this.LootFX = null;
            this.LootEmitter = null;
            this.NearEmitter.Stop();
            this.NearEmitter = null;
            this.MioSplinter = null;
            this.TrackFollower = null;
            this.removeLevelStartEventHandler();
            if (!this.m_mioSplinterCaught)
            {
                EventDispatcher.Singleton.removeEventHandler(EEventType.KeyObjectCatch, EventDispatcher.EPriority.Condition, this.OnKeyObjectCatchConditionEventHandler);
            }
        }

        public override void Run()
        {
            base.Run();
            // Unity's bool conversion skips track following when no follower or no track is
            // assigned.
            if (this.TrackFollower && this.TrackFollower.Track)
            {
                Vector3 trackPosition = this.TrackFollower.ComputePosition(Time.deltaTime);
                // Facing flips only when the new track point lies more than 0.01 behind the
                // current facing: facing right at x 5, a point at 4.98 flips it, one at 4.995 does
                // not.
                if ((this.LookingToTheRight && trackPosition.x < this.Position.x - 0.01f) || (!this.LookingToTheRight
                    && trackPosition.x > this.Position.x + 0.01f))
                {
                    this.LookingToTheRight = !this.LookingToTheRight;
                }
                this.Position = trackPosition;
            }
        }

        private void removeLevelStartEventHandler()
        {
            if (this.m_hasLevelStartHandler)
            {
                EventDispatcher.Singleton.removeEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Condition, this.onLevelStartEventHandler);
                // Clearing the flag turns later calls, such as the one in OnDestroy after the
                // handler already ran, into no-ops.
                this.m_hasLevelStartHandler = false;
            }
        }

        protected override void Looted(LootEvent e)
        {
            this.Body.SetActive(false);
            this.LootFX.Disabled += this.OnLootFXDisabled;
            this.LootFX.gameObject.SetActive(true);
            if (!this.m_alreadyCaught)
            {
                var action = new MudjinCountChangeAction();
                action.Modifier = 1;
                action.Chapter = GameManager.Singleton.Chapter;
                action.Operation = EOperationType.Add;
                action.Start();
                // The count is read after the count change action was started, so the sound gets
                // the chapter's count as the save data reports it at that moment.
                this.LootEmitter.SetParameter(PARAM_NAME_COUNT, GameDataManager.Singleton.CurrentData.ChaptersData.GetCaughtMudjinsCount(GameManager.Singleton.Chapter));
                this.LootEmitter.Play();
            }
            this.NearEmitter.Stop();
            // Action points are granted on every loot, a Mudjin caught before included, by
            // ActionPointsModifier, 100 by default.
            var apAction = ActionPool<FeatureChangeAction>.GetAction();
            apAction.Target = e.Looter;
            apAction.FeatureType = EFeatureType.ActionPoints;
            apAction.BaseModifier = this.ActionPointsModifier;
            apAction.Operation = EOperationType.Add;
            apAction.Reason = EFeatureChangeReason.Undefined;
            apAction.Start();
        }

        private void OnLootFXDisabled(object sender, EventArgs e)
        {
            this.gameObject.SetActive(false);
        }

        private void onLevelStartEventHandler(PankapuEventArgs args)
        {
            this.NearEmitter.Play();
            this.removeLevelStartEventHandler();
        }


        private void OnKeyObjectCatchConditionEventHandler(PankapuEventArgs args)
        {
            KeyObjectCatchEvent e = args.Event as KeyObjectCatchEvent;
            // Every key object catch reaches this handler; only MioSplinter reveals the Mudjin and
            // turns its collider back on.
            if (e.KeyObject == this.MioSplinter)
            {
                this.Collider.enabled = true;
                this.Body.SetActive(true);
            }
        }
    }
}
