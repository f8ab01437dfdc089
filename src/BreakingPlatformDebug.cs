using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Breaking platform displaying its state with a simple sprite.
	/// </summary>
	public class BreakingPlatformDebug : BreakingPlatform
	{
		/// <summary>
		/// The sprite renderer of the platform.
		/// </summary>
		public SpriteRenderer Renderer;

		/// <summary>
		/// Called on break start.
		/// </summary>
		protected override void breakStart()
		{
		}

		/// <summary>
		/// Called on break progress, fades the sprite out.
		/// </summary>
		/// <param name="time">Time.</param>
		/// <param name="duration">Duration.</param>
		protected override void breakProgress(float time, float duration)
		{
			// The alpha falls linearly from 1 to 0 over the break timer.
			Renderer.color = new Color(Renderer.color.r, Renderer.color.g, Renderer.color.b, 1f - time / duration);
		}

		/// <summary>
		/// Called on break complete, hides the sprite.
		/// </summary>
		protected override void breakComplete()
		{
			Renderer.enabled = false;
		}

		/// <summary>
		/// Called on respawn timer progress.
		/// </summary>
		/// <param name="time">Time.</param>
		/// <param name="duration">Duration.</param>
		protected override void respawnTimerProgress(float time, float duration)
		{
		}

		/// <summary>
		/// Called on respawn, shows the sprite again.
		/// </summary>
		protected override void respawn()
		{
			Renderer.enabled = true;
			Renderer.color = new Color(Renderer.color.r, Renderer.color.g, Renderer.color.b, 1f);
		}
	}
}
