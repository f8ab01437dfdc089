/*
 * Plays the sounds of a Zoldate actor. A "moveSFX" Spine event relayed by Animator plays
 * MoveEmitter, and an attack start or end on a weapon this actor owns plays or stops
 * AttackEmitter. The animation hook is added in Start and removed in OnDestroy, while the
 * dispatcher handlers at the Condition priority follow OnEnable and OnDisable.
 */
using UnityEngine;
using Pankapu;

namespace Pankapu
{
    public class ZoldateSoundManager : EnemySoundManager<Zoldate>
    {
        public ActorAnimator Animator;
        public FMODUnity.StudioEventEmitter MoveEmitter;
        public FMODUnity.StudioEventEmitter AttackEmitter;

        void Start()
        {
            Animator.AnimationEvent += onAnimationEvent;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unity treats a destroyed Animator as false, so the unsubscribe is skipped if the
            // animator is already gone.
            if(Animator)
            {
                Animator.AnimationEvent -= onAnimationEvent;
            }
        
            Animator = null;
            MoveEmitter = null;
            AttackEmitter = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
        }

		protected override void OnDisable()
        {
			base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
        }

        #region Handlers

        void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            if(e.Data.Name == "moveSFX")
            {
                MoveEmitter.Play();
            }
        }

        void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;
            // Attack events come from every actor; the owner check keeps the attacks of other
            // enemies silent.
            if (e.Weapon.Owner == Actor)
            {
                AttackEmitter.Play();
            }
        }

        void onAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent e = args.Event as AttackEndEvent;
            if (e.Weapon.Owner == Actor)
            {
                AttackEmitter.Stop();
            }
        }

        #endregion
    }
}
