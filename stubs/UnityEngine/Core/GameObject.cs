// Stand-in for the engine (UnityEngine): an object of the scene holding components and a place in the hierarchy.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal Scene m_scene;
		internal bool m_isAsset;
		internal bool m_destroying;
		internal bool InAsset { get { return transform.root.gameObject.m_isAsset; } }
		private string m_tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, null) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_scene = SceneManager.SceneForNewObject();
			var t = new Transform();
			t.gameObject = this;
			transform = t;
			m_components.Add(t);
			Simulation.Register(this);
			if (components != null)
				foreach (var type in components) AddComponent(type);
		}

		public Transform transform { get; internal set; }
		public GameObject gameObject { get { return this; } }
		public int layer { get; set; }
		/// <summary>
		/// Any tag string is kept here, with null becoming Untagged; Unity throws for a tag not
		/// defined in its tag settings.
		/// </summary>
		public string tag { get { return m_tag; } set { m_tag = value ?? "Untagged"; } }
		public Scene scene { get { return transform.root.gameObject.m_scene; } }
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (m_destroyed) return false;
				var t = transform;
				for (; t.parent != null; t = t.parent)
					if (!t.gameObject.m_activeSelf) return false;
				return t.gameObject.m_activeSelf && !t.gameObject.m_isAsset;
			}
		}

		/// <summary>
		/// An undefined tag just compares false here; Unity reports an error for it.
		/// </summary>
		public bool CompareTag(string tag) { return m_tag == tag; }

		public void SetActive(bool value)
		{
			if (m_activeSelf == value || m_destroyed) return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			bool now = activeInHierarchy;
			if (was != now) PropagateActive(now);
		}

		// Sends the activation/deactivation hooks to this object and to its descendants that follow it.
		internal void PropagateActive(bool active)
		{
			foreach (var c in m_components.ToArray())
			{
				if (c.m_destroyed || activeInHierarchy != active) continue;
				if (active) c.OnActivated(); else c.OnDeactivated();
			}
			foreach (var child in transform.m_children.ToArray())
				if (child.gameObject.m_activeSelf) child.gameObject.PropagateActive(active);
		}

		#region Components
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			if (m_destroyed) return null;
			if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("AddComponent: cannot add " + type); return null; }
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (r != null && !r.IsAbstract && GetComponent(r) == null) AddComponent(r);
			if (typeof(Transform).IsAssignableFrom(type) && type.IsInstanceOfType(transform)) return transform;
			// [DisallowMultipleComponent] is not checked, so a second such component is added;
			// Unity refuses it.
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			if (typeof(Transform).IsAssignableFrom(type))
			{
				((Transform)c).TakeOver(transform);
				m_components[0] = c;
				transform = (Transform)c;
				return c;
			}
			m_components.Add(c);
			if (activeInHierarchy) c.OnActivated();
			return c;
		}

		internal Component AttachClone(Component c)
		{
			c.gameObject = this;
			m_components.Add(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (var c in m_components) if (c is T t && !c.m_destroyed) return t;
			return default(T);
		}
		public Component GetComponent(Type type)
		{
			foreach (var c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
			return null;
		}
		public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (var c in m_components) if (c is T t && !c.m_destroyed) results.Add(t);
		}
		public Component[] GetComponents(Type type) { return Collect(type, false, false).ToArray(); }

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			foreach (var c in Collect(typeof(T), true, includeInactive)) return (T)(object)c;
			return default(T);
		}
		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			foreach (var c in Collect(type, true, includeInactive)) return c;
			return null;
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Collect(typeof(T), true, includeInactive).ConvertAll(c => (T)(object)c).ToArray(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return Collect(type, true, includeInactive).ToArray(); }

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component GetComponentInParent(Type type)
		{
			for (var t = transform; t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				var c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		private List<Component> Collect(Type type, bool children, bool includeInactive)
		{
			var l = new List<Component>();
			CollectInto(l, type, children, includeInactive);
			return l;
		}
		private void CollectInto(List<Component> l, Type type, bool children, bool includeInactive)
		{
			if (children && !includeInactive && !activeInHierarchy) return;
			foreach (var c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) l.Add(c);
			if (children)
				foreach (var child in transform.m_children) child.gameObject.CollectInto(l, type, true, includeInactive);
		}
		#endregion

		#region Messages
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		private bool Deliver(string methodName, object value)
		{
			bool any = false;
			foreach (var c in m_components.ToArray())
				if (c is MonoBehaviour && !c.m_destroyed) any |= Messages.Call(c, methodName, value, true);
			return any;
		}
		#endregion

		#region Search
		public static GameObject Find(string name)
		{
			foreach (var go in Simulation.AllGameObjects())
			{
				if (!go.activeInHierarchy) continue;
				// Any path with a slash must start at a root here; in Unity only a leading slash
				// demands a root, so "A/B" there also matches an A nested deeper.
				if (name.Contains("/"))
				{
					var path = name.TrimStart('/');
					int slash = path.IndexOf('/');
					if (go.transform.parent != null || go.name != (slash < 0 ? path : path.Substring(0, slash))) continue;
					if (slash < 0) return go;
					var t = go.transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				else if (go.name == name) return go;
			}
			return null;
		}
		#endregion
	}
}
