/*
 * Plays the shooter's sounds. While enabled, FlyEmitter plays on each "wingsSFX" animation event,
 * and AttackEmitter plays when the owning actor starts a non-projectile attack. Both subscriptions
 * are added in OnEnable and removed in OnDisable with matching arguments.
 */
using UnityEngine;
using Spine;
using FMODUnity;

namespace Pankapu
{
    public class UpakiShooterSoundManager : EnemySoundManager<UpakiShooter>
    {
        #region Attributes

        #region Public

        public ActorAnimator Animator;

        public StudioEventEmitter AttackEmitter;

        public StudioEventEmitter FlyEmitter;

        #endregion

        public UpakiShooterSoundManager()
        {
        }

        #endregion

        #region General Methods

        /// <summary>
        /// Flattens the object's world z to 0 once, at Start, keeping x and y.
        /// </summary>
        private void Start()
        {
            // Set Position Z at 0
            Vector3 _position = transform.position;
            _position.z = 0f;
            transform.position = _position;
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Attributes
            Animator = null;

            AttackEmitter = null;
            FlyEmitter = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Animator must be assigned before enable, because it is dereferenced without a check.
            Animator.AnimationEvent += onAnimationEvent;

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            Animator.AnimationEvent -= onAnimationEvent;

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
        }

        #region General Methods

        private void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
        {
            if (e.Data.Name == "wingsSFX")
            {
                FlyEmitter.Play();
            }
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent _attackEvent = args.Event as AttackStartEvent;

            // Only attacks owned by this Actor count, and only those where the weapon's
            // IsProjectile is false.
            if (_attackEvent.Weapon.Owner == Actor && !_attackEvent.Weapon.IsProjectile)
            {
                AttackEmitter.Play();
            }
        }

        #endregion

        #endregion
    }
}
