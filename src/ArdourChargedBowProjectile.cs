/*
 * A homing arrow that flies straight along Direction for StraightDuration seconds, then turns
 * toward its target's aim point at a slightly randomised rate. It stops homing once the target
 * starts despawning, and then ends its attack when its sprite is off screen. On impact it stops
 * the trail, hides its sprite and plays the impact effect. The object deactivates only after both
 * effects report Disabled, counted down by m_fxCount. A Validator-priority hit handler cancels
 * this arrow's hits on any actor or collider other than the assigned one.
 */
using UnityEngine;
using System;

namespace Pankapu
{
	public class ArdourChargedBowProjectile : Projectile 
    {
        #region Fields

        public SpriteRenderer ArrowRenderer;
        public AnimatorController ImpactFX;
        public ParticleSystemController ArrowFX;
        public float StraightDuration = .5f;
        public float RotationSpeed = 680;
		public float RotationSpeedRandomOffset = 30;
        public float Speed = 15;

		/// <summary>
		/// Per-arrow turn rate in degrees per second. For example, 680 ± 30 gives a value between
		/// 650 and 710.
		/// </summary>
		float m_rotationSpeed;
        bool m_isAlive;
        /// <summary>
        /// Set by OnDespawnStartEventHandler; once set, homing stops and leaving view ends the
        /// attack.
        /// </summary>
        bool m_targetHasDespawn;
        Vector3 m_lastTargetPosition;

        #endregion

        #region Properties

        public Actor Target { get; set; }
        public ActorCollider TargetCollider { get; set; }
        /// <summary>
        /// Heading in world space. Initialize rotates the transform to match it, so it must be set
        /// before Initialize.
        /// </summary>
        public Vector3 Direction { get; set; }

        #endregion

        #region Projectile Behavior 

        protected override void Awake ()
		{
			base.Awake ();
			ImpactFX.Disabled += OnImpactFXDisabledEventHandler;
            ArrowFX.Disabled += OnArrowFXDisabledEventHandler;
		}
        protected override void OnDestroy()
        {
            base.OnDestroy();
            ArrowRenderer = null;
            if (ImpactFX)
            {
                ImpactFX.Disabled -= OnImpactFXDisabledEventHandler;
			}
			ImpactFX = null;
			if (ArrowFX)
			{
				ArrowFX.Disabled -= OnArrowFXDisabledEventHandler;
			}
			ArrowFX = null;
            Target = null;
            TargetCollider = null;
        }
        public override void Initialize ()
		{
			base.Initialize ();
            m_targetHasDespawn = false;
            ArrowFX.gameObject.SetActive(true);
            ArrowFX.Play();
            ArrowRenderer.enabled = true;
            // Two Disabled events, from the trail and the impact effect, must arrive before the
            // object deactivates.
            m_fxCount = 2;
			m_rotationSpeed = RotationSpeed + UnityEngine.Random.Range (-RotationSpeedRandomOffset, RotationSpeedRandomOffset);
            m_isAlive = true;
            // For example, Direction (-1,0,0) gives a z rotation of 180°.
            CachedTransform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(Direction.y, Direction.x) * Mathf.Rad2Deg);
		}
        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, OnDespawnStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Validator, OnWeaponHitEventHandler);
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, OnDespawnStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Validator, OnWeaponHitEventHandler);
        }
        public override void RunImpl (float deltaTime)
		{
		    if (m_isAlive)
			{
				// Homes only after the straight phase, while Target is non-null and not yet
				// despawning.
				if (!m_targetHasDespawn&& Target && LifeTimer > StraightDuration)
				{
                    var posTarget = (m_targetHasDespawn ? m_lastTargetPosition : (Target.ArdourBowTargeting? Target.ArdourBowTargeting.position : Target.MainWeaponHitCollider.Bounds.center)) - Position;
                    var angleTarget = Mathf.Atan2(posTarget.y, posTarget.x) * Mathf.Rad2Deg;
                    // MoveTowardsAngle turns the short way round and caps each step. For example,
                    // 680°/s at 0.016 s turns about 10.9° per frame.
                    var angle = Mathf.MoveTowardsAngle(CachedTransform.eulerAngles.z, angleTarget, m_rotationSpeed * deltaTime) * Mathf.Deg2Rad;
                    Direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
				}
                // Rotation is rebuilt from Direction every frame, including the straight phase.
                CachedTransform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(Direction.y, Direction.x)*Mathf.Rad2Deg);
                Position += Direction * Speed*deltaTime;
                // After the target despawns, the arrow keeps flying until its sprite is not
                // visible, then calls EndAttack(false).
                if (m_targetHasDespawn && !ArrowRenderer.isVisible)
				{
					EndAttack (false);
                }
            }
		}
		protected override void sendBackImpl (Vector3 normal)
		{
            // Clearing Target ends homing. The hit handler compares every hit with Target, so from
            // now on it cancels hits whose target is not null.
            Target = null;
			var eulerAngle = CachedTransform.eulerAngles.z * Mathf.Deg2Rad;
			var shapecast = new Vector3 (Mathf.Cos (eulerAngle), Mathf.Sin (eulerAngle), 0);
			var newDir = shapecast - 2 * (Vector3.Dot (shapecast, normal) * normal);
			// Unlike the basic arrow, Direction must be updated, because RunImpl rebuilds the
			// rotation from it each frame.
			Direction = newDir;
            CachedTransform.eulerAngles = new Vector3(CachedTransform.eulerAngles.x, CachedTransform.eulerAngles.y, Mathf.Atan2(newDir.y, newDir.x) * Mathf.Rad2Deg);
		}
		protected override void impactImpl ()
		{
            // Clearing m_isAlive stops movement in RunImpl.
            m_isAlive = false;
            ArrowFX.Stop();
            ArrowRenderer.enabled = false;
            ImpactFX.gameObject.SetActive(true);
		}
        void OnArrowFXDisabledEventHandler(object sender, EventArgs e)
        {
            endFX();
        }
        void OnImpactFXDisabledEventHandler (object sender, EventArgs e)
		{
            endFX();
		}
        int m_fxCount;
        /// <summary>
        /// The order of the two events does not matter. For example, trail first leaves 1, then
        /// impact reaches 0 and deactivates the object.
        /// </summary>
        void endFX()
        {
            m_fxCount--;
            if (m_fxCount == 0)
            {
                gameObject.SetActive(false);
            }
        }
        void OnDespawnStartEventHandler(PankapuEventArgs args)
        {
            DespawnStartEvent despawnStartEvent = (DespawnStartEvent)args.Event;
            if (despawnStartEvent.Target == Target)
            {
                m_targetHasDespawn = true;
                // Captures the aim point at the moment the target starts despawning.
                m_lastTargetPosition = Target.ArdourBowTargeting ? Target.ArdourBowTargeting.position : Target.MainWeaponHitCollider.Bounds.center;
            }
        }
        void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent weaponHitEvent = (args.Event as WeaponHitEvent);
            if (weaponHitEvent.Weapon == this)
            {
                // Cancels hits on other actors, and on other colliders of the assigned actor.
                if (weaponHitEvent.Target != Target || weaponHitEvent.ActorCollider != TargetCollider)
                {
                    weaponHitEvent.IsCancelled = true;
                }
            }
        }
        
        #endregion
    }
}
