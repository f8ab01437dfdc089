using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// An element of the scene: the events, features and displays that only know an element by
	/// this interface read its place and facing.
	/// </summary>
	public interface IGameElement
	{
		Transform CachedTransform { get; }
		Vector3 Position { get; set; }
		Vector2 ForwardDirection { get; }
	}
}
