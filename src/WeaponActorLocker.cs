/*
 * Helper owned by a weapon that, while running, vetoes actions of the weapon's owner by cancelling
 * their start events at Validator priority. Each Lock flag maps to one event type and one handler.
 * Start registers the handlers for every flag set, and Stop removes them. Changing a flag while
 * running adds or removes just that handler. Flags can be set before Start, and nothing is
 * registered until Start is called.
 */
using UnityEngine;

namespace Pankapu
{
    public class WeaponActorLocker
    {
        /// <summary>
        /// Set once in the constructor. Every handler compares event actors against this weapon's
        /// Owner.
        /// </summary>
        public AbstractWeapon Weapon { get; private set; }
        private bool m_lockAegisChange;
        /// <summary>
        /// Blocks non-forced aegis changes of the owner while running.
        /// </summary>
        public bool LockAegisChange
        {
            get
            {
                return m_lockAegisChange;
            }
            set
            {
                // The old value is compared so that setting the same value twice neither
                // double-registers nor removes a handler that was never added.
                bool oldValue = LockAegisChange;
                m_lockAegisChange = value;
                
                // When not running, only the flag changes. Start registers according to the flag
                // later.
                if (m_isRunning && oldValue != LockAegisChange)
                {
                    if(LockAegisChange)
                    {
                        EventDispatcher.Singleton.addEventHandler
                            (EEventType.AegisChangeStart, EventDispatcher.EPriority.Validator, OnAegisStartEventHandler);
                        
                    }
                    else
                    {
                        EventDispatcher.Singleton.removeEventHandler
                            (EEventType.AegisChangeStart, EventDispatcher.EPriority.Validator, OnAegisStartEventHandler);
                    }
                }
            }
        }
        private bool m_lockAttack;
        /// <summary>
        /// Cancels attack starts by any weapon of the same owner, including Weapon itself, when the
        /// combo is LockableByAttack and the weapon is not a projectile.
        /// </summary>
        public bool LockAttack
        {
            get
            {
                return m_lockAttack;
            }
            set
            {
                bool oldValue = LockAttack;
                m_lockAttack = value;
                
                // Same rule as the other flags: the registration changes only on a real change
                // while running.
                if (m_isRunning && oldValue != LockAttack)
                {
                    if(LockAttack)
                    {
                        EventDispatcher.Singleton.addEventHandler
                            (EEventType.AttackStart, EventDispatcher.EPriority.Validator, OnAttackStartEventHandler);
                    }
                    else
                    {
                        EventDispatcher.Singleton.removeEventHandler
                            (EEventType.AttackStart, EventDispatcher.EPriority.Validator, OnAttackStartEventHandler);
                    }
                }
            }
        }
        private bool m_lockAttackPreparation;
        /// <summary>
        /// Cancels every attack preparation by a weapon of the same owner, without any combo or
        /// projectile filter.
        /// </summary>
        public bool LockAttackPreparation
        {
            get
            {
                return m_lockAttackPreparation;
            }
            set
            {
                bool oldValue = LockAttackPreparation;
                m_lockAttackPreparation = value;
                
                if (m_isRunning && oldValue != LockAttackPreparation)
                {
                    if(LockAttackPreparation)
                    {
                        EventDispatcher.Singleton.addEventHandler
                            (EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, OnAttackPreparationStartEventHandler);
                    }
                    else
                    {
                        EventDispatcher.Singleton.removeEventHandler
                            (EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, OnAttackPreparationStartEventHandler);
                    }
                }
            }
        }
        private bool m_lockBlock;
        /// <summary>
        /// Cancels block starts whose Actor is the owner.
        /// </summary>
        public bool LockBlock
        {
            get
            {
                return m_lockBlock;
            }
            set
            {
                bool oldValue = LockBlock;
                m_lockBlock = value;
                
                if (m_isRunning && oldValue != LockBlock)
                {
                    if(LockBlock)
                    {
                        EventDispatcher.Singleton.addEventHandler
                            (EEventType.BlockStart, EventDispatcher.EPriority.Validator, OnBlockStartEventHandler);
                    }
                    else
                    {
                        EventDispatcher.Singleton.removeEventHandler
                            (EEventType.BlockStart, EventDispatcher.EPriority.Validator, OnBlockStartEventHandler);
                    }
                }
            }
        }
        private bool m_lockDodge;
        /// <summary>
        /// Cancels dodge starts whose Actor is the owner.
        /// </summary>
        public bool LockDodge
        {
            get
            {
                return m_lockDodge;
            }
            set
            {
                bool oldValue = LockDodge;
                m_lockDodge = value;
                
                if (m_isRunning && oldValue != LockDodge)
                {
                    if(LockDodge)
                    {
                        EventDispatcher.Singleton.addEventHandler
                            (EEventType.DodgeStart, EventDispatcher.EPriority.Validator, OnDodgeStartEventHandler);
                    }
                    else
                    {
                        EventDispatcher.Singleton.removeEventHandler
                            (EEventType.DodgeStart, EventDispatcher.EPriority.Validator, OnDodgeStartEventHandler);
                    }
                }
            }
        }
        private bool m_lockJump;
        /// <summary>
        /// Cancels jump starts whose Target is the owner.
        /// </summary>
        public bool LockJump
        {
            get
            {
                return m_lockJump;
            }
            set
            {
                bool oldValue = LockJump;
                m_lockJump = value;
                
                if (m_isRunning && oldValue != LockJump)
                {
                    if(LockJump)
                    {
                        EventDispatcher.Singleton.addEventHandler
                            (EEventType.JumpStart, EventDispatcher.EPriority.Validator, OnJumpStartEventHandler);
                    }
                    else
                    {
                        EventDispatcher.Singleton.removeEventHandler
                            (EEventType.JumpStart, EventDispatcher.EPriority.Validator, OnJumpStartEventHandler);
                    }
                }
            }
        }
        private bool m_lockMovement;
        /// <summary>
        /// Cancels movement starts whose Target is the owner.
        /// </summary>
        public bool LockMovement
        {
            get
            {
                return m_lockMovement;
            }
            set
            {
                bool oldValue = LockMovement;
                m_lockMovement = value;
                
                if (m_isRunning && oldValue != LockMovement)
                {
                    if(LockMovement)
                    {
                        EventDispatcher.Singleton.addEventHandler
                            (EEventType.MovementStart, EventDispatcher.EPriority.Validator, OnMovementStartEventHandler);
                    }
                    else
                    {
                        EventDispatcher.Singleton.removeEventHandler
                            (EEventType.MovementStart, EventDispatcher.EPriority.Validator, OnMovementStartEventHandler);
                    }
                }
            }
        }

