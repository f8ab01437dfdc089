// Stand-in for the engine (UnityEngine): finds and calls the script messages (Awake, Update, SendMessage...) by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		private sealed class Entry
		{
			public MethodInfo Zero;
			public readonly List<KeyValuePair<MethodInfo, Type>> One = new List<KeyValuePair<MethodInfo, Type>>();
		}

		private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private static readonly Dictionary<(Type, string), Entry> s_cache = new Dictionary<(Type, string), Entry>();

		// The methods of that name, most derived first (private methods of base classes included), cached per type.
		private static Entry Lookup(Type type, string name)
		{
			lock (s_cache)
			{
				if (s_cache.TryGetValue((type, name), out var found)) return found;
				found = new Entry();
				for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
					foreach (var m in t.GetMethods(Flags))
					{
						if (m.Name != name || m.IsGenericMethodDefinition) continue;
						var ps = m.GetParameters();
						if (ps.Length == 0) { if (found.Zero == null) found.Zero = m; }
						else if (ps.Length == 1) found.One.Add(new KeyValuePair<MethodInfo, Type>(m, ps[0].ParameterType));
					}
				s_cache[(type, name)] = found.Zero == null && found.One.Count == 0 ? null : found;
				return s_cache[(type, name)];
			}
		}

		// Calls the message; an IEnumerator result of a script runs as a coroutine. Exceptions are logged, as the engine does.
		internal static bool Call(object target, string name, object arg = null, bool allowArg = false)
		{
			var entry = Lookup(target.GetType(), name);
			if (entry == null) return false;
			MethodInfo method = null;
			object[] args = null;
			if (allowArg && (arg != null || entry.Zero == null))
				foreach (var p in entry.One)
					if (arg == null ? !p.Value.IsValueType : p.Value.IsInstanceOfType(arg)) { method = p.Key; args = new[] { arg }; break; }
			if (method == null) method = entry.Zero;
			if (method == null) return false;
			try
			{
				var result = method.Invoke(target, args);
				if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
			}
			catch (TargetInvocationException e) { Simulation.Report(e.InnerException ?? e, target as Object); }
			return true;
		}
	}
}
