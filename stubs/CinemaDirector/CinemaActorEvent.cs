// Stand-in for the CinemaDirector plug-in (cutscene player): an item happening once, at its Firetime, to each actor of its group.
using System.Collections.Generic;
using UnityEngine;

namespace CinemaDirector
{
	public abstract class CinemaActorEvent : TimelineItem
	{
		public abstract void Trigger(GameObject actor);

		public virtual void Reverse(GameObject actor) { }

		public List<Transform> GetActors()
		{
			return ActorTrackGroup.ActorsOf(this);
		}

		internal override void Step(float runningTime, float deltaTime)
		{
			if (!m_triggered && runningTime >= Firetime)
			{
				m_triggered = true;
				foreach (Transform actor in GetActors())
				{
					Trigger(actor.gameObject);
				}
			}
		}
	}
}
