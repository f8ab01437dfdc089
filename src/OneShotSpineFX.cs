using System;
using Spine.Unity;

namespace Pankapu
{
	/// <summary>
	/// Spine effect played once from each enable. Its animation's mark event (or, without one, its end)
	/// raises the subclass's event once; its end raises FXEnd and deactivates it.
	/// </summary>
	public abstract class OneShotSpineFX : GameElement
	{
		public SkeletonAnimation Skeleton;
		public string AnimationName = "animation";

		public event EventHandler FXEnd;

		private bool m_markRaised;
		private EventArgs m_eventArgs = new EventArgs();

		/// <summary>Name of the animation event that marks the subclass's moment.</summary>
		protected abstract string MarkEventName { get; }

		/// <summary>Raises the subclass's event for the marked moment.</summary>
		protected abstract void RaiseMark(EventArgs args);

		protected override void OnEnable()
		{
			base.OnEnable();

			m_markRaised = false;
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
			if (e.Data.Name == MarkEventName)
			{
				raiseMark();
			}
		}

		private void onAnimationComplete(Spine.TrackEntry trackEntry)
		{
			raiseMark();

			if (FXEnd != null)
			{
				FXEnd(this, m_eventArgs);
			}
			gameObject.SetActive(false);
		}

		private void raiseMark()
		{
			if (!m_markRaised)
			{
				m_markRaised = true;
				RaiseMark(m_eventArgs);
			}
		}
	}
}