        /// <summary>
        /// Gates every registration. Together with the setters, it keeps each handler registered
        /// exactly when running and its flag is set.
        /// </summary>
        private bool m_isRunning;
        public WeaponActorLocker(AbstractWeapon weapon)
        {
            Weapon = weapon;
        }
        
        /// <summary>
        /// A repeated Start does nothing, so handlers are never added twice.
        /// </summary>
        public void Start()
        {
            if (! m_isRunning)
            {
                m_isRunning = true;
                
                if (LockAegisChange)
                {
                    EventDispatcher.Singleton.addEventHandler
                        (EEventType.AegisChangeStart, EventDispatcher.EPriority.Validator, OnAegisStartEventHandler);
                }
                
                if (LockAttack)
                {
                    EventDispatcher.Singleton.addEventHandler
                        (EEventType.AttackStart, EventDispatcher.EPriority.Validator, OnAttackStartEventHandler);
                }
                
                if (LockAttackPreparation)
                {
                    EventDispatcher.Singleton.addEventHandler
                        (EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, OnAttackPreparationStartEventHandler);
                }
                
                if (LockBlock)
                {
                    EventDispatcher.Singleton.addEventHandler
                        (EEventType.BlockStart, EventDispatcher.EPriority.Validator, OnBlockStartEventHandler);
                }
                
                if (LockDodge)
                {
                    EventDispatcher.Singleton.addEventHandler
                        (EEventType.DodgeStart, EventDispatcher.EPriority.Validator, OnDodgeStartEventHandler);
                }
                
                if (LockJump)
                {
                    EventDispatcher.Singleton.addEventHandler
                        (EEventType.JumpStart, EventDispatcher.EPriority.Validator, OnJumpStartEventHandler);
                }
                
                if (LockMovement)
                {
                    EventDispatcher.Singleton.addEventHandler
                        (EEventType.MovementStart, EventDispatcher.EPriority.Validator, OnMovementStartEventHandler);
                }
            }
        }
        
