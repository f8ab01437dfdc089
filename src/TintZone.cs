using UnityEngine;

namespace Pankapu
{ 
	/// <summary>
	/// While the game camera is inside Zone, in this object's local space, the zone registers its
	/// tint with TintManager each late frame. The strength rises from 0 at the zone's edge to 1 at
	/// the edge of its inner full-tint area. When the camera is outside, the zone unregisters
	/// itself.
	/// </summary>
	public class TintZone : GameElement 
	{
		public GameCamera Camera;

		public Rect Zone;

		[Range(0f, 1f)]
		public float FullTintRatio = 0.8f;

		public Color Tint = new Color(1, 1, 1, 0.01f);

		private void Reset()
		{
			Zone = new Rect(-5, -5, 10, 10);

			Camera = Object.FindObjectOfType<GameCamera>();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Camera = null;
		}

		public override bool HasLateRun
		{
			get 
			{
				return true;
			}
		}

		public override void LateRun()
		{
			base.LateRun();			
			Vector2 positionInZone = CachedTransform.InverseTransformPoint(Camera.Position);

			if (Zone.Contains(positionInZone))
			{
				float horizontalStrenghtDistance = Mathf.Min(Mathf.Abs(positionInZone.x - Zone.min.x), Mathf.Abs(positionInZone.x - Zone.max.x));
				// The margin is the width outside the full-tint area on one side. For example, a
				// width of 10 with a ratio of 0.8 gives a margin of 1, so a camera 0.5 in from an
				// edge gets a strength of 0.5.
				float horizontalMaxStrenghtDistance = Zone.width * (1f - FullTintRatio) / 2f;

				float verticalStrenghtDistance = Mathf.Min(Mathf.Abs(positionInZone.y - Zone.max.y), Mathf.Abs(positionInZone.y - Zone.min.y));
				float verticalMaxStrenghtDistance = Zone.height * (1f - FullTintRatio) / 2f;

				// The smaller of the two axis ratios is used. It can be greater than 1 deep inside
				// the zone, and Color.Lerp in TintManager clamps it.
				TintManager.Singleton.SetTint(this, Tint, Mathf.Min(horizontalStrenghtDistance / horizontalMaxStrenghtDistance, verticalStrenghtDistance / verticalMaxStrenghtDistance));
			}
			else
			{
				TintManager.Singleton.RemoveZone(this);
			}
		}
	}
}
