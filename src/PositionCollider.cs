/*
 * Links a box collider to the game element it positions.
 */
using UnityEngine;

namespace Pankapu
{
	public class PositionCollider : MonoBehaviour
	{
		public GameElement Target;
		public BoxCollider2D Collider;

		public Bounds Bounds { get { return this.Collider.bounds; } }
	}
}
