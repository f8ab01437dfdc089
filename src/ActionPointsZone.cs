/*
 * Grants action points to the actor whose ID is Pankapu while it stays inside this 2D trigger. On
 * entry the actor gets a fresh timer and one grant at once. Each Run adds frame time to every
 * stored timer and grants once per full TimerTick elapsed. On exit the actor's entry is dropped.
 * Each grant starts a pooled feature-change action that adds ManaByTick action points, with this
 * zone as source.
 */
using UnityEngine;
using System.Collections.Generic;
using Pankapu;
using Pankapu.Helper;

namespace Pankapu
{
    [RequireComponent(typeof(Collider2D))]
    public class ActionPointsZone : GameElement
    {
        #region public Properties
        public float TimerTick = 0.5f;
        public int ManaByTick = 25;
        public override bool TriggerExitEnabledOnPause
        {
            get
            {
                return true;
            }
        }
        #endregion

        // It should know which actors are on it and how many time, each tick should recover Action points for how many time it has been on it.

        #region private vars
        private Dictionary<Actor, ActorInfo> m_targetedActors = new Dictionary<Actor, ActorInfo>();
        #endregion

        public override void Run()
        {
            base.Run();

            foreach (var info in m_targetedActors)
            {
                info.Value.Timer += Time.deltaTime;
                // The loop catches up after long frames: with TimerTick 0.5 and a timer that
                // reaches 1.2, it grants twice and leaves 0.2. Because the test is strict, a timer
                // of exactly 0.5 waits for the next frame.
                while (info.Value.Timer > TimerTick)
                {
                    gainManaForActor(info.Key);
                    info.Value.Timer -= TimerTick;
                }
            }
        }

        #region Private Methods

        private void OnTriggerEnter2D(Collider2D collider)
        {
            if (!triggerEnterEnabled)
                return;

            Actor actor;
            if (ColliderUtils.TryGetActor(collider, out actor) && actor.ActorID == EActorID.Pankapu)
            {
                // First time
                m_targetedActors[actor] = new ActorInfo();
                gainManaForActor(actor);
            }
        }

        private void OnTriggerExit2D(Collider2D collider)
        {
            if (!triggerExitEnabled)
                return;

            Actor actor;
            // Removal is not limited to Pankapu, and removing an actor that was never added does
            // nothing.
            if (ColliderUtils.TryGetActor(collider, out actor))
            {
                m_targetedActors.Remove(actor);
            }
        }

        private void gainManaForActor(Actor actor)
        {
            var featureChange = ActionPool<FeatureChangeAction>.GetAction();
            featureChange.FeatureType = EFeatureType.ActionPoints;
            featureChange.Operation = EOperationType.Add;
            featureChange.Reason = EFeatureChangeReason.SadhilSeed;
            featureChange.Source = this;
            featureChange.BaseModifier = ManaByTick;
            featureChange.Target = actor;
            featureChange.Start();
        }
        #endregion

        /// <summary>
        /// Time accumulated for one actor since its last grant.
        /// </summary>
        public class ActorInfo
        {
            public float Timer;
        }

    }
}
