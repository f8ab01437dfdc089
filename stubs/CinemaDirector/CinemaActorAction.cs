// Stand-in for the CinemaDirector plug-in (cutscene player): an item lasting its Duration, acting on each actor of its group.
using System.Collections.Generic;
using UnityEngine;

namespace CinemaDirector
{
	public abstract class CinemaActorAction : TimelineAction
	{
		public abstract void Trigger(GameObject actor);

		/// <summary>runningTime is the time since Firetime.</summary>
		public virtual void UpdateTime(GameObject actor, float runningTime, float deltaTime) { }

		public abstract void End(GameObject actor);

		public List<Transform> GetActors()
		{
			return ActorTrackGroup.ActorsOf(this);
		}

		internal override void TriggerAll()
		{
			foreach (Transform actor in GetActors())
			{
				Trigger(actor.gameObject);
			}
		}

		internal override void UpdateAll(float time, float deltaTime)
		{
			foreach (Transform actor in GetActors())
			{
				UpdateTime(actor.gameObject, time, deltaTime);
			}
		}

		internal override void EndAll()
		{
			foreach (Transform actor in GetActors())
			{
				End(actor.gameObject);
			}
		}
	}
}
