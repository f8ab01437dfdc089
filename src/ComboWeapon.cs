/*
 * Tracks which step of a multi-hit combo a weapon is on and lets a new attack chain into the next
 * step only while an animation-opened window is open. StartAttack decides whether chaining is
 * allowed and requests an increment through a ComboChangeAction. The ComboChange handlers validate
 * the change against the range 0 to MaxCombo - 1, then apply it, which also refreshes CurrentCombo
 * through the abstract GetComboAt. AttackStart and AttackEnd handlers stamp the index onto the
 * events, mark the combo as started and reset it when an attack ends without InterruptedByCombo;
 * landing can also reset it when ResetComboOnGround is set.
 */
using System;

namespace Pankapu
{
    public abstract class ComboWeapon : AbstractWeapon
    {

        /// <summary>
        /// Read in both OnEnable and OnDisable to decide whether the GroundChange handler is
        /// registered or removed.
        /// </summary>
        public bool ResetComboOnGround;


        /// <summary>
        /// Number of combo steps; valid indices run from 0 to MaxCombo - 1, and the ComboChange
        /// validator cancels any change outside that range.
        /// </summary>
        private int m_maxCombo = 1;
        public int MaxCombo
        {
            get
            {
                return m_maxCombo;
            }

            set
            {
                m_maxCombo = value;
            }
        }

        /// <summary>
        /// Chaining window: set by the comboStart animation event, and cleared by comboEnd, by
        /// every attack start at Indicator priority and by resetCombo.
        /// </summary>
        public bool ComboAllowed
        {
            get;
            set;
        }

        public bool ResetComboAtTheEndOfAttack = true;

        /// <summary>
        /// True from the first attack's start until resetCombo; while false, StartAttack plays the
        /// current index instead of incrementing it.
        /// </summary>
        private bool m_comboStarted = false;

        private int m_currentComboIndex = 0;
        public int CurrentComboIndex
        {
            get
            {
                return m_currentComboIndex;
            }

            set
            {
                // Every index change, including the reset to 0, swaps the combo data that
                // onAnimationEvent later reads for its lock settings.
                m_currentComboIndex = value;
                CurrentCombo = GetComboAt(value);
            }
        }
        public int StartCombo
        {
            get;
            set;
        }

        public const string COMBO_START_EVENT = "comboStart";
        public const string COMBO_END_EVENT = "comboEnd";

        protected override void OnEnable()
        {
            base.OnEnable();

            // Each enable starts over from StartCombo with the chaining window closed.
            CurrentComboIndex = StartCombo;
            ComboAllowed = false;

            // The same handler is registered at two priorities: at Modifier it writes the current
            // index into the event, at Indicator it records that the combo has begun and closes
            // the window.
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Modifier, OnAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Indicator, OnAttackStartEventHandler);

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Modifier, OnAttackEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, OnAttackEndEventHandler);

            // At Validator priority a ComboChange can be cancelled; at Indicator priority it is
            // applied.
            EventDispatcher.Singleton.addEventHandler(EEventType.ComboChange, EventDispatcher.EPriority.Validator, OnComboChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.ComboChange, EventDispatcher.EPriority.Indicator, OnComboChangeEventHandler);

            EventDispatcher.Singleton.addEventHandler(EEventType.ComboDamagesChange, EventDispatcher.EPriority.Indicator, OnComboDamagesChangeEventHandler);

