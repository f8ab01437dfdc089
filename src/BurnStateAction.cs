/*
 * A state action that marks its target as Burning and, on each tick, has it lose Damages life
 * points through a pooled FeatureChangeAction credited to this action's Source.
 */
namespace Pankapu
{
	/// <summary>
	/// Burns Target for Duration: every TickInterval it loses Damages life points.
	/// </summary>
	public class BurnStateAction : StateAction
	{
		#region Properties
		public override EActionType Type { get { return EActionType.BurnState; } }
		public override EState State { get { return EState.Burning; } }

		public int Damages { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public BurnStateAction()
		{
		}
		#endregion

		//-------------------------------------------------------------------------
		public override void InitializeVars()
		{
			base.InitializeVars();
			Damages = 0;
		}

		protected override void Tick()
		{
			base.Tick();

			// A missing target or a Damages of zero or less deals nothing, as after
			// InitializeVars.
			if (Target && Damages > 0)
			{
				FeatureChangeAction action = ActionPool<FeatureChangeAction>.GetAction();
				action.Target = Target;
				action.Source = Source;
				action.FeatureType = EFeatureType.LifePoints;
				action.Operation = EOperationType.Add;
				// Adding the negated value lowers life: Damages 5 gives a modifier of -5.
				action.BaseModifier = -Damages;
				action.Reason = EFeatureChangeReason.Undefined;
				action.Start();
			}
		}
	}
}
