/*
 * Nebula pickup for one nebula group: at start it destroys itself when the group is already
 * caught, otherwise it plays its near sound and loops the group's static animation. Looting
 * records the group as caught, optionally adds 100 to the looter's maximum life points and runs a
 * cutscene whose start plays the group's "depop" animation and tweens the looter's tint; when
 * "depop" completes the object deactivates and the cutscene stops.
 */
using System;
using UnityEngine;
using Spine.Unity;
using FMODUnity;
using Spine;

namespace Pankapu
{
    public class NebulaLoot : Loot
    {
        public bool LootLutanite = true;
        public NebulaData.ENabulaGroup NebulaGroup;
        public SkeletonAnimation Body;
        public int LutaniteIndex;

        [Header("Sounds")]
        public StudioEventEmitter NearEmitter;
        public StudioEventEmitter LootEmitter;

        private CutSceneAction m_cutSceneAction;
        private ActorAnimator m_actorAnimator;

        /// <summary>
        /// Animation name parts indexed by the integer value of NebulaGroup, e.g. "OK_" + "inyan" +
        /// "_static" for index 2.
        /// </summary>
        private static string[] s_nebulaNames = {
            string.Empty,
            "suwata",
            "inyan",
            "gehod",
            "itopia"
        };

        public override ELootType LootType
        {
            get
            {
                return ELootType.Nebula;
            }
        }

        protected override void Start()
        {
            base.Start();
            if (GameDataManager.Singleton.CurrentData.CaughtNebulas.Contains(this.NebulaGroup))
            {
                // Destroying the object also runs OnDestroy, which stops the near sound.
                Destroy(this.gameObject);
            }
            else
            {
                this.NearEmitter.Play();
                this.Body.state.SetAnimation(0, "OK_" + NebulaLoot.s_nebulaNames[(int)this.NebulaGroup] + "_static", true);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.Body = null;
            this.NearEmitter.Stop();
            this.NearEmitter = null;
            this.LootEmitter = null;
            this.m_cutSceneAction = null;
            this.m_actorAnimator = null;
        }

        protected override void Looted(LootEvent e)
        {
            this.NearEmitter.Stop();
            this.LootEmitter.Play();
            var action = new NebulaCatchAction(this.NebulaGroup);
            action.Start();
            if (this.LootLutanite)
            {
                var lutaniteAction = new FeatureMaxValueChangeAction(e.Looter);
                lutaniteAction.FeatureType = EFeatureType.LifePoints;
                lutaniteAction.Modifier = 100;
                lutaniteAction.Operation = EOperationType.Add;
                lutaniteAction.Start();
            }

            // The cutscene action is created on the first loot and reused afterwards.
            if (this.m_cutSceneAction == null)
            {
                this.m_cutSceneAction = new CutSceneAction();
            }

            this.m_actorAnimator = e.Looter.GetComponent<ActorAnimator>();
            this.m_cutSceneAction.CutSceneStart += this.OnCutSceneStartEventHandler;
            this.m_cutSceneAction.TargetedActors.Add(e.Looter as Actor, new CutSceneAction.TargetedActorInfo(true, this.Position, EAegisType.Undefined));
            this.m_cutSceneAction.DisableForcedZoomAtEnd = false;
			this.m_cutSceneAction.Start();
        }

        private void OnCutSceneStartEventHandler(object sender, EventArgs e)
        {
            this.Body.state.SetAnimation(0, "OK_" + NebulaLoot.s_nebulaNames[(int)this.NebulaGroup] + "_depop", false);
            // Complete fires for every animation finishing on the body's state, so the handler
            // below checks the animation name.
            this.Body.state.Complete += this.onAnimationCompleteEventHandler;
            this.m_actorAnimator.TweenTint(new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 1f), 1f, Pankapu.Helper.Math.EEasingType.Linear,
                0f, true, Pankapu.Helper.Math.EEasingType.Linear, 1f);
        }

        private void onAnimationCompleteEventHandler(TrackEntry trackEntry)
        {
            if (trackEntry.Animation.Name == "OK_" + NebulaLoot.s_nebulaNames[(int)this.NebulaGroup] + "_depop")
            {
                // The handler is removed before deactivating, so later completions no longer reach
                // it.
                this.Body.state.Complete -= this.onAnimationCompleteEventHandler;
                this.gameObject.SetActive(false);
                // Stopping the cutscene here ties its length to the "depop" animation.
                this.m_cutSceneAction.Stop();
            }
        }
    }
}
