/*
 * Applies a forced screen tint through the tint manager. The fade-in, hold and fade-out times are
 * given as fractions of the action's duration.
 */
using UnityEngine;
using Pankapu;
using static Pankapu.Helper.Math;

namespace CinemaDirector
{	
	[CutsceneItem("Pankapu", "TintFade", CutsceneItemGenre.GlobalItem)]
	public class TintFade : CinemaGlobalAction
	{
		public Color Tint = Color.white;
		[HideInInspector]
		public float FadeInDuration = 0.5f;
		EEasingType FadeInEasing;
		[HideInInspector]
		public float KeepTintDuration = 0.0f;
		[HideInInspector]
		public float FadeOutDuration = 0.5f;
		EEasingType FadeOutEasing;
		
		public bool AlwaysKeepTint = false;
		
		public override void Trigger()
		{
			// With Duration 4 and FadeInDuration 0.5, the fade-in lasts 2 seconds and the next
			// value is 2 plus 4 times KeepTintDuration. The fade-out flag is true only when
			// FadeOutDuration is positive.
			float fadeInDuration = Duration * FadeInDuration;
			TintManager.Singleton.TweenForcedTint(Tint, fadeInDuration, fadeInDuration + Duration * KeepTintDuration, FadeInEasing, FadeOutDuration > 0f, FadeOutEasing, Duration * FadeOutDuration, AlwaysKeepTint);
		}
		
		/// <summary>
		/// Left empty: ending the action changes nothing here, so the tint's timing rests entirely
		/// on the values passed at Trigger.
		/// </summary>
		public override void End()
		{
		}
	}
}
