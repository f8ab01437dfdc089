/*
 * A PlayMaker action that fetches a pooled CheckpointActivateAction, fills it from its three
 * inspector fields and hands it back to the base class.
 */
namespace Pankapu.Playmaker
{
	using HutongGames.PlayMaker;
	
	public class ActivateCheckpoint : AbstractPlaymakerAction
	{
		public Checkpoint Checkpoint;
		public Actor Activator;
		public bool LifeGainAllowed;

		public override IAbstractAction CreateAction()
		{
			CheckpointActivateAction action = ActionPool<CheckpointActivateAction>.GetAction();
			action.Target = this.Checkpoint;
			action.Activator = this.Activator;
			action.LifeGainAllowed = this.LifeGainAllowed;
			return action;
		}
	}
}
