using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// An element that stands on grounds: gravity behaviours, moving grounds and zones set, clear
	/// and read its ground through this interface.
	/// </summary>
	public interface IGroundedGameElement : IGameElement
	{
		#region Ground

		bool IsGrounded { get; }
		GameObject Ground { get; }
		Collider2D GroundCollider { get; }
		bool IntangibleGroundAllowed { get; }
		bool IntangibleGround { get; }
		float GroundSlope { get; set; }
		Vector2 GroundSlopeGravityDirection { get; set; }
		Bounds PositionColliderBounds { get; }
		Vector2 GravityDirection { get; }
		bool InteractWithPlatforms { get; }

		void ClearGround();
		void SetGround(GameObject ground, Collider2D groundCollider, float groundSlope, Vector2 groundSlopeGravityDirection, bool fromAnotherGround = false);

		#endregion

		#region Moving grounds

		Vector2 ComputeWorldVerticalDeltaMovement(bool fromMovingGround);
		void CheckMovingGround(Collider2D movingGroundCollider, Vector2 movingGroundMovement);
		void MoveWithGround(Vector3 movingGroundMovement);
		void PushedByGround(MovingGround ground, Collider2D groundCollider, Vector3 groundMovement);

		#endregion
	}
}
