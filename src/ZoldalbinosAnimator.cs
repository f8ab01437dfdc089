/*
 * Animator for Zoldalbinos. It plays attack animations when its actor's weapon starts an attack,
 * the death animation on a death despawn, and a two-part stun for lit dizziness, raising
 * BlockingAnimationCount for each. The count goes down on the matching attack end or Lit dizziness
 * end, and the end of the death animation calls EndDespawn. m_litDizzinessEnabled is true while
 * lit dizziness lasts. m_playStunLoop makes Run replay the stun loop after a dizziness ends while
 * lit dizziness is still on. Any animation that ends while the weapon is attacking ends the base
 * attack.
 */
using System;
using UnityEngine;

using Spine.Unity;


namespace Pankapu
{
    public class ZoldalbinosAnimator : GravityActorAnimator
    {
        #region Constants

        public const string ANIMATION_NAME_STUN_01 = "OK_stun_01";
        public const string ANIMATION_NAME_STUN_02 = "OK_stun_02";

        #endregion // Constants

        #region Attributes

        public SkeletonAnimation Body;

        bool m_litDizzinessEnabled;
        bool m_playStunLoop;

        /// <summary>
        /// Shared by all instances: stun_01 plays once, then stun_02 loops.
        /// </summary>
        static AnimationInfo[] m_stunAnimations= new AnimationInfo[]
        {
            new AnimationInfo(ANIMATION_NAME_STUN_01, false),
            new AnimationInfo(ANIMATION_NAME_STUN_02, true)
        };

        #endregion // Attributes

        #region Properties

        public Zoldalbinos Target { get; protected set; }

        #endregion // Properties

        #region Unity Interface

        protected override void initializeVars()
        {
            base.initializeVars();

            m_litDizzinessEnabled = false;
            m_playStunLoop = false;
        }

        protected override void Awake()
        {
            base.Awake();

            // Skeleton is taken from Body and Target is cached after base.Awake, which the
            // handlers below rely on.
            Skeleton = Body;
            Target = Actor as Zoldalbinos;

            // Attack handlers are subscribed in Awake and removed in OnDestroy, so they stay
            // registered while the component is disabled.
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, OnAttackEndEventHandler);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Body = null;
            Target = null;

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, OnAttackEndEventHandler);
        }

        public override void Run()
        {
            base.Run();

            // Replays the stun loop on every Run call while both flags are set; m_playStunLoop is
            // cleared only by a new lit dizziness or by initializeVars.
            if(m_litDizzinessEnabled && m_playStunLoop)
            {
                PlayAnimation(ANIMATION_NAME_STUN_02, true, 0, 0);
            }
        }

        #endregion // Unity Interface

        #region ActorAnimator

        protected override void onAnimationEndEventHandler(Spine.TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);
            
            string animation = trackEntry.Animation.Name;
            if(animation == DEATH)
            {
                Actor.EndDespawn();
            }

            // This runs on any animation end, not only attack animations; Target.Weapon must be
            // assigned.
            if(Target.Weapon.IsAttacking)
            {
                Target.Weapon.EndAttackById(GetBaseAttackId(false));
            }
        }

        #endregion // ActorAnimator

        void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent attackStartEvent = args.Event as AttackStartEvent;

            if(attackStartEvent.Weapon.Owner == Actor)
            {
                // Acts only at Display, the priority this handler was registered with.
                switch(args.Priority)
                {
                    case EventDispatcher.EPriority.Display:
                        ++BlockingAnimationCount;
                        PlayBaseAttack(attackStartEvent.AttackId, attackStartEvent.Combo, false);
                        break;
                }
            }
        }

        void OnAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent attackEndEvent = args.Event as AttackEndEvent;

            if(attackEndEvent.Weapon.Owner == Actor)
            {
                switch(args.Priority)
                {
                    case EventDispatcher.EPriority.Display:
                        --BlockingAnimationCount;
                        break;
                }
            }
        }

        #region DespawnStart

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            // Only the death despawn plays an animation here; the matching blocking count is
            // raised so the death animation is not replaced.
            if(e.DespawnID.Equals(DESPAWN_ID_DEATH))
            {
                ++BlockingAnimationCount;
                PlayAnimation(DEATH, false, 0, 0);
            }
        }

        #endregion // DespawnStart

        #region Dizziness

        /// <summary>
        /// For the Lit reason, no animation name is returned and the dizziness is not stopped at an
        /// animation end, so it lasts until its end event; other reasons use the base behaviour.
        /// </summary>
        protected override void startDizziness(DizzinnessStartEvent e, out bool stopDizzinessAtAnimationEnd, out string animation)
        {
            // Lit dizziness
            if(e.Reason == EDizzinessReason.Lit)
            {
                m_litDizzinessEnabled = true;
                m_playStunLoop = false;

                stopDizzinessAtAnimationEnd = false;
                animation = string.Empty;

                // Play stun animation
                ++BlockingAnimationCount;
                PlayAnimations(m_stunAnimations);
            }
            else
            {
                base.startDizziness(e, out stopDizzinessAtAnimationEnd, out animation);
            }
        }

        protected override void endDizziness(DizzinnessEndEvent e)
        {
            base.endDizziness(e);

            // Undoes the increment made when the lit stun started.
            if(e.Reason == EDizzinessReason.Lit)
            {
                m_litDizzinessEnabled = false;

                // Remove Stun animations
                --BlockingAnimationCount;
            }

            // If lit dizziness is still on after another dizziness ended, the stun loop is flagged
            // so Run plays it again.
            if(m_litDizzinessEnabled)
            {
                m_playStunLoop = true;
            }
        }

        #endregion // Dizziness
    }
}
