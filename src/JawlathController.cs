/*
 * Runs the per-frame AI of the Jawlath, which only moves by jumping. compute attacks the target
 * when it overlaps WeaponCollider and AttackDelay has passed, and turns to face the target after a
 * hit. It starts the jump startup clip whenever the Jawlath is grounded, not attacking and able to
 * jump. The animator's callbacks chain the jump: a completed startup calls StartJump, the rise
 * clip's start begins movement, and touching ground ends it. On spawn, the patrol limits are
 * detached from the actor and ordered left to right.
 */
using UnityEngine;
using Spine;

namespace Pankapu
{
    public class JawlathController : RunnerBasicController<Jawlath>
    {
        public JawlathAnimator Animator;

        public BoxCollider2D WeaponCollider;

        public Transform LimitsTransform;

        public float AttackDelay = 0.7f;

        private bool m_turnToTarget;

        private float m_attackTimer;

        public bool IsJumping
        {
            get
            {
                // Returns true in the air, and also on the ground while the startup or recover
                // clip on track 0 is unfinished. This stops the controller from starting another
                // jump and the animator from switching to idle.
                if (!Actor.IsGrounded)
                {
                    return true;
                }
                if ((bool)Animator.Skeleton && Animator.Skeleton.state != null)
                {
                    TrackEntry current = Animator.Skeleton.state.GetCurrent(0);
                    if (current != null)
                    {
                        string name = current.Animation.Name;
                        if (!current.IsComplete && (name.Equals("OK_jump_00_startup") || name.Equals("OK_jump_04_recover")))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        protected override void initializeVars()
        {
            m_turnToTarget = false;
            // Starts at infinity so the first contact can attack without waiting.
            m_attackTimer = float.PositiveInfinity;
        }

        protected override void Awake()
        {
            base.Awake();
            Animator.AnimationStart += OnAnimationStarted;
            Animator.AnimationEnd += OnAnimationEnded;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if ((bool)Animator)
            {
                Animator.AnimationStart -= OnAnimationStarted;
                Animator.AnimationEnd -= OnAnimationEnded;
            }
            Animator = null;
            WeaponCollider = null;
            LimitsTransform = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Display, onSpawnStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Display, onDizzinessStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Display, onSpawnStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Display, onDizzinessStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
        }

        protected override void compute(float deltaTime)
        {
            if (!Actor.IsDizzy)
            {
                m_attackTimer += deltaTime;
                // The turn toward the target waits until the current jump, including its grounded
                // startup and recover, is over.
                if (m_turnToTarget && !IsJumping)
                {
                    LookingToTheRight = (InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > Position.x);
                    m_turnToTarget = false;
                }
                if (Actor.IsMoving)
                {
                    // Movement lasts only for the airborne part of a jump: touching ground ends
                    // it, and while airborne Move carries the actor.
                    if (Actor.IsGrounded)
                    {
                        Actor.EndMovement();
                    }
                    else
                    {
                        Move();
                    }
                }
                if (!Actor.Weapon.IsAttacking && InSceneSingleton<GameManager>.Singleton.EnemyTarget.IsInGame && InSceneSingleton<GameManager>.Singleton.EnemyTarget.IsTouchingWeaponHitCollider(WeaponCollider) && m_attackTimer > AttackDelay)
                {
                    // Ends movement first, so an attack starting mid-jump stops horizontal motion.
                    Actor.EndMovement();
                    Actor.Weapon.Use();
                    m_attackTimer = 0f;
                }
                // Restarts the jump cycle once nothing else is running. Because IsJumping is true
                // while the startup clip plays, this fires once per jump.
                if (!IsJumping && !Actor.Weapon.IsAttacking && Actor.CanJump())
                {
                    Animator.PlayAnimation("OK_jump_00_startup", false, 0f, 0f);
                }
            }
        }

        private void onSpawnStartEventHandler(PankapuEventArgs args)
        {
            SpawnStartEvent spawnStartEvent = (SpawnStartEvent)args.Event;
            if (spawnStartEvent.Target == Actor)
            {
                // Unparenting with worldPositionStays false turns the old local values into world
                // values. The limits then stop following the actor, and the holder is placed at
                // the spawn position.
                LimitsTransform.SetParent(null, false);
                // Swaps the limits when both exist and are out of order. For example, a left limit
                // at x=5 and a right limit at x=2 become left 2 and right 5.
                if ((bool)PatrolLeftLimit && (bool)PatrolRightLimit && PatrolLeftLimit.position.x > PatrolRightLimit.position.x)
                {
                    Transform patrolRightLimit = PatrolRightLimit;
                    PatrolRightLimit = PatrolLeftLimit;
                    PatrolLeftLimit = patrolRightLimit;
                }
                LimitsTransform.position = Position;
            }
        }

        private void onDizzinessStartEventHandler(PankapuEventArgs args)
        {
            DizzinnessStartEvent dizzinnessStartEvent = (DizzinnessStartEvent)args.Event;
            if (dizzinnessStartEvent.Actor == Actor)
            {
                // A Jawlath that turns dizzy mid-jump is put straight onto the ground.
                Behaviour.WarpToGround();
            }
        }

        private void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent weaponHitEvent = (WeaponHitEvent)args.Event;
            if (weaponHitEvent.Target == Actor)
            {
                m_turnToTarget = true;
            }
        }

        private void OnAnimationStarted(TrackEntry trackEntry)
        {
            string name = trackEntry.Animation.Name;
            // Movement starts with the rise clip and not with StartJump, so horizontal travel
            // begins when the body visibly leaves the ground.
            if (!Actor.IsMoving && name.Equals("OK_jump_01_rise"))
            {
                Actor.StartMovement();
            }
        }

        private void OnAnimationEnded(TrackEntry trackEntry)
        {
            string name = trackEntry.Animation.Name;
            // IsComplete separates a startup that finished from one cut off by another clip, so an
            // interrupted startup does not launch a jump.
            if (trackEntry.IsComplete && name.Equals("OK_jump_00_startup"))
            {
                Actor.StartJump(true);
            }
        }
    }
}
