// Stand-in for the engine (UnityEngine): the frame loop (for the start program and tests) and the registry of live objects.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Simulation
	{
		private sealed class InvokeEntry
		{
			public MonoBehaviour Owner;
			public string Method;
			public float Due;
			public float Repeat;
		}

		private static readonly List<GameObject> s_objects = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		private static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
		private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		private static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();
		internal static readonly List<ScriptableObject> s_scriptables = new List<ScriptableObject>();

		// Exceptions thrown by scripts' messages: logged and kept here, the frame goes on as in the engine.
		public static readonly List<Exception> Exceptions = new List<Exception>();
		// Other stand-ins' per-frame work (tweens, animation), run after the scripts' Update with the scaled delta time.
		public static event Action<float> Updating;
		// Raised by Reset so other stand-ins can clear their state.
		public static event Action Resetting;

		#region Frame
		public static void Steps(int n, float deltaTime = 1f / 60f) { for (int i = 0; i < n; i++) Step(deltaTime); }

		public static void Step(float deltaTime = 1f / 60f)
		{
			ProcessDestroys();
			Time.unscaledDeltaTime = deltaTime;
			// deltaTime is not capped here, so a large step passes through unchanged; the engine
			// limits Time.deltaTime to Time.maximumDeltaTime.
			Time.s_deltaTime = deltaTime * Time.timeScale;
			Time.time += Time.s_deltaTime;
			Time.unscaledTime += deltaTime;
			Time.realtimeSinceStartup += deltaTime;
			Time.frameCount++;
			Input.NextFrame();
			SceneManager.Tick();
			RunStarts();

			float frameDelta = Time.s_deltaTime;
			Time.s_deltaTime = Time.fixedDeltaTime;
			// FixedUpdate is sent exactly once per step with deltaTime set to fixedDeltaTime, even
			// when timeScale is 0; the engine runs it as many times as the elapsed scaled time
			// calls for, possibly zero.
			Send("FixedUpdate");
			Guard(Physics2D.UpdateTriggers);
			RunCoroutines(1);
			Time.s_deltaTime = frameDelta;

			RunStarts();
			Send("Update");
			var updating = Updating;
			if (updating != null) Guard(() => updating(Time.deltaTime));
			RunInvokes();
			RunCoroutines(0);
			RunStarts();
			Send("LateUpdate");
			GUI.Labels.Clear();
			// OnGUI goes out once per step; the engine sends it several times a frame, once for
			// each GUI event such as layout and repaint.
			Send("OnGUI");
			ProcessDestroys();
			RunCoroutines(2);
		}

		// For tests: destroys every object (assets too), forgets registered scenes and resources, input, time and prefs in memory.
		public static void Reset()
		{
			// Newest first, as a teardown unwinds; objects that scripts create while being destroyed go too.
			for (int round = 0; round < 4 && s_objects.Exists(go => !go.m_destroyed); round++)
				for (int i = s_objects.Count - 1; i >= 0; i--) if (i < s_objects.Count && s_objects[i].transform.parent == null) DestroyNow(s_objects[i]);
			foreach (var so in s_scriptables.ToArray()) DestroyNow(so);
			s_objects.Clear();
			s_behaviours.Clear();
			s_pendingStart.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_pendingDestroy.Clear();
			s_scriptables.Clear();
			Exceptions.Clear();
			GUI.Labels.Clear();
			Time.Reset();
			Input.Reset();
			SceneManager.Reset();
			Resources.Reset();
			PlayerPrefs.Reset();
			Application.Reset();
			Screen.SetResolution(1920, 1080, true);
			Resetting?.Invoke();
		}

		private static void Send(string message)
		{
			// Scripts receive each message in the order they first woke; no script execution order
			// of the kind the engine applies is consulted.
			foreach (var mb in s_behaviours.ToArray())
				if (mb.m_started && mb.m_enableSent && !mb.m_destroyed ) Messages.Call(mb, message);
		}

		private static void RunStarts()
		{
			while (s_pendingStart.Count > 0)
			{
				var batch = s_pendingStart.ToArray();
				s_pendingStart.Clear();
				foreach (var mb in batch)
				{
					if (mb.m_started || mb.m_destroyed || !mb.m_enableSent || DestroyDue(mb)) continue;
					mb.m_started = true;
					Messages.Call(mb, "Start");
				}
			}
		}

		private static void Guard(Action action)
		{
			try { action(); }
			catch (Exception e) { Report(e, null); }
		}

		internal static void Report(Exception e, Object context)
		{
			Exceptions.Add(e);
			Debug.LogException(e, context);
		}
		#endregion

		#region Registry
		internal static void Register(GameObject go) { s_objects.Add(go); }
		internal static void Track(MonoBehaviour mb) { s_behaviours.Add(mb); }
		internal static void QueueStart(MonoBehaviour mb) { if (!s_pendingStart.Contains(mb)) s_pendingStart.Add(mb); }

		internal static List<GameObject> AllGameObjects() { return s_objects.FindAll(go => !go.m_destroyed && !go.InAsset); }

		internal static List<Object> FindAll(Type type, bool includeInactive)
		{
			var result = new List<Object>();
			if (typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(ScriptableObject)))
				foreach (var so in s_scriptables) if (type.IsInstanceOfType(so) && !so.m_destroyed) result.Add(so);
			foreach (var go in s_objects)
			{
				if (go.m_destroyed || go.InAsset || (!includeInactive && !go.activeInHierarchy)) continue;
				if (type.IsInstanceOfType(go)) result.Add(go);
				foreach (var c in go.m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) result.Add(c);
			}
			return result;
		}

		// A prefab: a GameObject out of the scene (its scripts get no Awake or other message, no search finds it)
		// that keeps activeSelf, so its copies made by Instantiate are active and awake.
		public static GameObject CreatePrefab(string name, params Type[] components)
		{
			var go = new GameObject(name);
			go.m_isAsset = true;
			foreach (var type in components) go.AddComponent(type);
			return go;
		}

		// Takes an existing GameObject (its root) out of the scene, as CreatePrefab; its scripts get OnDisable.
		public static T MarkAsAsset<T>(T asset) where T : Object
		{
			var go = (asset as GameObject ?? (asset as Component)?.gameObject)?.transform.root.gameObject;
			if (go == null || go.m_isAsset) return asset;
			bool was = go.activeInHierarchy;
			go.m_isAsset = true;
			if (was) go.PropagateActive(false);
			return asset;
		}
		#endregion

		#region Destruction
		internal static void ScheduleDestroy(Object obj, float delay)
		{
			foreach (var p in s_pendingDestroy) if (ReferenceEquals(p.Key, obj) && p.Value <= Time.time + delay) return;
			s_pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		// A behaviour (or its object) to be destroyed this frame, as one destroyed in its Awake, never starts.
		private static bool DestroyDue(MonoBehaviour mb)
		{
			return s_pendingDestroy.Exists(p => p.Value <= Time.time && (ReferenceEquals(p.Key, mb) || ReferenceEquals(p.Key, mb.gameObject)));
		}

		private static void ProcessDestroys()
		{
			if (s_pendingDestroy.Count == 0) return;
			var due = s_pendingDestroy.FindAll(p => p.Value <= Time.time);
			s_pendingDestroy.RemoveAll(p => p.Value <= Time.time);
			foreach (var p in due) DestroyNow(p.Key);
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.m_destroyed) return;
			if (obj is GameObject go)
			{
				var all = MarkDestroying(go);
				foreach (var g in all)
					foreach (var c in g.m_components.ToArray()) if (!c.m_destroyed) Guard(c.OnDestroyed);
				go.transform.parent?.m_children.Remove(go.transform);
				foreach (var g in all)
				{
					foreach (var c in g.m_components) Forget(c);
					g.m_destroyed = true;
					s_objects.Remove(g);
				}
			}
			else if (obj is Transform)
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component comp)
			{
				Guard(comp.OnDestroyed);
				comp.gameObject?.m_components.Remove(comp);
				Forget(comp);
			}
			else
			{
				if (obj is ScriptableObject so)
				{
					Messages.Call(so, "OnDisable");
					Messages.Call(so, "OnDestroy");
					s_scriptables.Remove(so);
				}
				obj.m_destroyed = true;
			}
		}

		// Its destruction has begun (for a whole scene, before any of it goes): no more physics messages reach it.
		internal static List<GameObject> MarkDestroying(GameObject go)
		{
			var all = new List<GameObject>();
			Collect(go, all);
			all.ForEach(g => g.m_destroying = true);
			return all;
		}

		private static void Collect(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (var child in go.transform.m_children) Collect(child.gameObject, all);
		}

		private static void Forget(Component c)
		{
			c.m_destroyed = true;
			if (c is MonoBehaviour mb)
			{
				s_behaviours.Remove(mb);
				s_pendingStart.Remove(mb);
			}
		}
		#endregion

		#region Coroutines
		internal static void AddCoroutine(Coroutine c)
		{
			s_coroutines.Add(c);
			Advance(c);
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (var c in s_coroutines)
				if ((owner == null || ReferenceEquals(c.m_owner, owner)) && (match == null || match(c))) c.m_done = true;
			s_coroutines.RemoveAll(c => c.m_done);
		}

		// phase: 0 after Update, 1 after FixedUpdate, 2 at the end of the frame.
		private static void RunCoroutines(int phase)
		{
			foreach (var c in s_coroutines.ToArray())
			{
				if (c.m_done) continue;
				if (c.m_owner.m_destroyed) { c.m_done = true; continue; }
				if (IsReady(c, phase)) Advance(c);
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}

		private static bool IsReady(Coroutine c, int phase)
		{
			var w = c.m_waitFor;
			if (w is WaitForEndOfFrame) return phase == 2;
			if (Time.frameCount < c.m_resumeFrame) return false;
			if (w is WaitForFixedUpdate) return phase == 1;
			if (phase != 0) return false;
			if (w is WaitForSeconds) return Time.time >= c.m_waitUntil;
			if (w is Coroutine other) return other.m_done;
			if (w is CustomYieldInstruction custom) return !custom.keepWaiting;
			if (w is AsyncOperation op) return op.isDone;
			return true;
		}

		private static void Advance(Coroutine c)
		{
			while (!c.m_done)
			{
				var top = c.m_stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { c.m_done = true; Report(e, c.m_owner); return; }
				if (!moved)
				{
					c.m_stack.Pop();
					if (c.m_stack.Count == 0) c.m_done = true;
					continue;
				}
				var y = top.Current;
				if (y is System.Collections.IEnumerator nested && !(y is CustomYieldInstruction)) { c.m_stack.Push(nested); continue; }
				c.m_waitFor = y;
				c.m_resumeFrame = Time.frameCount + 1;
				if (y is WaitForSeconds ws) c.m_waitUntil = Time.time + ws.m_Seconds;
				return;
			}
		}
		#endregion

		#region Invoke
		internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
		{
			s_invokes.Add(new InvokeEntry { Owner = owner, Method = method, Due = Time.time + delay, Repeat = repeat });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string method)
		{
			s_invokes.RemoveAll(e => ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return s_invokes.Exists(e => ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method));
		}

		private static void RunInvokes()
		{
			foreach (var e in s_invokes.ToArray())
			{
				if (!s_invokes.Contains(e) || Time.time < e.Due) continue;
				if (e.Repeat > 0f) e.Due += e.Repeat; else s_invokes.Remove(e);
				if (!e.Owner.m_destroyed && !Messages.Call(e.Owner, e.Method))
					Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
			}
		}
		#endregion
	}
}
