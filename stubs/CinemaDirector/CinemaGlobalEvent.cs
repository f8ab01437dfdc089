// Stand-in for the CinemaDirector plug-in (cutscene player): an item happening once, at its Firetime, on no actor.
namespace CinemaDirector
{
	public abstract class CinemaGlobalEvent : TimelineItem
	{
		public abstract void Trigger();

		public virtual void Reverse() { }

		internal override void Step(float runningTime, float deltaTime)
		{
			if (!m_triggered && runningTime >= Firetime)
			{
				m_triggered = true;
				Trigger();
			}
		}
	}
}
