/*
 * Drives the Ardour aegis's visual effects for the Player it is bound to. Attack-preparation
 * events for weapons owned by Player start the charge particles, mark them ready, and stop them.
 * DodgeStart stores the dodge direction. The Spine body's later ardourDodgeMove event then shows
 * either the forward or the backward smoke and ghost effects. It also maps the three bow skin
 * slots.
 */
using Spine;
using Spine.Unity;

using UnityEngine;

namespace Pankapu
{
    public class ArdourAegisDisplay : AegisDisplay
    {
        //-------------------------------------------------------------------//

        public Player Player = null;
        public GameObject DodgeFXSmokeForward = null;
        public GameObject DodgeFXGhostForward = null;
        public GameObject DodgeFXSmokeBackward = null;
        public GameObject DodgeFXGhostBackward = null;

        [Header("Attack Preparation")]
        public ParticleSystemController AttackPreparationFX = null;
        public GameObject AttackPreparationReadyFX = null;

        /// <summary>
        /// Direction of the latest DodgeStart for Player. It starts true, so a dodge-move animation
        /// event that comes before any DodgeStart shows the forward effects.
        /// </summary>
        private bool m_dodgeForward = true;

        //-------------------------------------------------------------------//

        override protected void Start()
        {
            base.Start();
            // The Spine animation handler is attached once, in Start, after base.Start. It is
            // separate from the dispatcher registrations made in OnEnable.
            Body.state.Event += OnAnimationEvent;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Player = null;
            DodgeFXSmokeForward = null;
            DodgeFXGhostForward = null;
            DodgeFXSmokeBackward = null;
            DodgeFXGhostBackward = null;
            AttackPreparationFX = null;
            AttackPreparationReadyFX = null;
        }
        override protected void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Display, onAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationReady, EventDispatcher.EPriority.Display, onAttackPreparationReadyEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Display, onAttackPreparationEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Condition, OnDodgeStartEventHandler);
        }
        override protected void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Display, onAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationReady, EventDispatcher.EPriority.Display, onAttackPreparationReadyEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Display, onAttackPreparationEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Condition, OnDodgeStartEventHandler);
        }

        public override void Run()
        {
            base.Run();
        }

        //-------------------------------------------------------------------//
        #region Event Handler

        private void onAttackPreparationStartEventHandler(PankapuEventArgs args)
        {
            AttackPreparationStartEvent startEvent = args.Event as AttackPreparationStartEvent;
            // Events for weapons owned by any other actor are ignored here and in the other
            // handlers.
            if (startEvent.Weapon.Owner == Player)
            {
                // The object is activated before Play so the particles can run. The end handler
                // only calls Stop and leaves the object active.
                AttackPreparationFX.gameObject.SetActive(true);
                AttackPreparationFX.Play();
            }
        }
        private void onAttackPreparationReadyEventHandler(PankapuEventArgs args)
        {
            AttackPreparationReadyEvent aprEvent = args.Event as AttackPreparationReadyEvent;
            if (aprEvent.Weapon.Owner == Player)
            {
                // The ready effect is only switched on; nothing in this class switches it off.
                AttackPreparationReadyFX.SetActive(true);
            }
        }
        private void onAttackPreparationEndEventHandler(PankapuEventArgs args)
        {
            AttackPreparationEndEvent aprEvent = args.Event as AttackPreparationEndEvent;
            if (aprEvent.Weapon.Owner == Player)
            {
                AttackPreparationFX.Stop();
            }
        }
        private void OnDodgeStartEventHandler(PankapuEventArgs args)
        {
            DodgeStartEvent dodgeStartEvent = args.Event as DodgeStartEvent;
            if (dodgeStartEvent.Actor == Player)
            {
                // Only the direction is stored here; the effects themselves are spawned later,
                // from OnAnimationEvent.
                m_dodgeForward = dodgeStartEvent.GoForward;
            }
        }

        #endregion
        //-------------------------------------------------------------------//

        protected override void updateSkinSlots()
        {
            updateSkinSlot("Bow_low", "Bow_low");
            updateSkinSlot("Bow_high", "bow_high");
            updateSkinSlot("Bow_handle", "Bow_handle");
        }

        void OnAnimationEvent(TrackEntry trackEntry, Spine.Event e)
        {
            // Other Spine events are ignored. Which pair of effects appears depends on the
            // direction stored by the latest DodgeStart.
            if (e.Data.Name == "ardourDodgeMove")
            {
                if (m_dodgeForward)
                {
                    DodgeFXSmokeForward.SetActive(true);
                    DodgeFXGhostForward.SetActive(true);
                }
                else
                {

                    DodgeFXSmokeBackward.SetActive(true);
                    DodgeFXGhostBackward.SetActive(true);
                }
            }
        }
    }
}
