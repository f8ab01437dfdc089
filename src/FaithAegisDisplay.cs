/*
 * Drives the player's Faith aegis visual effects from game events. While enabled, it subscribes
 * seven handlers to the global EventDispatcher at Display priority, and it removes the same
 * delegates when disabled. Each handler casts the event and does nothing unless the weapon owner,
 * actor or heal source is the assigned Player. When it matches, the handler toggles one effect:
 * the charge particle controller and its ready object, the float ghost trail and star emission, or
 * the heal object.
 */
using UnityEngine;
using Spine.Unity.Modules;

namespace Pankapu
{
    public class FaithAegisDisplay : AegisDisplay
    {
        #region [Variables]

        // User input here
        public Player Player;

        [Header("Float")]
        public SkeletonGhost FloatGhost = null;
        public ParticleSystem FloatStarsFX = null;

        [Header("Heal")]
        public GameObject HealFX;

        [Header("Attack Preparation")]
        public ParticleSystemController AttackPreparationFX = null;
        public GameObject AttackPreparationReadyFX = null;

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region [Methods]
        /// <summary>
        /// Method called when deleting this instance
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Clears every inspector reference after the base teardown has run; nothing in this
            // class reads them afterwards.
            Player = null;
            FloatGhost = null;
            FloatStarsFX = null;
            HealFX = null;
            AttackPreparationFX = null;
            AttackPreparationReadyFX = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Removal in OnDisable is keyed by the same event type, priority and delegate.
            // Changing any of the three here means changing it there too.
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Display, onAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationReady, EventDispatcher.EPriority.Display, onAttackPreparationReadyEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Display, onAttackPreparationEndEventHandler);

            EventDispatcher.Singleton.addEventHandler(EEventType.FloatStart, EventDispatcher.EPriority.Display, OnFloatStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.FloatEnd, EventDispatcher.EPriority.Display, OnFloatEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.HealStart, EventDispatcher.EPriority.Display, OnHealStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.HealEnd, EventDispatcher.EPriority.Display, OnHealEndEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Display, onAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationReady, EventDispatcher.EPriority.Display, onAttackPreparationReadyEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Display, onAttackPreparationEndEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.FloatStart, EventDispatcher.EPriority.Display, OnFloatStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.FloatEnd, EventDispatcher.EPriority.Display, OnFloatEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.HealStart, EventDispatcher.EPriority.Display, OnHealStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.HealEnd, EventDispatcher.EPriority.Display, OnHealEndEventHandler);

            // After unsubscribing, the end event no longer reaches this component, so the charge
            // effect is hidden here. The check skips this when the controller is unassigned or
            // destroyed.
            if (AttackPreparationFX)
              AttackPreparationFX.gameObject.SetActive(false);
        }

        private void onAttackPreparationStartEventHandler(PankapuEventArgs args)
        {
            // The cast assumes the dispatcher delivers only this event type for this registration.
            // Only the Player's own weapons trigger the effect.
            AttackPreparationStartEvent le = args.Event as AttackPreparationStartEvent;
            if (le.Weapon.Owner == Player)
            {
                // The object is activated before Play so the particle controller runs on an active
                // object.
                AttackPreparationFX.gameObject.SetActive(true);
                AttackPreparationFX.Play();
            }
        }

        private void onAttackPreparationReadyEventHandler(PankapuEventArgs args)
        {
            AttackPreparationReadyEvent le = args.Event as AttackPreparationReadyEvent;
            if (le.Weapon.Owner == Player)
            {
                // The ready object is only switched on; this class never switches it back off.
                AttackPreparationReadyFX.SetActive(true);
            }
        }

        private void onAttackPreparationEndEventHandler(PankapuEventArgs args)
        {
            AttackPreparationEndEvent le = args.Event as AttackPreparationEndEvent;
            if (le.Weapon.Owner == Player)
            {
                // Only stops the charge particles and leaves their object active. OnDisable
                // deactivates it, and the next start handler reactivates it anyway.
                AttackPreparationFX.Stop();
            }
        }

        private void OnFloatStartEventHandler(PankapuEventArgs args)
        {
            FloatStartEvent e = args.Event as FloatStartEvent;
            if (e.Actor == Player)
            {
                FloatGhost.ghostingEnabled = true;

                // EmissionModule is a struct handle onto the live particle system, so setting
                // enabled on this local copy still changes the system. A local is needed because
                // the property itself cannot be assigned through directly.
                ParticleSystem.EmissionModule floatStarsFXEmission = FloatStarsFX.emission;
                floatStarsFXEmission.enabled = true;
            }
        }

        private void OnFloatEndEventHandler(PankapuEventArgs args)
        {
            FloatEndEvent e = args.Event as FloatEndEvent;
            if (e.Actor == Player)
            {
                FloatGhost.ghostingEnabled = false;

                ParticleSystem.EmissionModule floatStarsFXEmission = FloatStarsFX.emission;
                floatStarsFXEmission.enabled = false;
            }
        }

        private void OnHealStartEventHandler(PankapuEventArgs args)
        {
            HealStartEvent e = args.Event as HealStartEvent;
            if (e.Source == Player)
            {
                // Heal start and end form a pair with the same Player check, so the heal object is
                // visible between the two events.
                HealFX.SetActive(true);
            }
        }

        private void OnHealEndEventHandler(PankapuEventArgs args)
        {
            HealEndEvent e = args.Event as HealEndEvent;
            if (e.Source == Player)
            {
                HealFX.SetActive(false);
            }
        }

        protected override void updateSkinSlots()
        {
            // Passes the rod's two slot and name pairs to the base class's updateSkinSlot helper;
            // the base class decides when this override runs.
            updateSkinSlot("Rod_stick", "rod_stick");
            updateSkinSlot("Rod_head", "rod_head");
        }
        #endregion
    }
}
