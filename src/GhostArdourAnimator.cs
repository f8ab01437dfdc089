/*
 * Drives the Spine skeleton of a GhostArdour from dispatcher events and animation callbacks.
 * Attack, dodge and death starts raise BlockingAnimationCount and pick a clip. The matching attack
 * and dodge end events lower the counter again, so each start must stay paired with its end. An
 * invoked spawn keeps the mesh hidden until the spawn FX reports DisplayBody, and only then ends
 * the spawn. When a clip finishes, onAnimationEndEventHandler hands control back to gameplay: it
 * starts the death FX, ends the bow attack that owns the clip, or ends the dodge.
 */
using Spine;
using UnityEngine;

using static Pankapu.Helper.Math;

namespace Pankapu
{
    public class GhostArdourAnimator : GravityActorAnimator
    {
        public DeathFX DeathFX;
        [Header("SpawnFX")]
        public Transform SpawnFxPosition;
        public Vector3 SpawnFxScale = Vector3.one;

        /// <summary>
        /// Spawn FX instance lent by EnemySpawnFxManager during an invoked spawn; it is set between
        /// startSpawnImpl and the DisplayBody callback and null otherwise.
        /// </summary>
        private EnemySpawnFx m_spawnFx;

        /// <summary>
        /// Typed view of Actor, null when Actor is not a GhostArdour; it is needed to reach the two
        /// bows when an attack clip ends.
        /// </summary>
        private GhostArdour m_actor;

        /// <summary>
        /// Direction of the current dodge, kept from DodgeStart so that the later ardourDodgeMove
        /// animation event can pick the sign of the push.
        /// </summary>
        private bool m_dodgeForward;

        protected override void Awake()
        {
            base.Awake();

            // This animator drives only the first skeleton in Skeletons.
            Skeleton = Skeletons[0];

            m_actor = Actor as GhostArdour;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            DeathFX = null;
            SpawnFxPosition = null;
            m_spawnFx = null;

            m_actor = null;
        }

        protected override void initializeVars()
        {
            base.initializeVars();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
           
            EventDispatcher.Singleton.addEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Display, onDodgeStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DodgeEnd, EventDispatcher.EPriority.Display, onDodgeEndEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Display, onDodgeStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DodgeEnd, EventDispatcher.EPriority.Display, onDodgeEndEventHandler);
        }

        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);

            // Invoked spawns hide the body and let the spawn FX reveal it; any other spawn ID
            // shows the body at once.
            if (e.SpawnID == SPAWN_ID_INVOKED)
            {
                Skeleton.GetComponent<MeshRenderer>().enabled = false;

                m_spawnFx = EnemySpawnFxManager.Singleton.Display(SpawnFxPosition.position, SpawnFxScale, Actor);
                m_spawnFx.DisplayBody += onSpawnFxDisplayBodyEventHandler;
                m_spawnFx.gameObject.SetActive(true);
            }
            else
            {
                Skeleton.GetComponent<MeshRenderer>().enabled = true;
            }
        }

        private void onSpawnFxDisplayBodyEventHandler(object sender, System.EventArgs e)
        {
            // Unsubscribing makes this callback fire once per spawn, and clearing the field ends
            // this animator's use of the FX.
            m_spawnFx.DisplayBody -= onSpawnFxDisplayBodyEventHandler;
            m_spawnFx = null;

            Skeleton.GetComponent<MeshRenderer>().enabled = true;
            Actor.EndSpawn();
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            base.despawnStartImpl(e);

            if (e.DespawnID == DESPAWN_ID_DEATH)
            {
                // The death clip raises the counter and nothing here lowers it; the despawn
                // finishes through the DeathFX callbacks once the clip ends.
                ++BlockingAnimationCount;

                PlayAnimation(DEATH, false, 0, 0);
            }
        }

        private void OnDeathFXHideBodyventHandler(object sender, System.EventArgs args)
        {
            // Each DeathFX handler removes itself because both are added again every time the
            // death clip ends, so subscriptions would otherwise stack.
            DeathFX.HideBody -= OnDeathFXHideBodyventHandler;
            Skeleton.GetComponent<MeshRenderer>().enabled = false;
        }

        private void OnDeathFXEndEventHandler(object sender, System.EventArgs args)
        {
            DeathFX.FXEnd -= OnDeathFXEndEventHandler;
            Actor.EndDespawn();
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;
            // Only melee attacks by this actor are animated. AttackEnd applies the same owner and
            // projectile filter, which keeps the counter balanced.
            if (e.Weapon.Owner == Actor && !e.Weapon.IsProjectile)
            {
                ++BlockingAnimationCount;

                // The last argument selects the air variant of the attack while the actor is off
                // the ground.
                PlayBaseAttack(e.AttackId, e.Combo, !Actor.IsGrounded);
            }
        }

        private void onAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent e = args.Event as AttackEndEvent;
            if (e.Weapon.Owner == Actor && !e.Weapon.IsProjectile)
            {
                --BlockingAnimationCount;
            }
        }

        private void onDodgeStartEventHandler(PankapuEventArgs args)
        {
            DodgeStartEvent e = args.Event as DodgeStartEvent;
            if (e.Actor == Actor)
            {
                // These handlers are registered only at Display priority, so only the Display case
                // acts.
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Display:
                        {
                            ++BlockingAnimationCount;

                            m_dodgeForward = e.GoForward;
                            PlayAnimation(m_dodgeForward
                                ? DODGE_FORWARD
                                : DODGE_BACKWARD,
                                false, 0, 0);
                        }
                        break;
                }
            }
        }

        private void onDodgeEndEventHandler(PankapuEventArgs args)
        {
            DodgeEndEvent e = args.Event as DodgeEndEvent;
            if (e.Actor == Actor)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Display:
                        {
                            --BlockingAnimationCount;
                        }
                        break;
                }
            }
        }

        protected override void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);

            if (e.Data.Name == "ardourDodgeMove")
            {
                // Pushes 6 units over 0.3 s with exponential-out easing, and the sign flips with
                // both facing and dodge direction. For example, facing right and dodging forward
                // gives true ^ true = false, so 6; facing right and dodging backward gives -6;
                // facing left and dodging forward gives -6.
                Behaviour.StartOverrideHorizontalMovement((LookingToTheRight ^ m_dodgeForward) ? -6 : 6, .3f, false, EEasingType.ExponentialOut);
            }
        }

        protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);

            string name = trackEntry.Animation.Name;

            if (name == DEATH)
            {
                // The death FX is wired only after the death clip ends: HideBody hides the mesh
                // and FXEnd calls EndDespawn.
                DeathFX.HideBody += OnDeathFXHideBodyventHandler;
                DeathFX.FXEnd += OnDeathFXEndEventHandler;
                DeathFX.gameObject.SetActive(true);
            }
            else if (name.StartsWith(ATTACK_PREFIX) && m_actor.GroundBow.IsAttacking)
            {
                // An attack clip ends the attack still open on the matching bow, using
                // GetBaseAttackId for the ground (false) or air (true) variant. The IsAttacking
                // check skips a bow whose attack has already ended.
                m_actor.GroundBow.EndAttackById(GetBaseAttackId(false));
            }
            else if (name.StartsWith(ATTACK_AIR_PREFIX) && m_actor.AirBow.IsAttacking)
            {
                m_actor.AirBow.EndAttackById(GetBaseAttackId(true));
            }
            else if (name == DODGE_FORWARD || name == DODGE_BACKWARD)
            {
                // The dodge lasts exactly as long as its clip, because the end of either dodge
                // clip is what ends it on the actor.
                m_actor.EndDodge();
            }
        }
    }
}
