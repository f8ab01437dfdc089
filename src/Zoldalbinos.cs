/*
 * Enemy actor that can be made dizzy only by light: its DizzinessStart handler cancels every other
 * dizziness reason for itself and records when it was lit. Life points come from LifePoints when
 * the actor is initialized, and the actor counts as dead at zero or below. When it finishes
 * despawning dead and the main character was the cause, it increments the DeathVar game counter.
 * It also increments DeathWithoutLightVar if it was not lit since its last Initialize.
 */
using System;
using UnityEngine;


namespace Pankapu
{
    public class Zoldalbinos : MovableActor
    {
        #region Attributes

        public int LifePoints = 100;

        /// <summary>
        /// Names of int game-data variables that are each incremented by one on a counted death.
        /// </summary>
        [GameDataVarAttribute(GameDataVarList.Var.EType.Int)]
        public string DeathVar;
        [GameDataVarAttribute(GameDataVarList.Var.EType.Int)]
        public string DeathWithoutLightVar;

        public AbstractWeapon Weapon;
        public LightChecker LightChecker;

        /// <summary>
        /// Set by a lit dizziness start and cleared in Initialize; it decides whether the no-light
        /// death counter also goes up.
        /// </summary>
        bool m_hasBeenLit;

        #endregion // Attributes

        #region Properties

        public LifePointsFeature LifePointsFeature { get; protected set; }

        public override EActorType ActorType { get { return EActorType.Enemy; } }
        public override EActorID ActorID { get { return EActorID.Zoldalbinos; } }

        public override bool IsDead
        {
            get { return LifePointsFeature.Value <= 0; }
        }

        #endregion // Properties

        #region Unity Interface

        protected override void Awake()
        {
            base.Awake();

            LifePointsFeature = new LifePointsFeature(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            LifePointsFeature.Uninitialize();
            LifePointsFeature = null;

            Weapon = null;
            LightChecker = null;
        }

        protected override void Initialize()
        {
            m_hasBeenLit = false;

            // Passes LifePoints as both the first and last argument, with int.MinValue in between.
            LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Registered at Invulnerability priority; the handler cancels the event by setting
            // IsCancelled.
            EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Invulnerability, onDizzinessStartEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Invulnerability, onDizzinessStartEventHandler);
        }

        #endregion // Unity Interface

        #region Events Handlers

        protected override void despawnEndImpl(DespawnEndEvent e)
        {
            base.despawnEndImpl(e);

            if(IsDead)
            {
                LifePointsFeature.Uninitialize();
                
                // Save death number
                if(IsDeadSource != null)
                {
                    if(IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
                    {
                        GameDataVarIncrementIntAction incrementIntAction = new GameDataVarIncrementIntAction(DeathVar, 1);
                        incrementIntAction.Start();
                        
                        if(!m_hasBeenLit)
                        {
                            GameDataVarIncrementIntAction incrementIntActionWithoutLight = new GameDataVarIncrementIntAction(DeathWithoutLightVar, 1);
                            incrementIntActionWithoutLight.Start();
                        }
                    }
                }
            }
        }

        void onDizzinessStartEventHandler(PankapuEventArgs args)
        {
            DizzinnessStartEvent dizzinessStartEvent = args.Event as DizzinnessStartEvent;

            // Cancel all dizziness that is not Lit for our own target
            if(dizzinessStartEvent.Actor == this)
            {
                // Only dizziness aimed at this actor is filtered; events for other actors pass
                // untouched.
                if(dizzinessStartEvent.Reason != EDizzinessReason.Lit)
                {
                    dizzinessStartEvent.IsCancelled = true;
                }
                else
                {
                    m_hasBeenLit = true;
                }
            }
        }

        #endregion // Events Handlers
    }
}