        /// <summary>
        /// Removal follows the current flags. The setters keep registrations matching the flags
        /// while running, so exactly the added handlers are removed.
        /// </summary>
        public void Stop()
        {
            if (m_isRunning)
            {
                m_isRunning = false;
                
                if (LockAegisChange)
                {
                    EventDispatcher.Singleton.removeEventHandler
                        (EEventType.AegisChangeStart, EventDispatcher.EPriority.Validator, OnAegisStartEventHandler);
                }
                
                if (LockAttack)
                {
                    EventDispatcher.Singleton.removeEventHandler
                        (EEventType.AttackStart, EventDispatcher.EPriority.Validator, OnAttackStartEventHandler);
                }
                
                if (LockAttackPreparation)
                {
                    EventDispatcher.Singleton.removeEventHandler
                        (EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, OnAttackPreparationStartEventHandler);
                }
                
                if (LockBlock)
                {
                    EventDispatcher.Singleton.removeEventHandler
                        (EEventType.BlockStart, EventDispatcher.EPriority.Validator, OnBlockStartEventHandler);
                }
                
                if (LockDodge)
                {
                    EventDispatcher.Singleton.removeEventHandler
                        (EEventType.DodgeStart, EventDispatcher.EPriority.Validator, OnDodgeStartEventHandler);
                }
                
                if (LockJump)
                {
                    EventDispatcher.Singleton.removeEventHandler
                        (EEventType.JumpStart, EventDispatcher.EPriority.Validator, OnJumpStartEventHandler);
                }
                
                if (LockMovement)
                {
                    EventDispatcher.Singleton.removeEventHandler
                        (EEventType.MovementStart, EventDispatcher.EPriority.Validator, OnMovementStartEventHandler);
                }
            }
        }

        /// <summary>
        /// Forced aegis changes always pass. Only voluntary ones by the owner are cancelled.
        /// </summary>
        private void OnAegisStartEventHandler(PankapuEventArgs args)
        {
            AegisChangeStartEvent e = args.Event as AegisChangeStartEvent;

            if (Weapon.Owner == e.Target && !e.IsForced)
                e.IsCancelled = true;
        }

        private void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;

            // Projectiles are exempt, so the owner's flying projectiles can still start their
            // attacks.
            if (Weapon.Owner == e.Weapon.Owner 
                && e.Weapon.CurrentCombo.LockableByAttack
                && ! e.Weapon.IsProjectile)
                e.IsCancelled = true;
        }

        private void OnAttackPreparationStartEventHandler(PankapuEventArgs args)
        {
            AttackPreparationStartEvent e = args.Event as AttackPreparationStartEvent;

            if (Weapon.Owner == e.Weapon.Owner)
                e.IsCancelled = true;
        }

        private void OnBlockStartEventHandler(PankapuEventArgs args)
        {
            BlockStartEvent e = args.Event as BlockStartEvent;

            // Block and dodge events name the actor in Actor, while jump and movement events use
            // Target.
            if (Weapon.Owner == e.Actor)
                e.IsCancelled = true;
        }

        private void OnDodgeStartEventHandler(PankapuEventArgs args)
        {
            DodgeStartEvent e = args.Event as DodgeStartEvent;

            if (Weapon.Owner == e.Actor)
                e.IsCancelled = true;
        }

        private void OnJumpStartEventHandler(PankapuEventArgs args)
        {
            JumpStartEvent e = args.Event as JumpStartEvent;

            if (Weapon.Owner == e.Target)
                e.IsCancelled = true;
        }

        private void OnMovementStartEventHandler(PankapuEventArgs args)
        {
            MovementStartEvent e = args.Event as MovementStartEvent;

            if (Weapon.Owner == e.Target)
                e.IsCancelled = true;
        }
    }
}
