/*
 * Timed wind-up before an attack. Its start events optionally check action points and then
 * announce the preparation. Run throws a ready event once Timer passes PreparationDuration, and
 * the stop event reports whether the preparation was cancelled. Only a check event is added here;
 * nothing spends action points.
 */
using UnityEngine;

namespace Pankapu
{
    public class AttackPreparationAction : TimedAction
    {
        public override EActionType Type
        {
            get { return EActionType.AttackPreparation; }
        }

        public override bool IsInstant
        {
            get { return false; }
        }

        public AbstractWeapon Weapon { get; set; }

		public int ActionPointsCost { get; set; }

        public bool PreparationHasBeenCancelled { get; set; }

        public float PreparationDuration { get; set; }

		ActionPointsChangeEvent m_actionPointsCheckEvent = new ActionPointsChangeEvent();

        AttackPreparationStartEvent m_preparationStartEvent = new AttackPreparationStartEvent();
        AttackPreparationEndEvent m_preparationEndEvent = new AttackPreparationEndEvent();
        
        /// <summary>
        /// Created on first use in Run and reused after that.
        /// </summary>
        AttackPreparationReadyEvent m_preparationReadyEvent;
        /// <summary>
        /// Guards the ready event so it is thrown at most once per start; StartImpl resets it.
        /// </summary>
        bool m_readyEventThrowed;

        public override void InitializeVars()
        {
            Weapon = null;
        }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();

			// Any nonzero cost adds the check, whereas AttackAction tests for a positive cost. A
			// cost of 2 gives BaseModifier -2.
			if (ActionPointsCost != 0)
			{
				m_actionPointsCheckEvent.BaseModifier = -ActionPointsCost;
				m_actionPointsCheckEvent.Operation = EOperationType.Add;
				m_actionPointsCheckEvent.Source = Weapon.Owner;
				m_actionPointsCheckEvent.Target = Weapon.Owner;
				m_actionPointsCheckEvent.Weapon = Weapon;
				m_actionPointsCheckEvent.Reason = EFeatureChangeReason.AttackLaunch;
				m_actionPointsCheckEvent.IsChecking = true;
				StartEvents.Add(m_actionPointsCheckEvent);
			}
			
            m_preparationStartEvent.Weapon = Weapon;
            StartEvents.Add(m_preparationStartEvent);
        }

        protected override void CreateStopEvents()
        {
            base.CreateStopEvents();

            // PreparationHasBeenCancelled is reset to false on start, so this reports a
            // cancellation set during the current run.
            m_preparationEndEvent.PreparationCanceled = PreparationHasBeenCancelled;
            m_preparationEndEvent.Weapon = Weapon;
            StopEvents.Add(m_preparationEndEvent);
        }

        protected override void StartImpl()
        {
            base.StartImpl();
            m_readyEventThrowed = false;

            // Assigned after base.StartImpl, so Timer begins this run at TimeElapsed.
            Timer = TimeElapsed;

            PreparationHasBeenCancelled = false;
        }

        public override void Run()
        {
            base.Run();
            // The test is strictly greater. With PreparationDuration 0.5, the event fires on the
            // first Run where Timer exceeds 0.5, not on the one where it equals it.
            if (!m_readyEventThrowed && Timer > PreparationDuration)
            {                
                if (m_preparationReadyEvent == null)
                {
                    m_preparationReadyEvent = new AttackPreparationReadyEvent();
                }
                m_preparationReadyEvent.Weapon = Weapon;
                base.ThrowEvent(m_preparationReadyEvent);                
                
                m_readyEventThrowed = true;
            }            
        }
    }
}
