/*
 * Defines a second enemy actor with the same life and death-count handling as Zoldate, armed with
 * two weapons: a melee HittingWeapon and a StunningWeapon. Its life points come from a
 * LifePointsFeature made in Awake and filled in Initialize. If a despawn ends with the actor dead
 * and the main character as the killing source, the DeathVar game-data integer goes up by one. The
 * actor also listens for dizziness starts at the Invulnerability priority and clears CausePushBack
 * on those aimed at itself.
 */
using UnityEngine;

namespace Pankapu
{
    public class ZoldateBoots : MovableActor
    {
        #region Actor attributes

        public override EActorType ActorType { get { return EActorType.Enemy; } }
        public override EActorID ActorID { get { return EActorID.ZoldateBoots; } }
        public LifePointsFeature LifePointsFeature { get; protected set; }
        public override bool IsDead { get { return LifePointsFeature.Value <= 0; } }

        #endregion

        #region Inspector variables

        public int LifePoints = 100;
        /// <summary>
        /// Names the integer game-data variable that despawnEndImpl raises by one when the main
        /// character kills this actor.
        /// </summary>
        [GameDataVar(GameDataVarList.Var.EType.Int)]
        public string DeathVar;
        public HittingWeapon MeleeWeapon;
        public StunningWeapon StunningWeapon;

        #endregion

        #region Protected methods

        protected override void Awake()
        {
            base.Awake();

            LifePointsFeature = new LifePointsFeature(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            MeleeWeapon = null;
            StunningWeapon = null;

            LifePointsFeature.Uninitialize();
            LifePointsFeature = null;
        }

        protected override void Initialize()
        {
            LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            // Registered on each enable and removed in OnDisable with the same priority; while the
            // component is disabled, its dizziness events keep their push-back.
            EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Invulnerability, onDizzinessStartEventHandler);
        }

		protected override void OnDisable()
        {
			base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Invulnerability, onDizzinessStartEventHandler);
        }

        protected override void despawnEndImpl(DespawnEndEvent e)
        {
            base.despawnEndImpl(e);

            if(IsDead)
            {
                LifePointsFeature.Uninitialize();

                if(IsDeadSource != null && IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
                {
                    GameDataVarIncrementIntAction action = new GameDataVarIncrementIntAction(DeathVar, 1);
                    action.Start();
                }
            }
        }

        #region Handlers

        private void onDizzinessStartEventHandler(PankapuEventArgs args)
        {
            DizzinnessStartEvent e = args.Event as DizzinnessStartEvent;
            // Only this actor's events are changed; dizziness on any other actor keeps its
            // push-back flag.
            if(e.Actor == this)
            {
                e.CausePushBack = false;
            }
        }

        #endregion
        #endregion
    }
}
