using UnityEngine;

namespace CinemaDirector
{
	/// <summary>
	/// Edits a cutscene item's string field as a choice among the actor's Spine animations (editor only).
	/// </summary>
	public class CinemaDirectorSpineAnimationAttribute : PropertyAttribute
	{
	}
}
