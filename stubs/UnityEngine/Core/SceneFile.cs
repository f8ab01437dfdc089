// Stand-in for the engine (UnityEngine): reading a scene or asset file into an object's serialized fields (the start program and tests hand over the values).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class SceneFile
	{
		private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// The component as the file holds it on the object: its unset serialized values filled, then the given ones.
		public static T Add<T>(GameObject gameObject, params object[] fields) where T : Component
		{
			return Set(Fill(gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>()), fields);
		}

		// A value read from a file is never null where the engine serializes it: strings, arrays, lists and
		// [Serializable] classes come back empty or with their defaults; only object references may be missing.
		public static T Fill<T>(T target) { return Fill(target, 0); }

		private static T Fill<T>(T target, int depth)
		{
			for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				foreach (var f in t.GetFields(InstanceFields))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || f.GetValue(target) != null) continue;
					var type = f.FieldType;
					object value = null;
					if (type == typeof(string)) value = "";
					else if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
					else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(type);
					else if (depth < 7 && type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(type)
						&& !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null) value = Fill(Activator.CreateInstance(type), depth + 1);
					if (value != null) f.SetValue(target, value);
				}
			return target;
		}

		// Serialized values by name, then value: public fields and private [SerializeField] ones, through the base classes
		// (the stand-in's own components keep theirs as properties); an object[] becomes the field's array type.
		public static T Set<T>(T target, params object[] fields)
		{
			for (int i = 0; i < fields.Length; i += 2)
			{
				var name = (string)fields[i];
				object value = fields[i + 1];
				FieldInfo f = null;
				for (var t = target.GetType(); f == null && t != null; t = t.BaseType) f = t.GetField(name, InstanceFields);
				if (f == null)
				{
					var property = target.GetType().GetProperty(name);
					if (property == null) throw new MissingFieldException(target.GetType().Name, name);
					property.SetValue(target, value);
					continue;
				}
				if (value is Array array && f.FieldType.IsArray && !f.FieldType.IsInstanceOfType(value))
				{
					var typed = Array.CreateInstance(f.FieldType.GetElementType(), array.Length);
					Array.Copy(array, typed, array.Length);
					value = typed;
				}
				f.SetValue(target, value);
			}
			return target;
		}
	}
}
