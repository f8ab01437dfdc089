using System;
using Spine.Unity;

namespace Pankapu
{
	/// <summary>
	/// Spine effect played once from each enable. Its animation's "DisplayPankapu" event (or, without one,
	/// its end) raises DisplayPankapu, the moment to show the character it brings in; its end raises FXEnd and deactivates it.
	/// </summary>
	public class SpawnFX : GameElement
	{
		public SkeletonAnimation Skeleton;
		public string AnimationName = "animation";
		public string DisplayPankapuEventName = "DisplayPankapu";

		public event EventHandler DisplayPankapu;
		public event EventHandler FXEnd;

		private bool m_displayPankapuRaised;
		private EventArgs m_eventArgs = new EventArgs();

		protected override void OnEnable()
		{
			base.OnEnable();

			m_displayPankapuRaised = false;
			Skeleton.state.ClearTracks();
			Skeleton.state.Event += onAnimationEvent;
			Skeleton.state.Complete += onAnimationComplete;
			Skeleton.state.SetAnimation(0, AnimationName, false);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			Skeleton.state.Event -= onAnimationEvent;
			Skeleton.state.Complete -= onAnimationComplete;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Skeleton = null;
		}

		private void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
		{
			if (e.Data.Name == DisplayPankapuEventName)
			{
				raiseDisplayPankapu();
			}
		}

		private void onAnimationComplete(Spine.TrackEntry trackEntry)
		{
			raiseDisplayPankapu();

			if (FXEnd != null)
			{
				FXEnd(this, m_eventArgs);
			}
			gameObject.SetActive(false);
		}

		private void raiseDisplayPankapu()
		{
			if (!m_displayPankapuRaised)
			{
				m_displayPankapuRaised = true;
				if (DisplayPankapu != null)
				{
					DisplayPankapu(this, m_eventArgs);
				}
			}
		}
	}
}
