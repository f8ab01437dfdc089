/*
 * A PlayMaker action that builds an ExternalCutsceneAction for the Scene field; Reset clears the
 * scene to an empty string.
 */
namespace Pankapu.Playmaker
{
	public class ExternalCutscene : AbstractPlaymakerAction
	{
		public string Scene;
		
		public override void Reset ()
		{
			base.Reset ();
			Scene = string.Empty;
		}
		
		public override IAbstractAction CreateAction ()
		{
			ExternalCutsceneAction action = new ExternalCutsceneAction (Scene);
			return action;
		}
	}
}
