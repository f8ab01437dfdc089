// Stand-in for the engine (UnityEngine): position, rotation, scale and hierarchy of a GameObject (world = parents' TRS composed).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> m_children = new List<Transform>();
		private Transform m_parent;
		private Vector3 m_localPosition;
		private Quaternion m_localRotation = new Quaternion { w = 1f };
		private Vector3 m_localScale = new Vector3(1f, 1f, 1f);

		protected internal Transform() { }

		public bool hasChanged { get; set; }

		#region Hierarchy
		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
		public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
		public int childCount { get { return m_children.Count; } }
		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException in this stub, while
		/// Unity throws a UnityException for a transform child out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return m_children[index]; }
		/// <summary>
		/// The stub enumerates a copy of the child list, so reparenting children inside a foreach
		/// still visits each original child once, while Unity's enumerator reads the live children
		/// by index and can skip some.
		/// </summary>
		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_parent || m_destroyed) return;
			for (var a = p; a != null; a = a.m_parent) if (a == this) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool wasActive = gameObject.activeInHierarchy;
			var scene = gameObject.scene;
			m_parent?.m_children.Remove(this);
			m_parent = p;
			p?.m_children.Add(this);
			gameObject.m_scene = scene;
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				var ps = p != null ? p.lossyScale : new Vector3(1f, 1f, 1f);
				m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			hasChanged = true;
			bool isActive = gameObject.activeInHierarchy;
			if (wasActive != isActive) gameObject.PropagateActive(isActive);
		}


		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				if (part == "..") { t = t.m_parent; if (t == null) return null; continue; }
				Transform found = null;
				foreach (var c in t.m_children) if (c.gameObject.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		public Transform FindChild(string n) { return Find(n); }

		// A Transform subclass added by AddComponent takes the place of the old one.
		internal void TakeOver(Transform old)
		{
			m_localPosition = old.m_localPosition;
			m_localRotation = old.m_localRotation;
			m_localScale = old.m_localScale;
			m_parent = old.m_parent;
			if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(old)] = this;
			foreach (var c in old.m_children) { c.m_parent = this; m_children.Add(c); }
			old.m_children.Clear();
			old.m_parent = null;
			old.m_destroyed = true;
		}

		internal void CopyLocal(Transform from)
		{
			m_localPosition = from.m_localPosition;
			m_localRotation = from.m_localRotation;
			m_localScale = from.m_localScale;
		}

		internal void AttachChild(Transform child)
		{
			child.m_parent = this;
			m_children.Add(child);
		}
		#endregion

		#region Local and world TRS
		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; hasChanged = true; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = Norm(value); hasChanged = true; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; hasChanged = true; } }

		public Vector3 position
		{
			get { return m_parent != null ? m_parent.TransformPoint(m_localPosition) : m_localPosition; }
			set { localPosition = m_parent != null ? m_parent.InverseTransformPoint(value) : value; }
		}
		public Quaternion rotation
		{
			get { return m_parent != null ? Mul(m_parent.rotation, m_localRotation) : m_localRotation; }
			set { localRotation = m_parent != null ? Mul(Inv(m_parent.rotation), value) : value; }
		}
		public Vector3 lossyScale
		{
			// The stub multiplies scales component by component and ignores the parent's rotation,
			// while Unity derives lossyScale from the world matrix, so the two differ under a
			// rotated parent with non-uniform scale.
			get { var s = m_localScale; return m_parent != null ? Mul(m_parent.lossyScale, s) : s; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 right { get { return Rot(rotation, new Vector3(1f, 0f, 0f)); } set { rotation = FromTo(new Vector3(1f, 0f, 0f), value); } }
		public Vector3 up { get { return Rot(rotation, new Vector3(0f, 1f, 0f)); } set { rotation = FromTo(new Vector3(0f, 1f, 0f), value); } }
		/// <summary>
		/// The stub's setter turns +z onto the value by the shortest arc, so roll can differ from
		/// Unity, which sets forward with Quaternion.LookRotation and keeps the world up.
		/// </summary>
		public Vector3 forward { get { return Rot(rotation, new Vector3(0f, 0f, 1f)); } set { rotation = FromTo(new Vector3(0f, 0f, 1f), value); } }

		public Vector3 TransformPoint(Vector3 p)
		{
			var local = Rot(m_localRotation, Mul(m_localScale, p)) + m_localPosition;
			return m_parent != null ? m_parent.TransformPoint(local) : local;
		}
		public Vector3 TransformVector(Vector3 v) { return TransformPoint(v) - TransformPoint(new Vector3()); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var local = m_parent != null ? m_parent.InverseTransformPoint(p) : p;
			var v = Rot(Inv(m_localRotation), local - m_localPosition);
			return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
		}
		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) { Turn(Quaternion.Euler(eulers), relativeTo); }
		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) { Turn(Quaternion.Euler(xAngle, yAngle, zAngle), relativeTo); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) { Turn(Quaternion.AngleAxis(angle, axis), relativeTo); }
		private void Turn(Quaternion q, Space relativeTo)
		{
			if (relativeTo == Space.Self) localRotation = Mul(m_localRotation, q);
			else rotation = Mul(q, rotation);
		}
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var q = Quaternion.AngleAxis(angle, axis);
			position = point + Rot(q, position - point);
			rotation = Mul(q, rotation);
		}
		#endregion

		#region Quaternion helpers
		private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
		private static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		internal static Quaternion Mul(Quaternion a, Quaternion b)
		{
			return new Quaternion
			{
				x = a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				y = a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				z = a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				w = a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z
			};
		}
		internal static Quaternion Inv(Quaternion q) { return new Quaternion { x = -q.x, y = -q.y, z = -q.z, w = q.w }; }
		internal static Vector3 Rot(Quaternion q, Vector3 v)
		{
			if (q.x == 0f && q.y == 0f && q.z == 0f) return v;
			var r = Mul(Mul(q, new Quaternion { x = v.x, y = v.y, z = v.z }), Inv(q));
			return new Vector3(r.x, r.y, r.z);
		}
		private static Quaternion Norm(Quaternion q)
		{
			float m = (float)System.Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return m < 1e-9f ? new Quaternion { w = 1f } : new Quaternion { x = q.x / m, y = q.y / m, z = q.z / m, w = q.w / m };
		}
		private static Quaternion FromTo(Vector3 a, Vector3 b)
		{
			var c = new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
			float d = a.x * b.x + a.y * b.y + a.z * b.z;
			float lb = (float)System.Math.Sqrt(b.x * b.x + b.y * b.y + b.z * b.z);
			if (lb < 1e-9f) return new Quaternion { w = 1f };
			if (d / lb < -0.99999f) return System.Math.Abs(a.x) > 0.5f ? new Quaternion { y = 1f } : new Quaternion { x = 1f };
			return Norm(new Quaternion { x = c.x, y = c.y, z = c.z, w = lb + d });
		}
		#endregion
	}

	public enum Space { World = 0, Self = 1 }
}
