/*
 * Animates a ZoldateBoots actor with two Spine skeletons: Skeletons[0] for normal play, chosen in
 * Awake and on every spawn, and Skeletons[1] for death. An attack start on a weapon the actor owns
 * raises BlockingAnimationCount. It then plays the base attack for the melee weapon, or STOMP for
 * any other weapon, and the matching attack end lowers the count. When DEATH finishes, the despawn
 * ends; when an animation with the attack prefix finishes, the melee attack ends; when STOMP
 * finishes, the stunning attack ends.
 */
using UnityEngine;
using Spine.Unity;
using System;
using Spine;

namespace Pankapu {
    public class ZoldateBootsAnimator : GravityActorAnimator
    {
        #region Properties

        public ZoldateBoots Target { get; protected set; }

        #endregion

        #region Consts

        public static string STOMP = "OK_stomp";

        #endregion


        #region Protected methods

        protected override void initializeVars()
        {
            base.initializeVars();
        }

        protected override void Awake()
        {
            base.Awake();

            // Set after base.Awake. startSpawnImpl sets it again because despawnStartImpl switches
            // to the death skeleton.
            Skeleton = Skeletons[0];

            Target = Actor as ZoldateBoots;

            // Added in Awake and removed in OnDestroy, so these handlers stay registered while the
            // component is disabled.
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, OnAttackEndEventHandler);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        
            Target = null;

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, OnAttackEndEventHandler);
        }

        protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);

            string animationName = trackEntry.Animation.Name;

            if(animationName == DEATH)
            {
                Actor.EndDespawn();
            }
            // These are separate checks, so a name that matches more than one of them triggers
            // each matching action.
            if(animationName.StartsWith(ATTACK_PREFIX))
            {
                Target.MeleeWeapon.EndAttackById(GetBaseAttackId());
            }
            if(animationName == STOMP)
            {
                Target.StunningWeapon.EndAttack(false);
            }
        }

        #region Handlers

        private void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;

            if(e.Weapon.Owner == Actor)
            {
                switch(args.Priority)
                {
                    case EventDispatcher.EPriority.Display:
                    {
                        ++BlockingAnimationCount;

                        // Any owned weapon other than the melee one, such as the stunning weapon,
                        // plays STOMP.
                        if(e.Weapon == Target.MeleeWeapon)
                        {
                            PlayBaseAttack(e.AttackId, e.Combo);
                        }
                        else
                        {
                            PlayAnimation(STOMP);
                        }
                    }
                    break;
                }
            }
        }

        private void OnAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent e = args.Event as AttackEndEvent;

            if(e.Weapon.Owner == Actor)
            {
                switch(args.Priority)
                {
                    case EventDispatcher.EPriority.Display:
                    {
                        --BlockingAnimationCount;
                    }
                    break;
                }
            }
        }

        #endregion

        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);
            
            Skeleton = Skeletons[0];
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            switch(e.DespawnID)
            {
                case DESPAWN_ID_DEATH:
                {
                    // Switches to the second skeleton before playing DEATH, so the death animation
                    // runs on it.
                    Skeleton = Skeletons[1];
                    ++BlockingAnimationCount;
                    PlayAnimation(DEATH);
                }
                break;
            }
        }

        #endregion
    }
}
