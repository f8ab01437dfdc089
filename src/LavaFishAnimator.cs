/*
 * Animates the lava fish. Each LateRun it picks a rise or fall loop from the sign of the
 * behaviour's vertical velocity, and it plays the attack and death animations as blocking
 * animations. A splash effect is detached from the fish and moved to the fish's position whenever
 * it is shown. Spawning shows the splash and the skeleton. A lava despawn shows the splash, hides
 * the skeleton and ends the despawn when the splash disables; a death despawn plays DEATH and ends
 * the despawn when that animation finishes. When the fish's Weapon starts an attack, the attack
 * animation plays and its end calls Weapon.EndAttack; any other weapon owned by the fish only
 * turns on ProjectileThrowFX.
 */
using UnityEngine;

namespace Pankapu
{
    public class LavaFishAnimator : DizzyActorAnimator
    {
		/// <summary>
		/// Undefined is the starting value, and no animation is chosen for it.
		/// </summary>
		public enum EJumpState
        {
            Undefined,
            Rise,
            Fall,
        }

        #region CONSTANTS
        private const string ATTACK_ANIMATION = "OK_attack";
        private const string RISE_ANIMATION = "OK_rise";
        private const string FALL_ANIMATION = "OK_fall";
        #endregion

        #region PUBLIC_FIELDS

        /// <summary>
        /// Added to Position when placing the splash. The field is a Vector3 set from a Vector2, so
        /// z is 0.
        /// </summary>
        public Vector3 SplasFXOffset = new Vector2(0.0f, 0.82f);

        public JumpActorBehaviour Behaviour;

        public AnimatorController SplashFX;

        public GameObject ProjectileThrowFX;
        #endregion

        #region PRIVATE_FIELDS
        private Transform m_splashFXTransform;
        
        private LavaFish m_actor;

        /// <summary>
        /// Makes the first assignment count as a change even when the value equals the default
        /// Undefined.
        /// </summary>
        private bool m_jumpStateSetted;
        private EJumpState m_jumpState;
        #endregion

        #region PROTECTED_FIELDS
        protected float m_verticalVelocity;
        #endregion

        #region PROPERTIES
        public EJumpState JumpState
        {
            get
            {
                return m_jumpState;
            }
            set
            {
                // Example: setting Fall when the state is already Fall does nothing, but the very
                // first Undefined assignment still requests an animation.
                var changed = m_jumpState != value || !m_jumpStateSetted;
                m_jumpState = value;
                m_jumpStateSetted = true;

                if (changed)
                    NeedAppropriateAnimation = true;
            }
        }

        public float VerticalVelocity
        {
            get
            {
                return m_verticalVelocity;
            }
            set
            {
                // Exact float comparison, so any change in velocity sets the state. Zero or
                // negative velocity counts as Fall.
                var changed = m_verticalVelocity != value;
                m_verticalVelocity = value;

                if (changed)
                    JumpState = m_verticalVelocity > 0.0f ? EJumpState.Rise : EJumpState.Fall;
            }
        }
        #endregion

        #region UNITY_CALLBACKS
        protected override void Awake()
        {
            Skeleton = Skeletons[0];

            base.Awake();
            
            m_actor = Actor as LavaFish;
            
            m_splashFXTransform = SplashFX.GetComponent<Transform>();
            // Detached with worldPositionStays false, so the splash stays where it was placed
            // while the fish moves or its skeleton is hidden.
            m_splashFXTransform.SetParent(null, false);
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();

            Behaviour = null;

            SplashFX = null;

            ProjectileThrowFX = null;

            m_splashFXTransform = null;
            m_actor = null;
        }
        #endregion

        #region EVENT_HANDLERS
        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            var attackStartEvent = args.Event as AttackStartEvent;

