/*
 * A PlayMaker action that stops the given FMOD Studio emitter on state entry and finishes at once.
 */
using FMODUnity;
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	public class FMODEmitterStop : FsmStateAction
	{
		public StudioEventEmitter Emitter;
		
		public override void OnEnter ()
		{
			base.OnEnter ();
			Emitter.Stop ();
			Finish ();
		}
	}
}
