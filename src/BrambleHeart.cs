/*
 * An enemy actor whose life total is kept in a LifePointsFeature and which reacts to its own
 * despawn cut scene. When a DespawnStart event targets it, it flags itself as targeted by the cut
 * scene and starts a cut-scene pause. When the matching DespawnEnd arrives, it stops the pause,
 * clears the flag and can update game data variables. Handlers are added in OnEnable and removed
 * in OnDisable. The feature is created in Awake and uninitialized in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace Pankapu
{
    public class BrambleHeart : Actor
    {
        /// <summary>
        /// Copied into the feature only in Initialize, so changing it later has no effect unless
        /// Initialize runs again.
        /// </summary>
        public int LifePoints = 1000;

		public bool IncrementVariable;
		/// <summary>
		/// Name of an int game data variable that goes up by one when this actor's despawn ends,
		/// and only when IncrementVariable is set.
		/// </summary>
		[GameDataVar(GameDataVarList.Var.EType.Int)]
		public string VariableToIncrement = string.Empty;
		public bool SetVariable;
		[GameDataVar(GameDataVarList.Var.EType.Bool)]
		public string VariableToSet = string.Empty;

		/// <summary>
		/// Created in Awake with the CutScene pause type, started by the DespawnStart handler and
		/// stopped by the DespawnEnd handler.
		/// </summary>
		private PauseAction m_pauseAction;

		public override EActorID ActorID { get { return EActorID.BrambleHeart; } }
        public override EActorType ActorType { get { return EActorType.Enemy; } }
		public override bool IsDead { get { return LifePointsFeature.Value <= 0; } }
        public LifePointsFeature LifePointsFeature { get; private set; }
		
		protected override void Awake()
		{
			base.Awake();

			m_pauseAction = new PauseAction();
			m_pauseAction.PauseType = EPauseType.CutScene;

			// Features
			LifePointsFeature = new LifePointsFeature(this);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Features
			LifePointsFeature.Uninitialize();
		}
		
		protected override void Initialize()
		{
			LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Indicator, OnDespawnStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Indicator, OnDespawnEndEventHandler);
		}
		protected override void OnDisable()
		{
			base.OnDisable();
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Indicator, OnDespawnStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Indicator, OnDespawnEndEventHandler);
		}

		private void OnDespawnStartEventHandler(PankapuEventArgs args)
		{
			var evnt = (args.Event as DespawnStartEvent);
			// Despawn events for other actors reach this handler too, so only this actor's own
			// despawn starts the pause.
			if (evnt.Target == this)
			{
				TargetedByCutScene = true;
				m_pauseAction.Start();
			}
		}
		
		private void OnDespawnEndEventHandler(PankapuEventArgs args)
		{
			var evnt = (args.Event as DespawnEndEvent);
			if (evnt.Target == this)
			{
				// The pause ends before the flag is cleared and before the game data actions run.
				m_pauseAction.Stop();
				TargetedByCutScene = false;

				if (IncrementVariable)
				{
					var incAction = new GameDataVarIncrementIntAction(VariableToIncrement, 1);
					incAction.Start();
				}

				if (SetVariable)
				{
					var setAction = new GameDataVarSetBoolAction(VariableToSet, true);
					setAction.Start();
				}
			}
		}

	}
}
