/*
 * Animates the ZoldaBilly boss from its controller's stuck state, its own despawns and its
 * weapon's attack and landing. PlayAppropriateAnimationImpl picks the stuck clips or the static
 * clip, and the jump despawn plays the jump clips, opened by an extra stuck-exit clip when stuck.
 * An attack by the boss's own weapon plays the falling loop, touching ground during that attack
 * plays the landing clip and effects, and the landing clip's end ends the attack. A death despawn
 * runs a separate effect skeleton that first hides the body and then ends the despawn when it
 * completes.
 */
using static Pankapu.Helper.Math;
using Spine;
using UnityEngine;

namespace Pankapu
{
    public class ZoldaBillyAnimator : ActorAnimator
    {
        public ZoldaBillyController Controller;

        public GameObject JumpFX;
        public GameObject LandFX;
        public Spine.Unity.SkeletonAnimation DeathFX;

        private ZoldaBilly m_actor;
        private Vector3 m_jumpFXLocalPosition;
        private Vector3 m_jumpFXScale;
        /// <summary>
        /// Set when the stuck clips start; it is only cleared in initializeVars, and it makes the
        /// jump start from the stuck-exit clip.
        /// </summary>
        private bool m_stuck;

        protected override void initializeVars()
        {
            m_stuck = false;
        }

        protected override void Awake()
        {
            base.Awake();

            // The jump effect's starting local offset and scale are stored before it is ever
            // detached, so each jump can be placed from the original values.
            m_jumpFXLocalPosition = JumpFX.transform.localPosition;
            m_jumpFXScale = JumpFX.transform.localScale;
            m_actor = Actor as ZoldaBilly;

            // The first skeleton in the list is the one the base animator plays clips on.
            Skeleton = Skeletons[0];
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Controller = null;
            JumpFX = null;
            LandFX = null;
            DeathFX = null;
            m_actor = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, OnGroundChangeEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, OnGroundChangeEventHandler);
        }

        protected override void PlayAppropriateAnimationImpl()
        {
            if (Controller.StuckTimerEnabled)
            {
                m_stuck = true;

                BlockingAnimationCount++;
                // The stuck intro plays once and then the second stuck clip loops until replaced.
                PlayAnimations(new ActorAnimator.AnimationInfo("OK_stuck_01", false),
                    new ActorAnimator.AnimationInfo("OK_stuck_02", true));
            }
            else 
            {
                PlayAnimation(STATIC, false);
            }
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
            {
                BlockingAnimationCount++;
                PlayAnimation(DEATH, false);

                DeathFX.gameObject.SetActive(true);
                // The effect skeleton's event hides the body and its completion ends the despawn;
                // each handler removes itself, so only the first event and first completion act.
                DeathFX.state.Event += OnDeathFXEvent;
                DeathFX.state.Complete += OnDeathFXCompleteEventHandler;

                TweenTint(new Color(1f, 1f, 1f, 0f), Color.white, .6f, EEasingType.Linear, 5f);
                GameManager.Singleton.MainCamera.ShakeShakeShake(Vector2.zero, 6.1f, true, new Vector2(1f, 1f), EEasingType.ExponentialIn);
            }
            else if (e.DespawnID == "Jump")
            {
                if (!m_stuck)
                {
                    // Only the non-stuck jump raises the blocking count; the stuck path already
                    // raised it when the stuck clips started.
                    BlockingAnimationCount++;
                    PlayAnimations(new ActorAnimator.AnimationInfo("OK_jump_01_startup", false),
                        new ActorAnimator.AnimationInfo("OK_jump_02_jump", true));
                }
                else
                {
                    PlayAnimations(new ActorAnimator.AnimationInfo("OK_stuck_03", false),
                        new ActorAnimator.AnimationInfo("OK_jump_01_startup", false),
                        new ActorAnimator.AnimationInfo("OK_jump_02_jump", true));
                }
            }
        }

        private void OnDeathFXEvent(TrackEntry trackEntry, Spine.Event e)
        {
            DeathFX.state.Event -= OnDeathFXEvent;

            Skeleton.gameObject.SetActive(false);
        }

        private void OnDeathFXCompleteEventHandler(TrackEntry trackEntry)
        {
            DeathFX.state.Complete -= OnDeathFXCompleteEventHandler;

            Actor.EndDespawn();
        }

        protected override void endDespawnImpl(DespawnEndEvent e)
        {
            base.endDespawnImpl(e);

            // A jump despawn ends with the body hidden.
            if (e.DespawnID == "Jump")
                Skeleton.gameObject.SetActive(false);
        }

        private void OnGroundChangeEventHandler(PankapuEventArgs args)
        {
            var groundChangeEvent = args.Event as GroundChangeEvent;

            // A landing only counts when the boss touches a ground while its own weapon is still
            // attacking.
            if (groundChangeEvent.Target.Equals(Actor) && groundChangeEvent.NewGround != null && m_actor.Weapon.IsAttacking)
            {
                PlayAnimation("OK_land", false);
                LandFX.SetActive(true);
                GameManager.Singleton.MainCamera.ShakeShakeShake(new Vector2(.3f, .3f), .15f, false);
            }
        }

        private void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            var attackStartEvent = args.Event as AttackStartEvent;

            if (attackStartEvent.Weapon.Owner == Actor && attackStartEvent.Weapon == m_actor.Weapon)
            {
                // The falling clip loops from the start of the attack until the landing clip
                // replaces it.
                PlayAnimation("OK_fall", true);
            }
        }

        protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);

            var name = trackEntry.Animation.name;

            if (name == "OK_land")
                m_actor.Weapon.EndAttack(false);
            else if (name == "OK_jump_01_startup")
            {
                // Detaching from the parent while keeping the world position lets the effect stay
                // where it was placed instead of following the boss.
                JumpFX.transform.SetParent((Transform)null, true);
                // The stored offset is mirrored on x by facing: an offset of (1.5, 0.2, 0) becomes
                // (-1.5, 0.2, 0) when the boss looks left, added to the animator's Position.
                JumpFX.transform.position = Position + new Vector3(this.Actor.LookingToTheRight ? m_jumpFXLocalPosition.x : -m_jumpFXLocalPosition.x, m_jumpFXLocalPosition.y, m_jumpFXLocalPosition.z);
                // The scale's x is flipped the same way so the effect faces the same direction as
                // the boss.
                JumpFX.transform.localScale = new Vector3(this.Actor.LookingToTheRight ? m_jumpFXScale.x : -m_jumpFXScale.x, m_jumpFXScale.y, m_jumpFXScale.z);
                JumpFX.SetActive(true);
            }
        }
    }
}
