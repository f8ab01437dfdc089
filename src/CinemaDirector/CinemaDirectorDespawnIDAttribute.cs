using UnityEngine;

namespace CinemaDirector
{
	/// <summary>
	/// Edits a cutscene item's string field as a choice among the actor's despawn ids (editor only).
	/// </summary>
	public class CinemaDirectorDespawnIDAttribute : PropertyAttribute
	{
	}
}
