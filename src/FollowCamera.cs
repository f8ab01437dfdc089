/*
 * Each LateUpdate, moves Transform so it tracks a GameCamera's position plus TargetOffset on each
 * axis whose Follow flag is set, optionally pinned to the view's left, right, top or bottom edge.
 * It also runs in edit mode, and OnEnable looks up a GameCamera when none is assigned.
 */
using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	public class FollowCamera : MonoBehaviour
	{
		public enum EVerticalAlignment
		{
			Top,
			Center,
			Bottom
		}

		public enum EHorizontalAlignment
		{
			Left,
			Center,
			Right
		}

		public Transform Transform;
		public GameCamera Camera;
		public EVerticalAlignment VerticalAlignment;
		public EHorizontalAlignment HorizontalAlignment;
		public bool FollowX = true, FollowY = true;

		public Vector3 TargetOffset;

		private void OnEnable()
		{
			if (Camera == null)
				Camera = FindObjectOfType<GameCamera> ();
		}

		private void LateUpdate()
		{
			Vector3 position = Transform.position;

			if (FollowX) {
				position.x = Camera.Position.x + TargetOffset.x;

				// Half the orthographic view width is orthographicSize times aspect; e.g. size 5
				// and aspect 1.6 put Left 8 units left of the camera.
				if (HorizontalAlignment == EHorizontalAlignment.Left)
					position.x -= Camera.Camera.orthographicSize * Camera.Camera.aspect;
				else if (HorizontalAlignment == EHorizontalAlignment.Right)
					position.x += Camera.Camera.orthographicSize * Camera.Camera.aspect;
			}

			if (FollowY) {
				position.y = Camera.Position.y + TargetOffset.y;

				// Half the view height is orthographicSize, so Top with size 5 sits 5 units above
				// the camera.
				if (VerticalAlignment == EVerticalAlignment.Top)
					position.y += Camera.Camera.orthographicSize;
				else if (VerticalAlignment == EVerticalAlignment.Bottom)
					position.y -= Camera.Camera.orthographicSize;
			}

			Transform.position = position;
		}
	}
}