            if(ResetComboOnGround)
            {
                EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, OnGroundChangeEventHandler);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Modifier, OnAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Indicator, OnAttackStartEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Modifier, OnAttackEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, OnAttackEndEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.ComboChange, EventDispatcher.EPriority.Validator, OnComboChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.ComboChange, EventDispatcher.EPriority.Indicator, OnComboChangeEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.ComboDamagesChange, EventDispatcher.EPriority.Indicator, OnComboDamagesChangeEventHandler);

            if (ResetComboOnGround)
            {
                EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, OnGroundChangeEventHandler);
            }
        }

        public override void StartAttack()
        {
            // A new attack starts either when idle or mid-attack inside an open window. Once the
            // combo has started it also needs a next step: with MaxCombo 3 and index 1, 1 < 2
            // allows step 2, while at index 2 the check fails and the call does nothing.
            if (!IsAttacking || (IsAttacking && ComboAllowed))
            {
                if (!m_comboStarted || (m_comboStarted && CurrentComboIndex < MaxCombo - 1))
                {
                    if (IsAttacking)
                    {
                        EndAttack(true);
                    }

                    // Only follow-up attacks increment; the first attack of a combo plays at the
                    // current index, normally StartCombo or 0 after a reset. The increment goes
                    // through the ComboChange event, so the validator can cancel it.
                    if(m_comboStarted)
                    {
                        // Increment current combo
                        var comboEvent = new ComboChangeAction(this);
                        comboEvent.Modifier = 1;
                        comboEvent.Operation = EOperationType.Add;
                        comboEvent.Start();
                    }
                                        
                    base.StartAttack();
                }
            }
        }

        private void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            var e = args.Event as AttackStartEvent;
            if (e.Weapon == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Modifier:

                        // Writes the step index into the event of the attack that is starting.
                        e.Combo = CurrentComboIndex;

                        break;
                    case EventDispatcher.EPriority.Indicator:
                        
                        m_comboStarted = true;
                        ComboAllowed = false;

                        break;
                }
            }
        }

        private void OnAttackEndEventHandler(PankapuEventArgs args)
        {
            var e = args.Event as AttackEndEvent;
            if (e.Weapon == this)
            {
                switch (args.Priority)
                {

                    case EventDispatcher.EPriority.Modifier:

                        e.Combo = CurrentComboIndex;

                        break;
                    case EventDispatcher.EPriority.Condition:

                        // An attack cut short to chain into the next step keeps the combo; any
                        // other ending resets it to 0 when ResetComboAtTheEndOfAttack is true,
                        // which is the default.
                        if (!e.InterruptedByCombo)
                        {
                            if (ResetComboAtTheEndOfAttack)
                            {
                                // Reset combo
                                resetCombo();
                            }
                        }

                        break;
                }
            }
        }

        private void OnComboChangeEventHandler(PankapuEventArgs args)
        {
            var e = args.Event as ComboChangeEvent;
            if (e.Weapon == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Validator:

                        // Computes the would-be index without changing state: with index 2 and
                        // MaxCombo 3, Add 1 gives 3 and the change is cancelled, while Set 0 gives
                        // 0 and passes.
                        int finalCombo = CurrentComboIndex;

                        switch(e.Operation)
                        {
                            case EOperationType.Add:
                                finalCombo += e.Modifier;
                                break;
                            case EOperationType.Set:
                                finalCombo = e.Modifier;
                                break;
                        }

                        if(finalCombo < 0 || finalCombo >= MaxCombo)
                        {
                            e.IsCancelled = true;
                        }

                        break;

                    case EventDispatcher.EPriority.Indicator:

                        // Kept so the event can be rewritten afterwards: a Set 0 from index 2
                        // leaves the event as Add with Modifier -2.
                        int previousCombo = CurrentComboIndex;

                        switch(e.Operation)
                        {
                            case EOperationType.Add:
                                CurrentComboIndex += e.Modifier;
                                break;
                            case EOperationType.Set:
                                CurrentComboIndex = e.Modifier;
                                break;
                        }

                        // Report the change as an addition relative to the previous combo
                        e.Operation = EOperationType.Add;
                        e.Modifier = CurrentComboIndex - previousCombo;

                        break;
                }
            }
        }

        private void OnComboDamagesChangeEventHandler(PankapuEventArgs args)
        {
            var e = args.Event as ComboDamagesChangeEvent;
            if(e.Weapon == this)
            {
                // Only Add is supported and any other operation throws. Relative-damage combos
                // accumulate the modifier into RelativeDamagesValue; others add it cast to int to
                // Damages, so 2.7 adds 2.
                switch(e.Operation)
                {
                    case EOperationType.Add:
                        {
                            var combo = GetComboAt(e.ComboIndex) as HittingWeapon.ComboInfo;
                            if (combo.RelativeDamages)
                            {
                                combo.RelativeDamagesValue += e.Modifier;
                            }
                            else
                            {
                                combo.Damages += (int)e.Modifier;
                            }
                        }
                        break;
                    default:
                        throw new NotImplementedException("Operation not implemented");
                }
            }
        }

        private void OnGroundChangeEventHandler(PankapuEventArgs args)
        {
            GroundChangeEvent e = args.Event as GroundChangeEvent;
            if(Owner != null)
            {
                // Every GroundChange reaches this handler, so it resets only when the event
                // concerns this weapon's owner and the owner is now grounded, that is on landing
                // rather than on leaving the ground.
                if(e.Target.Equals(Owner) && Owner.IsGrounded)
                {
                    resetCombo();
                }
            }
        }

        protected override void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);

            if (IsAttacking)
            {
                switch (e.Data.Name)
                {
                    case COMBO_START_EVENT:
                        ComboAllowed = true;
                        // Once the window opens, movement and jump locks and the interruption
                        // flags switch to the current step's after-comboStart values, and aegis
                        // changes are unlocked.
                        m_attackActorLocker.LockMovement = CurrentCombo.LockMovementAfterComboStart;
                        m_attackInterruptedByMovement = CurrentCombo.InterruptedByMovementAfterComboStart;
                        m_attackActorLocker.LockJump = CurrentCombo.LockJumpAfterComboStart;
                        m_attackInterruptedByJump = CurrentCombo.InterruptedByJumpAfterComboStart;
                        m_attackActorLocker.LockAegisChange = false;
                        break;
                    case COMBO_END_EVENT:
                        ComboAllowed = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Clears the started flag and the window first, then requests index 0 through a
        /// ComboChange Set, so the validator and Indicator handler apply it like any other change.
        /// </summary>
        protected void resetCombo()
        {
            m_comboStarted = false;
            ComboAllowed = false;

            // Reset current combo
            var comboEvent = new ComboChangeAction(this);
            comboEvent.Modifier = 0;
            comboEvent.Operation = EOperationType.Set;
            comboEvent.Start();
        }

        /// <summary>
        /// Returns the combo data for an index; called on every CurrentComboIndex assignment and by
        /// the damage handler, which casts the result to HittingWeapon.ComboInfo.
        /// </summary>
        protected abstract AbstractWeapon.AbstractComboInfo GetComboAt(int index);
    }
}
