/*
 * A PlayMaker action that plays the given FMOD Studio emitter on state entry, then sets its
 * ForceOneShot flag and finishes at once.
 */
using FMODUnity;
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	public class FMODEmitterPlay : FsmStateAction
	{
		public StudioEventEmitter Emitter;
		public bool ForceOneShot;
		
		public override void OnEnter ()
		{
			base.OnEnter ();
			Emitter.Play ();
			Emitter.ForceOneShot = ForceOneShot;
			Finish ();
		}
	}
}
