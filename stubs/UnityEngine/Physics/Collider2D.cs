// Stand-in for the engine (UnityEngine): base of the 2D colliders; its world shape follows the transform (position, rotation, scale) and offset.
namespace UnityEngine
{
	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }

		internal abstract Shape2D WorldShape();

		internal bool IsLive => this && enabled && gameObject.activeInHierarchy;

		public Bounds bounds
		{
			get
			{
				Shape2D s = WorldShape();
				float z = transform.position.z;
				if (s.Empty) return new Bounds(new Vector3(transform.position.x, transform.position.y, z), Vector3.zero);
				Bounds b = new Bounds();
				b.SetMinMax(new Vector3(s.Min.x, s.Min.y, z), new Vector3(s.Max.x, s.Max.y, z));
				return b;
			}
		}

		public bool IsTouching(Collider2D collider) => collider != null && IsLive && collider.IsLive && WorldShape().Overlaps(collider.WorldShape());

		// A collider that stops being live ends its trigger contacts at once, as the engine does on disable and destroy.
		internal override void OnEnabledChanged(bool value) { base.OnEnabledChanged(value); if (!value) Physics2D.EndContacts(this); }
		internal override void OnDeactivated() { base.OnDeactivated(); Physics2D.EndContacts(this); }
		internal override void OnDestroyed() { base.OnDestroyed(); Physics2D.EndContacts(this); }

		internal Vector2 ToWorld(Vector2 local) => transform.TransformPoint(new Vector3(local.x + offset.x, local.y + offset.y, 0f));
	}
}
