// Stand-in for the CinemaDirector plug-in (cutscene player): the group naming the actor its child items act on.
using System.Collections.Generic;
using UnityEngine;

namespace CinemaDirector
{
	public class ActorTrackGroup : MonoBehaviour
	{
		public Transform Actor { get; set; }

		/// <summary>The actor of the group above the item, if any.</summary>
		internal static List<Transform> ActorsOf(Component item)
		{
			List<Transform> actors = new List<Transform>();
			ActorTrackGroup group = item.GetComponentInParent<ActorTrackGroup>();
			if (group != null && group.Actor != null)
			{
				actors.Add(group.Actor);
			}
			return actors;
		}
	}
}
