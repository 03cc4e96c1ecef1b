using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player {

	/// <summary>
	/// Sets the serialized fields of a scene's objects, as loading the scene would. A reference that
	/// the builder doesn't set points at a child object of its own, named after the field, that holds
	/// a component of the field's type (wired the same way).
	/// </summary>
	public static class Wire {

		private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>A new object under parent with a component of type T, its references wired.</summary>
		public static T Add<T>(GameObject parent, string name, Action<T> set = null) where T : Component {
			GameObject go = new GameObject(name);
			if(parent != null) go.transform.SetParent(parent.transform, false);
			return Component<T>(go, set);
		}

		/// <summary>Adds a component of type T to go, lets the builder set fields, then wires the rest.</summary>
		public static T Component<T>(GameObject go, Action<T> set = null) where T : Component {
			T c = go.GetComponent<T>() ?? go.AddComponent<T>();
			set?.Invoke(c);
			Fill(c, 4);
			return c;
		}

		/// <summary>Sets a field by name, wherever it is declared in the type's bases.</summary>
		public static void Set(object target, string field, object value) {
			FieldInfo f = Find(target.GetType(), field);
			if(f == null) throw new ArgumentException(target.GetType().Name + " has no field " + field);
			f.SetValue(target, value);
		}

		public static object Get(object target, string field) { return Find(target.GetType(), field).GetValue(target); }

		private static FieldInfo Find(Type type, string field) {
			for(Type t = type; t != null; t = t.BaseType) {
				FieldInfo f = t.GetField(field, Fields);
				if(f != null) return f;
			}
			return null;
		}

		private static bool Serialized(FieldInfo f) {
			return !f.IsStatic && !f.IsInitOnly && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);
		}

		/// <summary>Wires every serialized reference still unset: components and objects get a child, lists an empty list.</summary>
		private static void Fill(Component c, int depth) {
			for(Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType) {
				foreach(FieldInfo f in t.GetFields(Fields).Where(Serialized)) {
					object value = f.GetValue(c);
					Type ft = f.FieldType;
					if(value != null && !(value is UnityEngine.Object o && o == null)) continue;
					string name = f.Name.TrimStart('_');
					if(ft == typeof(string)) f.SetValue(c, "");
					else if(ft == typeof(GameObject)) f.SetValue(c, Child(c, name).gameObject);
					else if(ft == typeof(Transform)) f.SetValue(c, Child(c, name).transform);
					else if(ft == typeof(Sprite)) f.SetValue(c, new Sprite { name = name });
					else if(typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && depth > 0) {
						GameObject child = Child(c, name).gameObject;
						Component added = child.GetComponent(ft) ?? child.AddComponent(ft);
						Fill(added, depth - 1);
						f.SetValue(c, added);
					} else if(ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
					else if(ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
					else if(typeof(AnimationCurve) == ft) f.SetValue(c, new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0)));
				}
			}
		}

		private static Transform Child(Component c, string name) {
			GameObject go = new GameObject(name);
			go.transform.SetParent(c.transform, false);
			return go.transform;
		}

		/// <summary>A list of n new children of parent, each holding a T.</summary>
		public static List<T> Many<T>(GameObject parent, string name, int n, Action<T, int> set = null) where T : Component {
			var list = new List<T>();
			for(int i = 0; i < n; i++) list.Add(Add<T>(parent, name + " " + i, x => set?.Invoke(x, i)));
			return list;
		}
	}
}
