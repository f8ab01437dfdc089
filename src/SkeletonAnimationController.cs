/*
 * Freezes and restores a set of Spine skeleton animations on pause events, and lets a TimeScale
 * factor multiply their recorded speeds. Awake records each skeleton's own timeScale. Pause and
 * Resume keep a nesting count, so only the first Pause freezes the skeletons and only the matching
 * last Resume restores them. Handlers stay registered only while the component is enabled.
 * Disabling it while paused clears the count and puts back the recorded speeds.
 */
namespace Pankapu
{
	public class SkeletonAnimationController : GameElement
	{
		public Spine.Unity.SkeletonAnimation[] SkeletonAnimations;
		public Actor LinkedActor;

		private int m_pauseCount;

		private float m_timeScale = 1f;

		/// <summary>
		/// Per-skeleton speed recorded in Awake and again by the first Pause. Its index matches
		/// SkeletonAnimations.
		/// </summary>
		private float[] m_timeScales;

		public float TimeScale
		{
			get
			{
				return m_timeScale;
			}

			set
			{
				m_timeScale = value;

				// While paused, the new factor is applied by the last Resume.
				if (m_pauseCount > 0)
				{
					return;
				}

				for (int i = 0; i < SkeletonAnimations.Length; i++)
				{
					var skeleton = SkeletonAnimations[i];

					skeleton.timeScale = m_timeScales[i] * m_timeScale;
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();

			m_timeScales = new float[SkeletonAnimations.Length];

			for (int i = 0; i < SkeletonAnimations.Length; i++)
			{
				m_timeScales[i] = SkeletonAnimations[i].timeScale;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			SkeletonAnimations = null;
			LinkedActor = null;

			m_timeScales = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler(EEventType.PauseStart, EventDispatcher.EPriority.Display, OnPauseStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.PauseEnd, EventDispatcher.EPriority.Display, OnPauseEndEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler(EEventType.PauseStart, EventDispatcher.EPriority.Display, OnPauseStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.PauseEnd, EventDispatcher.EPriority.Display, OnPauseEndEventHandler);

			if (m_pauseCount > 0)
			{
				m_pauseCount = 0;

				for (int i = 0; i < SkeletonAnimations.Length; i++)
				{
					var skeleton = SkeletonAnimations[i];

					// Skips skeletons that have already been destroyed.
					if (skeleton)
					{
						skeleton.timeScale = m_timeScales[i];
					}
				}
			}
		}

		private void OnPauseStartEventHandler(PankapuEventArgs args)
		{
			var ev = (PauseStartEvent)args.Event;

			// Pauses when the event type shares a bit with AffectedByPause. The one exception is a
			// cut-scene pause while LinkedActor is set and targeted by the cut scene; that actor
			// keeps animating.
			if ((ev.PauseType & AffectedByPause) != 0)
			{
				if (!LinkedActor || ev.PauseType != EPauseType.CutScene || (LinkedActor && ev.PauseType == EPauseType.CutScene && !LinkedActor.TargetedByCutScene))
				{
					Pause();
				}
			}
		}

		private void OnPauseEndEventHandler(PankapuEventArgs args)
		{
			var ev = (PauseEndEvent)args.Event;

			if ((ev.PauseType & AffectedByPause) != 0)
			{
				Resume();
			}
		}

		public void Pause()
		{
			// Two PauseStart events take the count to 2. The first PauseEnd leaves it at 1 and the
			// skeletons stay frozen; the second restores them.
			if (m_pauseCount++ == 0)
			{
				for (int i = 0; i < SkeletonAnimations.Length; i++)
				{
					var skeleton = SkeletonAnimations[i];

					m_timeScales[i] = skeleton.timeScale;
					skeleton.timeScale = 0f;
				}
			}
		}

		public void Resume()
		{
			// A Resume with no matching Pause is ignored, so the count never goes below zero.
			if (m_pauseCount > 0)
			{
				if (--m_pauseCount == 0)
				{
					for (int i = 0; i < SkeletonAnimations.Length; i++)
					{
						var skeleton = SkeletonAnimations[i];

						skeleton.timeScale = m_timeScales[i] * TimeScale;
					}
				}
			}
		}
	}
}
