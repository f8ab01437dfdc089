/*
 * A hitting weapon that seizes opponents. GrappleActors scans the colliders currently inside the
 * weapon and sends a WeaponGrappleTryAction for each eligible movable opponent; if the resulting
 * try event is not blocked, one pooled WeaponGrappleActorAction is started per target. The start
 * and end events of those actions keep GrappledActors and m_grappleActions in step, and
 * HitGrappledActors and ReleaseActors work from those lists. The despawn of the owner releases
 * every grapple.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
    public class GrappleWeapon : HittingWeapon
    {
        public override bool OverrideHit
        {
            get
            {
                return true;
            }
        }

        public List<MovableActor> GrappledActors { get; private set; }
        /// <summary>
        /// Holds the running grapple actions in parallel with GrappledActors; entries are added and
        /// removed only by the start and end event handlers.
        /// </summary>
        private List<WeaponGrappleActorAction> m_grappleActions;

        protected override void Awake()
        {

            base.Awake();

            GrappledActors = new List<MovableActor>();
            m_grappleActions = new List<WeaponGrappleActorAction>();
        }

        protected override void OnEnable()
        {

            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponGrappleTry, EventDispatcher.EPriority.Condition, OnWeaponGrappleTryEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponGrappleActorStart, EventDispatcher.EPriority.Indicator, OnWeaponGrappleStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponGrappleActorEnd, EventDispatcher.EPriority.Indicator, OnWeaponGrappleEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, OnDespawnStartEventHandler);

        }

        protected override void OnDisable()
        {

            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponGrappleTry, EventDispatcher.EPriority.Condition, OnWeaponGrappleTryEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponGrappleActorStart, EventDispatcher.EPriority.Indicator, OnWeaponGrappleStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponGrappleActorEnd, EventDispatcher.EPriority.Indicator, OnWeaponGrappleEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, OnDespawnStartEventHandler);

        }

        private void OnWeaponGrappleTryEventHandler(PankapuEventArgs args)
        {

            var e = args.Event as WeaponGrappleTryEvent;
            // A blocked try grapples nobody; otherwise each target gets its own action taken from
            // ActionPool rather than newly allocated.
            if (e.Weapon == this && !e.IsBlocked)
            {
                for (int i = 0; i < e.Targets.Count; ++i)
                {

                    WeaponGrappleActorAction action = ActionPool<WeaponGrappleActorAction>.GetAction();
                    action.Target = e.Targets[i];
                    action.Weapon = this;

                    action.Start();

                }
            }

        }
        private void OnWeaponGrappleStartEventHandler(PankapuEventArgs args)
        {

            var e = args.Event as WeaponGrappleActorStartEvent;
            if (e.Weapon == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Indicator:

                        // Tracking happens here rather than where the action is started, so the
                        // lists hold only actions whose start event reached this weapon.
                        GrappledActors.Add(e.Target);
                        m_grappleActions.Add(e.Action as WeaponGrappleActorAction);

                        break;
                }
            }

        }

        private void OnWeaponGrappleEndEventHandler(PankapuEventArgs args)
        {

            var e = args.Event as WeaponGrappleActorEndEvent;
            if (e.Weapon == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Indicator:

                        GrappledActors.Remove(e.Target);
                        m_grappleActions.Remove(e.Action as WeaponGrappleActorAction);

                        break;
                }
            }

        }

        private void OnDespawnStartEventHandler(PankapuEventArgs args)
        {

            DespawnStartEvent evt = args.Event as DespawnStartEvent;
            // Only the despawn of this weapon's owner matters; other actors' despawns are ignored.
            if (evt.Target == Owner)
            {
                ReleaseActors();
            }

        }

        protected void GrappleActors()
        {

            int cpt = m_collidersInside.Count;
            for (int i = 0; i < cpt; ++i)
            {

                Collider2D collider = m_collidersInside[i];
                Actor ennemy;
                ActorCollider ennemyCollider;
                // A fresh list per collider, so each eligible collider produces its own
                // WeaponGrappleTryAction holding a single actor.
                List<MovableActor> targets = new List<MovableActor>();

                if (Helper.ColliderUtils.IsAnOpponent(Owner, collider, ActorCollider.EType.WeaponHit, out ennemy, out ennemyCollider))
                {

                    // Actors of the owner's own type are skipped even when IsAnOpponent accepts
                    // them, as are non-movable actors and actors already grappled.
                    if (ennemy.ActorType != Owner.ActorType)
                    {

                        MovableActor ennemyMovableActor = ennemy as MovableActor;
                        if (ennemyMovableActor != null && !GrappledActors.Contains(ennemyMovableActor))
                        {

                            targets.Add(ennemyMovableActor);

                        }

                    }

                }

                if (targets.Count > 0)
                {

                    var action = new WeaponGrappleTryAction(targets);
                    action.Weapon = this;
                    action.Start();

                }

            }

        }

        public void HitGrappledActors() {

            for (int i=0;i<GrappledActors.Count;++i)
            {

                Actor target = GrappledActors[i];
                // Hits each grappled actor directly as an Actor hit, passing no collider or other
                // details.
                Hit(EWeaponHitType.Actor, target, null, null, null, null);

            }

        }

        public void ReleaseActors()
        {
            // Iterates from the end because stopping an action can raise its end event, whose
            // handler removes it from m_grappleActions; counting down keeps the remaining indices
            // valid.
            for (int i=m_grappleActions.Count-1;i>=0;--i)
            {

                m_grappleActions[i].Stop();

            }

        }

    }
}
