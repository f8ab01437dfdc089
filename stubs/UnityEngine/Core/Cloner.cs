// Stand-in for the engine (UnityEngine): Instantiate's copy of an object (a GameObject with its components and children).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private static readonly Assembly s_engine = typeof(Cloner).Assembly;

		internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = copy;
				(original as ISerializationCallbackReceiver)?.OnBeforeSerialize();
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				(copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
				if (copy is ScriptableObject so) ScriptableObject.Created(so);
				return copy;
			}

			// Build the copy inactive, wire every field, then place it and activate it so Awake/OnEnable see a complete object.
			var pairs = new List<KeyValuePair<Component, Component>>();
			var root = Shallow(go, map, pairs);
			foreach (var p in pairs)
			{
				(p.Key as ISerializationCallbackReceiver)?.OnBeforeSerialize();
				CopyFields(p.Key, p.Value, map);
				(p.Value as ISerializationCallbackReceiver)?.OnAfterDeserialize();
			}
			root.name = go.name + "(Clone)";
			bool active = go.m_activeSelf;
			root.m_activeSelf = false;
			if (parent != null) root.transform.SetParent(parent, false);
			if (position.HasValue) root.transform.position = position.Value;
			else if (parent != null && worldSpace)
			{
				root.transform.position = go.transform.position;
				root.transform.rotation = go.transform.rotation;
			}
			if (rotation.HasValue) root.transform.rotation = rotation.Value;
			root.SetActive(active);
			return original is GameObject ? (Object)root : (Object)map[original];
		}

		private static GameObject Shallow(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var dst = new GameObject(src.name) { layer = src.layer, tag = src.tag };
			dst.m_activeSelf = src.m_activeSelf;
			map[src] = dst;
			foreach (var c in src.m_components)
			{
				if (c.m_destroyed) continue;
				Component copy;
				if (c is Transform t)
				{
					if (t.GetType() != typeof(Transform))
					{
						var old = dst.transform;
						copy = (Component)Activator.CreateInstance(t.GetType(), true);
						copy.gameObject = dst;
						((Transform)copy).TakeOver(old);
						dst.m_components[0] = copy;
						dst.transform = (Transform)copy;
					}
					else copy = dst.transform;
					((Transform)copy).CopyLocal(t);
				}
				else copy = dst.AttachClone((Component)Activator.CreateInstance(c.GetType(), true));
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (var child in src.transform.m_children)
			{
				var cc = Shallow(child.gameObject, map, pairs);
				dst.transform.AttachChild(cc.transform);
			}
			return dst;
		}

		// The engine's own types are copied whole but for [NonSerialized] fields; the game's types by their serialized fields (public or [SerializeField]).
		private static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				if (t == typeof(Transform) || t == typeof(MonoBehaviour) || t == typeof(Component) || t == typeof(Object)) continue;
				bool engine = t.Assembly == s_engine;
				foreach (var f in t.GetFields(Fields))
				{
					if (f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!engine && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serialized(f.FieldType))) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, engine));
				}
			}
		}

		// Whether the engine would keep a game field of that type (interfaces, dictionaries and plain classes it would not).
		private static bool Serialized(Type ft)
		{
			// Unity serializes no nested or multidimensional arrays or lists, but this recursion
			// accepts them, so such game fields are copied here.
			if (ft.IsArray) return Serialized(ft.GetElementType());
			if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(ft.GetGenericArguments()[0]);
			if (ft.IsPrimitive || ft.IsEnum || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft)) return true;
			if (ft.IsInterface || ft.IsAbstract || (ft.Namespace ?? "").StartsWith("System")) return false;
			// Game structs pass here without [Serializable]; Unity serializes only marked ones, so
			// it would not copy such fields.
			return ft.IsValueType || ft.IsDefined(typeof(SerializableAttribute), false);
		}

		private static object CopyValue(object v, Dictionary<object, object> map, bool engine)
		{
			// A null game-class field stays null here, whereas Unity's serializer fills it with a
			// new instance.
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			if (v is Delegate) return null;
			var type = v.GetType();
			if (type.IsValueType && (type.IsPrimitive || type.Assembly == s_engine || type.Namespace == "System")) return v;
			// This map keeps shared and cyclic plain objects shared in the copy; Unity's
			// serializer, without SerializeReference, gives each field its own copy.
			if (map.TryGetValue(v, out var done)) return done;
			if (v is Array arr)
			{
				var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
				map[v] = copy;
				for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, engine), i);
				return copy;
			}
			if (v is IList list && type.IsGenericType && type.GetConstructor(Type.EmptyTypes) != null)
			{
				var copy = (IList)Activator.CreateInstance(type);
				map[v] = copy;
				foreach (var e in list) if (!(e is Delegate)) copy.Add(CopyValue(e, map, engine));
				return copy;
			}
			if (v is IDictionary dict && type.GetConstructor(Type.EmptyTypes) != null)
			{
				var copy = (IDictionary)Activator.CreateInstance(type);
				map[v] = copy;
				foreach (DictionaryEntry e in dict) copy[CopyValue(e.Key, map, engine)] = CopyValue(e.Value, map, engine);
				return copy;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) || type.Assembly == s_engine && !type.IsValueType)
			{
				if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return v;
				var copy = Activator.CreateInstance(type, true);
				map[v] = copy;
				CopyFields(v, copy, map);
				return copy;
			}
			if (type.IsValueType)
			{
				var boxed = Activator.CreateInstance(type);
				CopyFields(v, boxed, map);
				return boxed;
			}
			return v;
		}
	}
}
