/*
 * Timed action that plays an animation on an actor's animator and adds to the animator's
 * BlockingAnimationCount while it holds. If the actor has not spawned at start, the action saves
 * Duration and sets it to 0. It then waits for a DespawnEnd event for that actor before restoring
 * the duration, re-enabling the timer and playing. StopImpl undoes both the wait and the count.
 */
namespace Pankapu
{
	public class ActorPlayAnimationAction : TimedAction
	{
		#region PUBLIC VARS
		#endregion
		#region PRIVATE VARS
		/// <summary>
		/// Holds the caller's Duration while the working Duration is 0 during the spawn wait.
		/// </summary>
		float m_savedDuration;
		bool m_animationPlayed = false;
		bool m_waitingForSpawn = false;
		#endregion
		#region PUBLIC METHODS
		public ActorPlayAnimationAction() : base() { }
		#endregion
		#region INTERFACE METHODS
		public override EActionType Type { get { return EActionType.ActorPlayAnimation; } }
		public ActorAnimator Animator { get; set; }
		public string Animation { get; set; }
		public bool Loop { get; set; }
		public float StartAt { get; set; }
		public override void InitializeVars()
		{
			Animator = null;
			Animation = string.Empty;
			Loop = false;
			StartAt = 0;
		}

		protected override void StartImpl()
		{
			m_animationPlayed = false;
			// The wait is set up before base.StartImpl, so the base sees a zero Duration.
			if (!Animator.Actor.HasSpawned)
			{
				EventDispatcher.Singleton.addEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Condition, OnDespawnEndEventHandler);
				m_waitingForSpawn = true;
				m_savedDuration = Duration;
				Duration = 0;
			}
			
			base.StartImpl();

			if (Animator.Actor.HasSpawned)
			{
				playAnimation();
			}
		}

		protected override void StopImpl()
		{
			base.StopImpl();

			if (m_waitingForSpawn)
			{
				m_waitingForSpawn = false;
				EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Condition, OnDespawnEndEventHandler);
				Duration = m_savedDuration;
			}

			// Decrements only if playAnimation ran, so stopping before spawn leaves the count
			// unchanged.
			if (m_animationPlayed)
				Animator.BlockingAnimationCount--;
		}
		#endregion
		#region PROTECTED METHODS
		
		#region PRIVATE METHODS
		private void playAnimation()
		{
			m_animationPlayed = true;
			Animator.BlockingAnimationCount++;
			Animator.PlayAnimation(Animation, Loop, StartAt, 0);
		}

		void OnDespawnEndEventHandler(PankapuEventArgs args)
		{
			DespawnEndEvent evt = args.Event as DespawnEndEvent;
			if (m_waitingForSpawn && evt.Target == Animator.Actor)
			{
				m_waitingForSpawn = false;
				EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Condition, OnDespawnEndEventHandler);
				Duration =  m_savedDuration;
				// Example: a saved Duration of 2 is restored and turns the timer on; a looping
				// animation created with 0 keeps the timer off.
				TimerEnabled = Duration > 0;
				playAnimation();
			}
		}
		#endregion
		#endregion
	}
}
