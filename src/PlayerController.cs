/*
 * Turns each frame's input into calls on the Player component and its gravity movement behaviour.
 * PreRun reads movement, jump, attack, block, aegis and nebula-slot input and decides which Player
 * action to start or end. Attack start and end events fill two weapon sets that hold movement and
 * blocking back until the input is released or changed. A nebula change event opens a one-second
 * window in which slot input is ignored. On circular gravity with direction control, a
 * keep-direction state remembers which way the stick moved the player, so the same stick direction
 * keeps the same sign as the surface rotates.
 */
using Pankapu.Helper;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// Awake looks up the Player component, so Unity keeps one on the same object.
    /// </summary>
    [RequireComponent(typeof(Player))]
    public class PlayerController : ActorController
    {
        // ------------------------------------------------------
        // Propriétés
        // ------------------------------------------------------                
        protected Player m_player;
        /// <summary>
        /// Read for the selected gravity type and the gravity-perpendicular direction, and written
        /// each frame with the movement sign and the jump-hold flag.
        /// </summary>
        public GravityActorMovementBehaviour Behaviour;        
        /// <summary>
        /// Key object that must have been caught before a Faith block press can teleport to an
        /// already invoked lure.
        /// </summary>
        public KeyObjectData Teleport;
        
        // Armes actuelles qui bloquent le mouvement / block
        private HashSet<AbstractWeapon> m_weaponLockingMovement = new HashSet<AbstractWeapon>();
        /// <summary>
        /// Weapons whose attack started while block was held. Bravery blocking cannot start again
        /// until this set is empty, which happens on attack end or when block is released.
        /// </summary>
        private HashSet<AbstractWeapon> m_weaponLockingBlock = new HashSet<AbstractWeapon>();

        // Direction pour le mode de circle control Direction
        private float m_horizontalMovementSignWhenLocked = 0;
        
        // Charge d'attaque spéciale
        private bool m_specialAttackTimerEnabled;
        /// <summary>
        /// Seconds the special attack input has been held on the ground. It only advances while the
        /// charged special weapon is unlocked, and reaching 0.4 starts the charge preparation.
        /// </summary>
        private float m_specialAttackTimer;

        // Timer pour le relachement du nebula change
        private bool m_nebulaChangeTimerEnabled = false;
        /// <summary>
        /// Seconds since the last nebula change event; slot input is ignored until this reaches
        /// 1.0.
        /// </summary>
        private float m_nebulaChangeTimer = 0;

        // Buffer du saut
        private float m_lastJumpTimer = float.NegativeInfinity;        

        // La touche d'attaque est relachée ?
        private bool m_specialAttackWaitForRelease = false;

        // ------------------------------------------------------
        // Debug
        // ------------------------------------------------------
        [Header("Debug")]
        public bool GoForward = false;
        public bool Jump = false;
        public bool Block = false;

        // ------------------------------------------------------
        // Keep Direction
        // ------------------------------------------------------
        public int KeepDirectionAfterReleaseFrames = 3;
        /// <summary>
        /// After the stick drops under the dead zone, keep-direction stays on while either fewer
        /// than KeepDirectionAfterReleaseFrames frames or less than this many seconds have passed,
        /// so both limits must run out. At 60 frames per second the default 3 frames last 0.05 s,
        /// so the 0.2 s timer decides.
        /// </summary>
        public float KeepDirectionAfterReleaseTimer = 0.2f;
        /// <summary>
        /// While the stick keeps the same direction, the stored reference input and perpendicular
        /// are refreshed once this many seconds have built up, so the reference follows the player
        /// round the circle.
        /// </summary>
        public float KeepDirectionUpdateInterval = 0.1f;
        private bool m_keepDirectionEnabled;
        private int m_keepDirectionFrameCount;
        /// <summary>
        /// Signed movement value recorded with the reference; only its sign is reused.
        /// </summary>
        private float m_keepDirectionInitialValue;
        private float m_keepDirectionTimer;        
        /// <summary>
        /// Seconds accumulated since the reference was last refreshed without a reversal.
        /// </summary>
        private float m_sameDirectionSuccessiveTimer;
        /// <summary>
        /// Stick vector and gravity-perpendicular direction captured together as the reference that
        /// later input is compared with.
        /// </summary>
        private Vector2 m_keepDirectionInitialInput;
        private Vector2 m_keepDirectionInitialGravityPerpendicularDirection;

        // ------------------------------------------------------
        // Initialisation
        // ------------------------------------------------------        
        protected override void initializeVars()
        {
        }
        /// <summary>
        /// Caches the Player component that PreRun and every handler go through.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this.m_player = GetComponent(typeof(Player)) as Player;
        }
        protected override void OnDestroy()
        {            
            base.OnDestroy();
            this.m_player = null;
            this.Behaviour = null;
            this.Teleport = null;
            this.m_weaponLockingMovement = null;
            this.m_weaponLockingBlock = null;
        }
        /// <summary>
        /// Each handler registered here is removed in OnDisable with the same event type and
        /// priority, so a disabled controller receives no dispatcher events.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Indicator, this.OnAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Indicator, this.OnAttackPreparationEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Indicator, this.onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Indicator, this.onAttackEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Indicator, this.onNebulaChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.GameElementDisable, EventDispatcher.EPriority.Condition, this.OnGameElementDisableEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.LevelEnd, EventDispatcher.EPriority.Condition, this.OnLevelEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.PauseStart, EventDispatcher.EPriority.Condition, this.onPauseStartEventHandler);
        }
        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Indicator, this.OnAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Indicator, this.OnAttackPreparationEndEventHandler);            
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Indicator, this.onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Indicator, this.onAttackEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Indicator, this.onNebulaChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.GameElementDisable, EventDispatcher.EPriority.Condition, this.OnGameElementDisableEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.LevelEnd, EventDispatcher.EPriority.Condition, this.OnLevelEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.PauseStart, EventDispatcher.EPriority.Condition, this.onPauseStartEventHandler);            
        }

        protected override void compute(float deltaTime) { }

        // ------------------------------------------------------
        // Mise à jour des entrées controlleur vers le playercontroller
        // ------------------------------------------------------
        public override void PreRun()
        {
            base.PreRun();

            // Jump buffer
            this.m_lastJumpTimer += Time.deltaTime;

            // Récupération de l'input
            float m_input;
            // m_input ends up as a signed horizontal amount: positive moves one way, negative the
            // other, and anything under 0.25 in absolute value counts as no movement below.
            Vector2 inputVector = PlayerPreferences.GameInput.Move.Value;

            // Circle gravity with direction control: the stick is a 2D direction, and its sign is
            // taken relative to the direction perpendicular to gravity instead of the raw X axis.
            if (this.Behaviour.GravityBehaviourSelector.SelectedBehaviour.BehaviourType == AbstractGravityBehaviour.EGravityBehaviourType.Circle && PlayerPreferences.Singleton.CircleControl == PlayerPreferences.ECircleControl.Direction)
            {
                if (this.m_keepDirectionEnabled)
                {
                    this.m_keepDirectionFrameCount++;
                    this.m_keepDirectionTimer += Time.deltaTime;

                    // Frames and time are reset to zero on every frame the stick is held, so this
                    // countdown only runs after release.
                    this.m_keepDirectionEnabled = m_keepDirectionFrameCount < this.KeepDirectionAfterReleaseFrames || m_keepDirectionTimer < this.KeepDirectionAfterReleaseTimer;
                }

                // 0.25 is the stick dead zone; below it the input is zero and nothing new is
                // remembered.
                if (inputVector.magnitude > 0.25f)
                {
                    if (this.m_keepDirectionEnabled)
                    {
                        // a1 and a2 project the reference input and the current input on the
                        // reference perpendicular; opposite signs plus more than 45 degrees
                        // between the two stick vectors count as a reversal. Example: reference
                        // (1,0) with perpendicular (1,0) gives a1 = 1; a new input (-1,0) gives a2
                        // = -1 and an angle of 180, so the sign flips. Mathf.Sign returns 1 for
                        // zero, so a projection of exactly zero counts as positive.
                        float a1 = Vector2.Dot(m_keepDirectionInitialInput, this.m_keepDirectionInitialGravityPerpendicularDirection);
                        float a2 = Vector2.Dot(inputVector, this.m_keepDirectionInitialGravityPerpendicularDirection);
                        float a = Mathf.Abs(Vector2.Angle(m_keepDirectionInitialInput, inputVector));

                        if (Mathf.Sign(a1) != Mathf.Sign(a2) && a > 45.0f)
                        {
                            // Reversal: the sign opposite to the remembered one is used, and the
                            // reference is reset to the current stick and perpendicular.
                            m_input = -Mathf.Sign(this.m_keepDirectionInitialValue) * inputVector.magnitude;                            

                            this.m_keepDirectionInitialGravityPerpendicularDirection = this.Behaviour.GravityPerpendicularDirection;
                            this.m_keepDirectionInitialInput = inputVector;
                            this.m_keepDirectionInitialValue = m_input;
                            this.m_sameDirectionSuccessiveTimer = 0;
                        }
                        else
                        {                            
                            // No reversal: the remembered sign is kept even if the stick now
                            // points against the current perpendicular, so the player keeps
                            // walking the same way as the surface turns under them.
                            m_input = Mathf.Sign(this.m_keepDirectionInitialValue) * inputVector.magnitude;

                            this.m_sameDirectionSuccessiveTimer += Time.deltaTime;

                            if (this.m_sameDirectionSuccessiveTimer >= this.KeepDirectionUpdateInterval)
                            {
                                this.m_sameDirectionSuccessiveTimer = 0;
                                this.m_keepDirectionInitialGravityPerpendicularDirection = this.Behaviour.GravityPerpendicularDirection;
                                this.m_keepDirectionInitialInput = inputVector;
                                this.m_keepDirectionInitialValue = m_input;                                
                            }                            
                        }
                    }
                    else
                    {
                        // With no remembered direction, the sign comes from the angle to the
                        // current perpendicular: up to 90 degrees gives positive, beyond gives
                        // negative, and the stick magnitude is kept.
                        float a = Mathf.Abs(Vector2.Angle(Behaviour.GravityPerpendicularDirection, inputVector));

                        if (a <= 90.0f)
                        {
                            m_input = inputVector.magnitude;
                        }
                        else
                        {
                            m_input = -inputVector.magnitude;
                        }
                    }

                    if (m_input != 0)
                    {
                        // A fresh reference is taken only when keep-direction was off; otherwise
                        // the reversal branch above has already handled it.
                        if(!this.m_keepDirectionEnabled)
                        {
                            this.m_keepDirectionInitialGravityPerpendicularDirection = this.Behaviour.GravityPerpendicularDirection;
                            this.m_keepDirectionInitialInput = inputVector;
                            this.m_keepDirectionInitialValue = m_input;
                            this.m_sameDirectionSuccessiveTimer = 0;
                        }

                        // Holding the stick keeps the mode alive and restarts the release
                        // countdown.
                        this.m_keepDirectionEnabled = true;
                        this.m_keepDirectionFrameCount = 0;
                        this.m_keepDirectionTimer = 0;
                    }
                }
                else
                {
                    m_input = 0;
                }                
            }
            else
            {
                // Any other gravity type or control setting uses the raw X axis and drops
                // keep-direction, so switching back starts from a fresh angle test.
                this.m_keepDirectionEnabled = false;
                m_input = inputVector.x;
            }
            
            // Start
            if (!m_player.IsMoving)
            {
                // Libération d'une arme qui bloquait (changement de direction)
                if (this.m_weaponLockingMovement.Count > 0 && this.m_player.CanMove())
                {
                    // A movement lock from an attack is released only once the player can move and
                    // the stick is either under the dead zone or has a different sign than when
                    // the first locking attack started. If no direction was held then, the stored
                    // sign is 0, and since Mathf.Sign never returns 0, any input above the dead
                    // zone releases it.
                    if (Mathf.Abs(m_input) < 0.25f || Mathf.Sign(m_input) != this.m_horizontalMovementSignWhenLocked)
                    {
                        this.m_weaponLockingMovement.Clear();
                    }
                }

                // While any locking weapon remains, stick input neither starts movement nor turns
                // a blocking player.
                if (this.m_weaponLockingMovement.Count == 0)
                {
                    if (Mathf.Abs(m_input) > 0.25f)
                    {
                        if (m_player.IsBlocking)
                        {
                            // During a block, input only turns the player, and only when the block
                            // allows it.
                            if (m_player.BlockAllowOrientation)
                            {
                                m_player.LookingToTheRight = m_input > 0;
                            }
                        }
                        else
                        {
                            m_player.StartMovement();
                        }
                    }
                }
            }

            // End
            if (m_player.IsMoving)
            {
                // Movement ends as soon as the stick drops under the dead zone. Otherwise only the
                // sign of m_input reaches SpeedFactor, so stick magnitude does not scale speed
                // here.
                if (Mathf.Abs(m_input) < 0.25f)
                {
                    m_player.EndMovement();
                }
                else
                {
                    this.Behaviour.SpeedFactor = m_input > 0 ? 1.0f : -1.0f;
                }
            }

            // Jump (+ buffer)
            bool jumped = PlayerPreferences.GameInput.Jump.WasPressed;

            // A jump pressed in the air starts the buffer at zero. On a later frame where the
            // player is grounded, under 0.15 s have passed and jump is still held, StartJump is
            // called. Example: pressed 0.1 s before landing and held, the jump starts on the
            // landing frame; pressed 0.2 s before, it does not. The press frame itself calls
            // StartJump through jumped.
            if (jumped && !m_player.IsGrounded)
            {
                this.m_lastJumpTimer = 0.0f;
            }

            if (jumped || (m_player.IsGrounded && this.m_lastJumpTimer < 0.15f && this.m_lastJumpTimer > 0.0f && PlayerPreferences.GameInput.Jump.IsPressed))
            {                
                m_player.StartJump();                
            }

            // Charge de saut
            this.Behaviour.HoldJump = PlayerPreferences.GameInput.Jump.IsPressed;

            // Float
            if (m_player.CurrentAegisType == EAegisType.Faith)
            {
                // Faith only: floating follows the jump button, starting when it is held and
                // ending when it is released, with each call made only on a change of state.
                if (this.Behaviour.HoldJump && !m_player.IsFloating)
                {
                    m_player.StartFloat();
                }
                else if (!this.Behaviour.HoldJump && m_player.IsFloating)
                {
                    m_player.EndFloat();
                }
            }

            // Pre-attack for special attack with charge
            if (this.m_specialAttackTimerEnabled)
            {
                // If the charged special weapon is locked, the timer never advances and no charge
                // preparation starts, so the release branch below always treats the press as a
                // short one.
                if (this.m_player.CurrentAegis.ChargedSpecialWeapon.IsUnlocked)
                {
                    this.m_specialAttackTimer += Time.deltaTime;

                    // After 0.4 s of holding on the ground, the charge preparation starts with the
                    // elapsed time and the timer stops. A later release then goes to the
                    // EndSpecialAttackPreparation branch.
                    if (this.m_specialAttackTimer >= 0.4f)
                    {
                        this.m_player.StartSpecialAttackPreparation(this.m_specialAttackTimer);
                        this.m_specialAttackTimerEnabled = false;
                    }
                }
            }

            // Attaque de base
            if (PlayerPreferences.GameInput.BaseAttack.WasPressed)
            {
                // Interruption du block si besoin --> Cela aurait pu servir pour Bravery. (interruption du block)                
                if (m_player.IsBlocking)
                {
                    m_player.EndBlock();
                }
                // Base attack press, special press and special release share one else-if chain, so
                // at most one of them is handled per frame, and a base attack press takes
                // precedence.
                m_player.BaseAttack();
            }
            // Attaque spéciale
            else if (PlayerPreferences.GameInput.SpecialAttack.WasPressed)
            {
                // Percée, charged special attack se fait sur input released en idle.

                // Si en l'air, l'input ne suit pas le cycle idle --> special attack en l'air :
                
                if (!m_player.IsGrounded)
                {
                    // In the air a special attack fires at once. On the ground the press only arms
                    // the timer and waits for either the release or the 0.4 s charge.
                    m_player.SpecialAttack();
                }
                else
                {
                    m_specialAttackTimer = 0;
                    m_specialAttackTimerEnabled = true;
                    m_specialAttackWaitForRelease = true;
                }
            }
            // in any cases anyway : we wait until movment AttakcButton is released to play SpecialAttackAnimation
            else if (this.m_specialAttackWaitForRelease && !PlayerPreferences.GameInput.SpecialAttack.IsPressed)
            {
                // Charge attack timer still ON : was a release before 0.4 secondes
                // We still have to check if player is non launching when grounded (high skill option)
                if (m_specialAttackTimerEnabled)
                {
                    // si non launching, cela signifie que je suis en l'air :                    
                    if (m_player.IsGrounded)
                    {                        
                        // A release before the charge threshold fires a normal special attack only
                        // when the player is grounded and not jumping; when grounded, the timer is
                        // turned off either way.
                        if (!m_player.IsJumping)
                        {
                            // Ok player touches ground - start attack
                            m_player.SpecialAttack();
                        }
                        m_specialAttackTimerEnabled = false;
                    }
                }
                else
                {
                    // Attack was launched and WasPressed Event reached, but the releece is in queue
                    // Here, player releases but the charge attack is still pending
                    // We can call the cancel of charged attack
                    // or nothing to allow charged attack to pursue and be launched on ground
                    m_player.EndSpecialAttackPreparation();
                }

                // Is the begining of special attack check on key press is operated. We stops the fading change of this check key this way.
                m_specialAttackWaitForRelease = false;
            }

            // Aegis - Block
            switch (m_player.CurrentAegisType)
            {
                // Bravery: block follows the held button. Weapons added to m_weaponLockingBlock
                // because block was held when their attack started keep StartBlock from running
                // until the button is released, which clears the set.
                case EAegisType.Bravery:
                    // Block
                    bool isPressed = PlayerPreferences.GameInput.Block.IsPressed;

                    if (!m_player.IsBlocking)
                    {
                        if (this.m_weaponLockingBlock.Count > 0 && !isPressed)
                        {
                            this.m_weaponLockingBlock.Clear();
                        }

                        if (isPressed && this.m_weaponLockingBlock.Count == 0)
                        {
                            m_player.StartBlock();
                        }
                    }
                    else if(!isPressed)
                    {
                        m_player.EndBlock();                        
                    }
                                        
                    break;
                // Ardour: StartDodge is called on every frame the button is held, passing whether
                // the player is moving.
                case EAegisType.Ardour:
                    if (PlayerPreferences.GameInput.Block.IsPressed)
                    {
                        m_player.StartDodge(m_player.IsMoving);
                    }
                    break;
                // Faith: a press teleports to the lure when one is invoked and the Teleport key
                // object has been caught; otherwise a press starts invoking the lure. Any frame
                // without the button held calls EndInvokeLure.
                case EAegisType.Faith:
                    // Lure
                    if(FaithLure.Invoked && GameDataManager.Singleton.HasCaughtKeyObject(this.Teleport) && PlayerPreferences.GameInput.Block.WasPressed)
                    {
                        m_player.TeleportToLure();
                    }
                    else if (PlayerPreferences.GameInput.Block.WasPressed)
                    {
                        m_player.StartInvokeLure();
                    }
                    else if (!PlayerPreferences.GameInput.Block.IsPressed)
                    {
                        m_player.EndInvokeLure();
                    }
                    break;
            }

            // Aegis - next/previous
            if (PlayerPreferences.GameInput.PreviousAegis.WasPressed)
            {
                // Previous and next are checked separately, so pressing both in the same frame
                // calls both.
                m_player.SelectPreviousAegis();
            }

            if (PlayerPreferences.GameInput.NextAegis.WasPressed)
            {
                m_player.SelectNextAegis();
            }

            // Nebula change - Time before allowing release
            if (this.m_nebulaChangeTimerEnabled)
            {
                this.m_nebulaChangeTimer += Time.deltaTime;
                // The timer turns itself off once a full second has passed since the last
                // NebulaChange event.
                this.m_nebulaChangeTimerEnabled = this.m_nebulaChangeTimer < 1.0f;
            }

            // Nebula change
            int nebulaSlot;

            // A slot press looks up the nebula stored in that slot for the current aegis and
            // compares it with the equipped one.
            if (NebulaHelper.GetNebulaSlotByInput(out nebulaSlot))
            {
                if (!this.m_nebulaChangeTimerEnabled)
                {
                    int id = GameDataManager.Singleton.CurrentData.GetNebulaAtSlot(m_player.CurrentAegis.AegisType, nebulaSlot);
                    int equipedID = GameDataManager.Singleton.CurrentData.GetEquipedNebula(m_player.CurrentAegis.AegisType);

                    NebulaData targetNebula = NebulaData.GetById(id);
                    NebulaData equipedNebula = NebulaData.GetById(equipedID);

                    // A different nebula is equipped through a NebulaChangeAction. Pressing the
                    // slot of the already equipped nebula starts a change to null instead, which
                    // unequips it. When both are null, neither branch runs.
                    if (targetNebula != equipedNebula)
                    {
                        NebulaChangeAction a = new NebulaChangeAction(m_player.CurrentAegis.AegisType, targetNebula);
                        a.Start();
                    }
                    else if(equipedNebula && targetNebula == equipedNebula)
                    {
                        NebulaChangeAction a = new NebulaChangeAction(m_player.CurrentAegis.AegisType, null);
                        a.Start();
                    }
                }
            }
        }

        private void OnAttackPreparationStartEventHandler(PankapuEventArgs args)
        {
            AttackPreparationStartEvent e = args.Event as AttackPreparationStartEvent;
            if (args.Priority == EventDispatcher.EPriority.Indicator && e.Weapon.Owner == this.m_player)
            {
            }
        }

        private void OnAttackPreparationEndEventHandler(PankapuEventArgs args)
        {
            AttackPreparationEndEvent e = args.Event as AttackPreparationEndEvent;
            if (args.Priority == EventDispatcher.EPriority.Indicator && e.Weapon.Owner == this.m_player)
            {
            }
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;
            // Only attacks made with this player's weapons are tracked.
            if (e.Weapon.Owner == this.m_player)
            {
                // Bloquage de la direction tant que l'on n'a pas relaché la direction
                if (PlayerPreferences.GameInput.Block.IsPressed)
                {
                    // An attack started while block is held locks blocking until block is released
                    // or the attack ends.
                    this.m_weaponLockingBlock.Add(e.Weapon);
                }

                if (e.Weapon.CurrentCombo.InterruptedByMovement || e.Weapon.CurrentCombo.InterruptedByMovementAfterComboStart)
                {
                    // Combos that movement can interrupt lock movement; the HashSet ignores a
                    // weapon that is already present.
                    this.m_weaponLockingMovement.Add(e.Weapon);

                    // The held horizontal sign is recorded only for the first locking weapon, from
                    // the raw X axis of the move input, and is 0 when that axis is exactly 0.
                    if (this.m_weaponLockingMovement.Count == 1)
                    {                        
                        float movement = PlayerPreferences.GameInput.Move.X;
                        this.m_horizontalMovementSignWhenLocked = movement != 0 ? Mathf.Sign(movement) : 0;
                    }
                }
            }
        }

        private void onAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent e = args.Event as AttackEndEvent;
            // Removes the weapon from both lock sets; removing a weapon that is not there does
            // nothing.
            if (e.Weapon.Owner == this.m_player)
            {
                // Free direction de block
                this.m_weaponLockingBlock.Remove(e.Weapon);

                if (e.Weapon.CurrentCombo.InterruptedByMovement || e.Weapon.CurrentCombo.InterruptedByMovementAfterComboStart)
                {
                    this.m_weaponLockingMovement.Remove(e.Weapon);
                }
            }
        }

        // Lors d'une disparition du player, on arrete le mouvement
        private void OnGameElementDisableEventHandler(PankapuEventArgs args)
        {
            // Registered only at Condition priority, where it stops the player's movement.
            switch (args.Priority)
            {
                case EventDispatcher.EPriority.Condition:
                    m_player.EndMovement();
                    break;
            }
        }

        private void onNebulaChangeEventHandler(PankapuEventArgs args)
        {            
            // Each nebula change restarts the one-second window in which slot input is ignored.
            this.m_nebulaChangeTimerEnabled = true;
            this.m_nebulaChangeTimer = 0;
        }

        // Lors de la fin du level, on fait disparaitre le player
        private void OnLevelEndEventHandler(PankapuEventArgs args)
        {
            switch (args.Priority)
            {
                case EventDispatcher.EPriority.Condition:
                        // At Condition priority, the end of the level starts a
                        // GameElementDisableAction on this controller.
                        GameElementDisableAction a = new GameElementDisableAction(this);
                        a.Start();
                    break;
            }
        }

        // Lors de la pause, on sort du keepDirectionMode
        private void onPauseStartEventHandler(PankapuEventArgs args)
        {
            // The first input after resuming uses the plain angle test instead of a reference
            // taken before the pause.
            this.m_keepDirectionEnabled = false;
        }
    }
}
