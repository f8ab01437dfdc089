// Stand-in for the CinemaDirector plug-in (cutscene player): an item lasting its Duration, on no actor.
namespace CinemaDirector
{
	public abstract class CinemaGlobalAction : TimelineAction
	{
		public abstract void Trigger();

		/// <summary>time is the time since Firetime.</summary>
		public virtual void UpdateTime(float time, float deltaTime) { }

		public abstract void End();

		public virtual void SetTime(float time, float deltaTime) { }

		public virtual void ReverseTrigger() { }

		public virtual void ReverseEnd() { }

		/// <summary>The cutscene stopped while the item was running.</summary>
		public virtual void Stop() { }

		internal override void TriggerAll()
		{
			Trigger();
		}

		internal override void UpdateAll(float time, float deltaTime)
		{
			UpdateTime(time, deltaTime);
		}

		internal override void EndAll()
		{
			End();
		}

		internal override void StopAll()
		{
			Stop();
		}
	}
}
