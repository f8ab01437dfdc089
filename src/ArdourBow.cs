/*
 * Bow weapon that launches an ArdourBowProjectile on the colliderActive animation event during an
 * attack. Each shot restarts the bow flash, then replays the smoke effect from its original local
 * pose and detaches it into world space. Air bows also listen for external force zones applied to
 * their owner. They set their combo-reset rule by whether the owner's external-force combo counts
 * as grounded.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Pankapu
{
    public class ArdourBow : ThrowingWeapon
    {
        [Header("Bow")]
        public Transform Direction = null;
        public bool IsAirBow = false;

        [Header("FXs")]
        public GameObject BowAttackFX = null;
        public GameObject BowAttackSmokeFX = null;

        /// <summary>
        /// Awake-time snapshot of the smoke effect's parent and local pose, used to place it back
        /// under the bow before each shot.
        /// </summary>
        private MovableActor m_owner = null;
        private Transform m_bowAttackSmokeTransformParent = null;
        private Transform m_bowAttackSmokeTransform = null;
        private Vector3 m_bowAttackSmokeLocalPosition = Vector3.zero;
        private Vector3 m_bowAttackSmokeLocalScale = Vector3.zero;

        protected override void Awake()
        {
            base.Awake();
            // Owner is cast once here; the air-bow paths read ExternalForceComboAsGrounded through
            // it.
            m_owner = Owner as MovableActor;
            if (BowAttackSmokeFX)
            {
                m_bowAttackSmokeTransform = BowAttackSmokeFX.GetComponent<Transform>();
                m_bowAttackSmokeTransformParent = m_bowAttackSmokeTransform.parent;
                m_bowAttackSmokeLocalPosition = m_bowAttackSmokeTransform.localPosition;
                m_bowAttackSmokeLocalScale = m_bowAttackSmokeTransform.localScale;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Direction = null;
            BowAttackFX = null;
            BowAttackSmokeFX = null;
            m_owner = null;
            m_bowAttackSmokeTransformParent = null;
            m_bowAttackSmokeTransform = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (IsAirBow)
            {
                EventDispatcher.Singleton.addEventHandler(EEventType.ActorExternalForceZoneApply, EventDispatcher.EPriority.Condition, onActorExternalForceZoneApplyEventHandler);
            }
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            if (IsAirBow)
            {
                EventDispatcher.Singleton.removeEventHandler(EEventType.ActorExternalForceZoneApply, EventDispatcher.EPriority.Condition, onActorExternalForceZoneApplyEventHandler);
            }
        }

        public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
        {
            ArdourBowProjectile ardourBowProjectile = projectile as ArdourBowProjectile;

            ardourBowProjectile.Position = Position;
            // The projectile starts at the bow's position and is rotated about Z only, to point at
            // Direction. A direction of (0, 1) gives 90 degrees, and (-1, 0) gives 180.
            Vector3 dir = (Direction.position - Position).normalized;
            ardourBowProjectile.CachedTransform.eulerAngles = new Vector3(0.0f, 0.0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
        }

        protected override void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);

            if (IsAttacking && e.Data.Name == "colliderActive")
            {
                // Toggling off and then on restarts an effect that may still be active from the
                // previous shot.
                BowAttackFX.SetActive(false);
                BowAttackFX.SetActive(true);
                if (BowAttackSmokeFX)
                {
                    // Re-parenting first lets the stored local position and scale apply relative
                    // to the bow. SetParent(null) keeps that world pose but stops the smoke from
                    // following the bow afterwards.
                    m_bowAttackSmokeTransform.SetParent(m_bowAttackSmokeTransformParent);
                    m_bowAttackSmokeTransform.localPosition = m_bowAttackSmokeLocalPosition;
                    m_bowAttackSmokeTransform.localScale = m_bowAttackSmokeLocalScale;
                    m_bowAttackSmokeTransform.localEulerAngles = Vector3.zero;
                    m_bowAttackSmokeTransform.SetParent(null);
                    BowAttackSmokeFX.SetActive(false);
                    BowAttackSmokeFX.SetActive(true);
                }
                // The second argument is how far the track has already run past the event. It is
                // passed as the time already elapsed since the throw.
                ThrowProjectile(0, trackEntry.TrackTime - e.Time);
            }
        }

        protected override void onAttackStartConditionImpl()
        {
            base.onAttackStartConditionImpl();
            // Air bows refresh their reset rule at every attack start, so it follows the owner's
            // current external-force state.
            if (IsAirBow)
            {
                updateResetCombo();
            }
        }

        //-------------------------------------------------------------------//
        #region Event Handler

        private void onActorExternalForceZoneApplyEventHandler(PankapuEventArgs args)
        {
            ActorExternalForceZoneApplyEvent forceEvent = args.Event as ActorExternalForceZoneApplyEvent;
            if (forceEvent.Target == Owner)
            {
                updateResetCombo();
                // When the external force makes the combo count as grounded, the combo is also
                // reset right away.
                if (m_owner.ExternalForceComboAsGrounded)
                {
                    resetCombo();
                }
            }
        }

        #endregion

        void updateResetCombo()
        {
            // The two flags are always opposite. Grounded-style combos reset at the end of the
            // attack; other combos reset on landing.
            ResetComboAtTheEndOfAttack = m_owner.ExternalForceComboAsGrounded;
            ResetComboOnGround = !m_owner.ExternalForceComboAsGrounded;
        }
    }
}
