/*
 * Forwards each configured FMOD parameter name and value to the music player singleton, in array
 * order, when triggered; an empty array changes nothing.
 */
using Pankapu;
using UnityEngine;

namespace CinemaDirector
{
	[CutsceneItem("Pankapu", "Set Music Parameters", CutsceneItemGenre.GlobalItem)]
	public class SetMusicParameters : CinemaGlobalEvent
	{
		public FMODUnity.ParamRef[] Parameters;
	
		public override void Trigger()
		{
			for (int i = 0; i < Parameters.Length; i++)
			{
				var param = Parameters[i];
				MusicPlayer.Singleton.SetParameter(param.Name, param.Value);
			}
		}
	}
}