            if (attackStartEvent.Weapon.Owner == Actor)
            {
                if (attackStartEvent.Weapon == m_actor.Weapon)
                {
                    // Paired with the decrement in onAttackEndEventHandler for the same weapon.
                    BlockingAnimationCount++;
                    PlayAnimation(ATTACK_ANIMATION, false);
                }
                else
                    ProjectileThrowFX.SetActive(true);
            }
        }

        private void onAttackEndEventHandler(PankapuEventArgs args)
        {
            var attackEndEvent = args.Event as AttackEndEvent;

            if (attackEndEvent.Weapon == m_actor.Weapon)
                BlockingAnimationCount--;
        }

        protected override void onAnimationEndEventHandler(Spine.TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);

            var animationName = trackEntry.Animation.Name;

            // Finishing DEATH completes the death despawn started in despawnStartImpl.
            if (animationName == DEATH)
                Actor.EndDespawn();

            else if (animationName == ATTACK_ANIMATION)
                m_actor.Weapon.EndAttack();
        }

        private void onSplashFXDisabled(object sender, System.EventArgs e)
        {
            // Unsubscribes first because spawning also shows the splash, and that splash's
            // Disabled must not end a despawn.
            SplashFX.Disabled -= onSplashFXDisabled;

            Actor.EndDespawn();
        }
        #endregion

        #region PRIVATE_METHODS
        protected override void initializeVars()
        {

        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // The splash is detached, so it is paused and resumed here to follow the animator's
            // enabled state.
            if (SplashFX)
                SplashFX.Resume();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, new PankapuEventHandler(onAttackStartEventHandler));
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, new PankapuEventHandler(onAttackEndEventHandler));
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (SplashFX)
                SplashFX.Pause();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, new PankapuEventHandler(onAttackStartEventHandler));
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, new PankapuEventHandler(onAttackEndEventHandler));
        }

        protected override void PlayAppropriateAnimationImpl()
        {
            var appropriateAnimation = string.Empty;
            var loop = true;

            switch (JumpState)
            {
                case EJumpState.Rise:
                    appropriateAnimation = RISE_ANIMATION;
                    break;
                case EJumpState.Fall:
                    appropriateAnimation = FALL_ANIMATION;
                    break;
            }

            // Undefined leaves the name empty, and nothing is played.
            if (appropriateAnimation != string.Empty)
            {
                var currentTrackEntry = Skeleton.state.GetCurrent(0);

                // Does not restart the loop when it is already playing on track 0.
                if (currentTrackEntry == null || currentTrackEntry.Animation == null || currentTrackEntry.Animation.Name != appropriateAnimation)
                    PlayAnimation(appropriateAnimation, loop);
            }
        }

        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);

            m_splashFXTransform.position = Position + SplasFXOffset;
            
            SplashFX.gameObject.SetActive(true);

            Skeleton.gameObject.SetActive(true);

            // Faces the fish toward the centre of the enemy target's main hit collider.
            LookingToTheRight = InSceneSingleton<GameManager>.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds.center.x > Position.x;
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            base.despawnStartImpl(e);

            if (e.DespawnID == LavaFish.LAVA_DESPAWN_ID)
            {
                m_splashFXTransform.position = Position + SplasFXOffset;
                SplashFX.Disabled += onSplashFXDisabled;
                SplashFX.gameObject.SetActive(true);

                // The skeleton is hidden and the splash takes over; the despawn ends in
                // onSplashFXDisabled.
                Skeleton.gameObject.SetActive(false);
            }
            else if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
            {
                BlockingAnimationCount++;
                PlayAnimation(DEATH, false);
            }
        }

        public void DisableSplashFX()
        {
            SplashFX.gameObject.SetActive(false);
        }

        public override void LateRun()
        {
            // Velocity is sampled only while the fish is spawning or spawned; otherwise the last
            // state is kept.
            if (Actor.IsSpawning || Actor.HasSpawned)
                VerticalVelocity = Behaviour.LocalVelocity.y;

            base.LateRun();
        }
        #endregion
    }
}
