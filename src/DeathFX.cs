using System;
using Spine.Unity;

namespace Pankapu
{
	/// <summary>
	/// Spine effect played once from each enable. Its animation's "HideBody" event (or, without one,
	/// its end) raises HideBody, the moment to hide the body it replaces; its end raises FXEnd and deactivates it.
	/// </summary>
	public class DeathFX : GameElement
	{
		public SkeletonAnimation Skeleton;
		public string AnimationName = "animation";
		public string HideBodyEventName = "HideBody";

		public event EventHandler HideBody;
		public event EventHandler FXEnd;

		private bool m_hideBodyRaised;
		private EventArgs m_eventArgs = new EventArgs();

		protected override void OnEnable()
		{
			base.OnEnable();

			m_hideBodyRaised = false;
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
			if (e.Data.Name == HideBodyEventName)
			{
				raiseHideBody();
			}
		}

		private void onAnimationComplete(Spine.TrackEntry trackEntry)
		{
			raiseHideBody();

			if (FXEnd != null)
			{
				FXEnd(this, m_eventArgs);
			}
			gameObject.SetActive(false);
		}

		private void raiseHideBody()
		{
			if (!m_hideBodyRaised)
			{
				m_hideBodyRaised = true;
				if (HideBody != null)
				{
					HideBody(this, m_eventArgs);
				}
			}
		}
	}
}
