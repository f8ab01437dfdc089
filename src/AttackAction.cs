/*
 * Timed action for one weapon attack. Its start events check action points, announce the attack,
 * then spend the points, in that order. Its stop event reports the attack end with its ID and
 * whether a combo interrupted it. Event objects are fields reused on every start and stop.
 */
namespace Pankapu
{
    public class AttackAction : TimedAction
    {
        public override EActionType Type
        {
            get { return EActionType.Attack; }
        }

        public override bool IsInstant
        {
            get { return false; }
        }

        public AbstractWeapon Weapon { get; set; }

        public int ActionPointsCost { get; set; }

        public int ID { get; set; }

        public bool InterruptedByCombo { get; set; }

        /// <summary>
        /// Two separate change events are needed because both sit in the same start list with
        /// different IsChecking values.
        /// </summary>
        ActionPointsChangeEvent m_actionPointsChangeEventCheck = new ActionPointsChangeEvent();
        ActionPointsChangeEvent m_actionPointsChangeEvent = new ActionPointsChangeEvent();
        AttackStartEvent m_attackStartEvent = new AttackStartEvent();
        AttackEndEvent m_attackEndEvent = new AttackEndEvent();

        public override void InitializeVars()
        {
            Weapon = null;
        }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            // Only a positive cost produces action-point events. For cost 3, both the check and
            // the spend carry BaseModifier -3 with Add, with the weapon owner as source and
            // target.
            if (ActionPointsCost > 0)
            {
                m_actionPointsChangeEventCheck.BaseModifier = -ActionPointsCost;
                m_actionPointsChangeEventCheck.Operation = EOperationType.Add;
                m_actionPointsChangeEventCheck.Source = Weapon.Owner;
                m_actionPointsChangeEventCheck.Target = Weapon.Owner;
                m_actionPointsChangeEventCheck.Weapon = Weapon;
                m_actionPointsChangeEventCheck.Reason = EFeatureChangeReason.AttackLaunch;
                // Marks this first copy as a check. The second copy below is filled the same way
                // but never sets this flag.
                m_actionPointsChangeEventCheck.IsChecking = true;
                StartEvents.Add(m_actionPointsChangeEventCheck);
            }
            m_attackStartEvent.Weapon = Weapon;
            m_attackStartEvent.AttackId = ID;
            StartEvents.Add(m_attackStartEvent);
            if (ActionPointsCost > 0)
            {
                m_actionPointsChangeEvent.BaseModifier = -ActionPointsCost;
                m_actionPointsChangeEvent.Operation = EOperationType.Add;
                m_actionPointsChangeEvent.Source = Weapon.Owner;
                m_actionPointsChangeEvent.Target = Weapon.Owner;
                m_actionPointsChangeEvent.Weapon = Weapon;
                m_actionPointsChangeEvent.Reason = EFeatureChangeReason.AttackLaunch;
                StartEvents.Add(m_actionPointsChangeEvent);
            }
        }

        protected override void CreateStopEvents()
        {            
            base.CreateStopEvents();
            m_attackEndEvent.Weapon = Weapon;
            m_attackEndEvent.AttackId = ID;
            // InterruptedByCombo is cleared in StartImpl, so this reports only an interruption
            // flagged during the current run.
            m_attackEndEvent.InterruptedByCombo = InterruptedByCombo;
            StopEvents.Add(m_attackEndEvent);
        }


        protected override void StartImpl()
        {
            base.StartImpl();

            // Reset after base.StartImpl on every start so a reused action does not carry the flag
            // over from its previous run.
            InterruptedByCombo = false;
        }

    }

}
