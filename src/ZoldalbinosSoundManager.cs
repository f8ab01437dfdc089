/*
 * Plays the sounds of a Zoldalbinos actor, driven by two sources: Spine animation events relayed
 * by Animator, and events from the shared dispatcher. A "moveSFX" animation event plays
 * MoveEmitter. An attack start or end on a weapon this actor owns plays or stops AttackEmitter. A
 * dizziness start on this actor plays StunEmitter, but only when its reason is Lit. Dispatcher
 * handlers at the Condition priority follow OnEnable and OnDisable, while the animation hook lasts
 * from Start to OnDestroy.
 */
using UnityEngine;
using Pankapu;

namespace Pankapu
{
    public class ZoldalbinosSoundManager : EnemySoundManager<Zoldalbinos>
    {
        public ActorAnimator Animator;
        public FMODUnity.StudioEventEmitter MoveEmitter;
        public FMODUnity.StudioEventEmitter AttackEmitter;
        public FMODUnity.StudioEventEmitter StunEmitter;

        private const string MOVE_SFX = "moveSFX";

        void Start()
        {
            // Hooked in Start, not OnEnable, so it stays attached while the component is disabled
            // and is only detached in OnDestroy.
            Animator.AnimationEvent += onAnimationEvent;

            // Copies the position, zeroes its z and writes it back, so (3, 1, -2) becomes (3, 1,
            // 0) with x and y unchanged.
            Vector3 eulerAngles = transform.position;
            eulerAngles.z = 0;
            transform.position = eulerAngles;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unity's bool check is false for a destroyed Animator, so the unsubscribe is skipped
            // if the animator is already gone.
            if(Animator)
            {
                Animator.AnimationEvent -= onAnimationEvent;
            }
        
            Animator = null;
            MoveEmitter = null;
            AttackEmitter = null;
            StunEmitter = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, onDizzinessStartEventHandler);
        }

		protected override void OnDisable()
        {
			base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, onDizzinessStartEventHandler);
        }


        #region Handlers

        void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            if(e.Data.Name == MOVE_SFX)
            {
                MoveEmitter.Play();
            }
        }

        void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;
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

        void onDizzinessStartEventHandler(PankapuEventArgs args)
        {
            DizzinnessStartEvent e = args.Event as DizzinnessStartEvent;
            // Every actor's dizziness comes through here, so only this actor's dizziness with
            // reason Lit plays the stun sound.
            if(e.Actor == Actor)
            {
                if(e.Reason == EDizzinessReason.Lit)
                {
                    StunEmitter.Play();
                }
            }
        }

        #endregion
    }
}
