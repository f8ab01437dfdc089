/*
 * Decides each frame when the Gelaflor attacks, runs and turns. compute uses the weapon when the
 * enemy target's hit box overlaps WeaponRange converted to world space, then blocks further
 * attacks for a random pause between AttackMinDelay and AttackMaxDelay. A run plays "OK_run" once,
 * and IsRunning stays true until the animator reports that this animation ended. Being hit sets a
 * flag that turns the Gelaflor toward the target on a later frame when it is not running. Nothing
 * in compute runs while the actor is dizzy.
 */
using Spine;
using UnityEngine;

namespace Pankapu
{
    public class GelaflorController : RunnerBasicController<Gelaflor>
    {
        public GelaflorAnimator Animator;
        /// <summary>
        /// Local-space rectangle given as x, y, width and height; it is converted to world space
        /// every frame before the overlap test.
        /// </summary>
        public Rect WeaponRange = new Rect(0, 0, 5, 5);
        public bool Immobile;
        public bool ImmobileTurnToTarget;
        public float AttackMinDelay = 2.5f;
        public float AttackMaxDelay = 3f;
        private bool m_turnToTarget;
        /// <summary>
        /// The timer fields form a cooldown: while it is enabled, the timer climbs toward the
        /// duration and no attack can start.
        /// </summary>
        private bool m_pauseBetweenAttackTimerEnabled;
        private float m_pauseBetweenAttackTimer;
        private float m_pauseBetweenAttackTimerDuration;
        public bool IsRunning { get; private set; }

        protected override void initializeVars()
        {
            m_pauseBetweenAttackTimerEnabled = false;
            m_pauseBetweenAttackTimer = 0;
            m_pauseBetweenAttackTimerDuration = 0;
            IsRunning = false;
            m_turnToTarget = false;
        }

        protected override void Awake()
        {
            base.Awake();
            // The animator subscription lasts from Awake to OnDestroy, while the dispatcher
            // handler follows enable and disable.
            Animator.AnimationEnd += OnAnimationEnded;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The Unity object check skips unsubscribing when the animator is already destroyed.
            if (Animator)
            {
                Animator.AnimationEnd -= OnAnimationEnded;
            }
            Animator = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
        }
        
        protected override void compute(float deltaTime)
        {
            if (!Actor.IsDizzy)
            {
                // The cooldown advances only when the actor is not dizzy; a 2.7 s pause at a
                // deltaTime of 0.02 takes 135 frames.
                if (m_pauseBetweenAttackTimerEnabled == true)
                {
                    m_pauseBetweenAttackTimer += deltaTime;
                    if (m_pauseBetweenAttackTimer >= m_pauseBetweenAttackTimerDuration)
                        m_pauseBetweenAttackTimerEnabled = false;
                }

                if (!IsRunning)
                {
                    // An attack also needs the target to be in game and the Gelaflor to be on the
                    // ground.
                    if (m_pauseBetweenAttackTimerEnabled == false 
                        && InSceneSingleton<GameManager>.Singleton.EnemyTarget.IsInGame
                        && Actor.IsGrounded)
                    {
                        Rect weaponRange = Pankapu.Helper.Math.ConvertFromLocalToWorldSpace(m_transform, WeaponRange, true);
                        Bounds targetBounds = InSceneSingleton<GameManager>.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds;
                        // Bounds give a center and a size, but Rect needs the minimum corner: a
                        // center of (4, 1) and a size of (2, 2) give Rect(3, 0, 2, 2).
                        Rect targetRange = new Rect(targetBounds.center.x - (targetBounds.size.x / 2),
                                                    targetBounds.center.y - (targetBounds.size.y / 2),
                                                    targetBounds.size.x, targetBounds.size.y);
                        if (weaponRange.Overlaps(targetRange))
                        {
                            if(m_pauseBetweenAttackTimerEnabled == false)
                            {
                                Actor.Weapon.Use();
                                m_pauseBetweenAttackTimer = 0;
                                // With the defaults, the next attack is blocked for a random 2.5
                                // to 3 seconds.
                                m_pauseBetweenAttackTimerDuration = Random.Range(AttackMinDelay, AttackMaxDelay);
                                m_pauseBetweenAttackTimerEnabled = true;
                            }
                        }
                    }

                    // The hit flag is used up only when the Gelaflor is not running and not
                    // immobile, so a hit taken mid-run turns it after the run.
                    if(!Immobile && m_turnToTarget)
                    {
                        LookingToTheRight = InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > Position.x;
                        m_turnToTarget = false;
                    }
                }

                // Movement, turning and starting a run happen only while no weapon attack is in
                // progress.
                if (!Actor.Weapon.IsAttacking)
                {
                    if (Immobile)
                    {
                        // An immobile Gelaflor with ImmobileTurnToTarget faces the target on every
                        // frame it is not attacking, and any pending hit flag is cleared.
                        if (ImmobileTurnToTarget)
                        {
                            LookingToTheRight = InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > Position.x;
                            m_turnToTarget = false;
                        }
                    }
                    else if (Actor.IsMoving)
                    {
                        Move();
                    }

                    // A run plays "OK_run" once, without looping. IsRunning stays true until
                    // OnAnimationEnded sees that animation finish, so each run lasts one
                    // animation.
                    if (!IsRunning && !Immobile && Actor.CanMove())
                    {
                        Animator.PlayAnimation("OK_run", false, 0f, 0f);
                        IsRunning = true;
                    }
                }
            }
        }

        private void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent e = args.Event as WeaponHitEvent;
            if (e.Target == Actor)
            {
                // Only hits on this actor set the turn flag; compute reads and clears it.
                m_turnToTarget = true;
            }
        }

        void OnAnimationEnded(Spine.TrackEntry trackEntry)
        {
            string animationName = trackEntry.Animation.Name;
            if (animationName == "OK_run")
            {
                IsRunning = false;
            }
        }
    }
}
