/*
 * A state action that reports the FreezeState action type and the Freezing state; everything else
 * it inherits from StateAction unchanged.
 */
namespace Pankapu
{
	/// <summary>
	/// Freezes Target for Duration.
	/// </summary>
	public class FreezeStateAction : StateAction
	{
		#region Properties
		public override EActionType Type { get { return EActionType.FreezeState; } }
		public override EState State { get { return EState.Freezing; } }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public FreezeStateAction()
		{
		}
		#endregion
	}
}
