// Stand-in for the game engine's object model (UnityEngine.Object, GameObject, Component,
// Transform, Behaviour, MonoBehaviour). Not the engine: a plain hierarchy of objects with
// components that the frame driver in Engine.cs wakes, starts and updates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public class Object {

		public string name { get; set; }

		internal bool destroyed;

		internal object CloneRaw() { return MemberwiseClone(); }

		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		// Like the engine, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b) {
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if(aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float delay) {
			if(obj == null) return;
			if(delay > 0f) { Engine.DestroyLater(obj, delay); return; }
			Engine.Destroy(obj);
		}

		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if(go != null) go.transform.root.gameObject.scene = Engine.DontDestroyScene;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static Object Instantiate(Object original) { return Instantiate(original, null); }
		public static Object Instantiate(Object original, Transform parent) {
			if(original is GameObject go) return Engine.Clone(go, parent);
			if(original is Component c) return Engine.Clone(c.gameObject, parent).GetComponent(c.GetType());
			return (Object)original.MemberwiseClone();
		}

		public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object {
			// Only components of active objects are searched here, so
			// FindObjectsOfType<GameObject>() gives an empty array, unlike Unity, which returns
			// the active GameObjects.
			return Engine.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
		}
	}

	public sealed class GameObject : Object {

		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfField = true;
		internal bool isAsset;
		internal string scene;

		public Transform transform { get; private set; }
		public int layer { get; set; }
		public GameObject gameObject { get { return this; } }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components) {
			this.name = name;
			// Asked for a RectTransform, the object has one as its transform (a UI object).
			transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
			transform.Attach(this);
			this.components.Add(transform);
			Engine.Register(this);
			foreach(Type t in components) if(t != typeof(RectTransform)) AddComponent(t);
		}

		public bool activeSelf { get { return activeSelfField; } }
		public bool activeInHierarchy {
			get { return !destroyed && activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) {
			if(activeSelfField == value) return;
			bool before = activeInHierarchy;
			activeSelfField = value;
			Engine.ActiveChanged(this, before);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			// As the engine does, a component comes with the ones it requires.
			foreach(RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				// Only the first type of each RequireComponent (m_Type0) is added here, while
				// Unity also adds the types given in the attribute's second and third slots.
				if(GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			}
			Component c = (Component)Activator.CreateInstance(type);
			c.Attach(this);
			components.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c)); }
		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) {
			return transform.SelfAndDescendants().Select(t => t.gameObject)
				.Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
		}
		public T GetComponentInParent<T>() {
			for(Transform t = transform; t != null; t = t.parent) {
				T found = t.gameObject.GetComponent<T>();
				if(found != null) return found;
			}
			return default(T);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null); }
		public void SendMessage(string methodName, object value) {
			foreach(Component c in components.ToArray()) Engine.CallByName(c, methodName, value);
		}

		public static GameObject Find(string name) {
			if(name.Contains("/")) {
				string[] parts = name.Trim('/').Split('/');
				foreach(GameObject root in Engine.LiveObjects().Where(g => g.transform.parent == null && g.activeInHierarchy && g.name == parts[0])) {
					Transform found = root.transform.Find(string.Join("/", parts.Skip(1)));
					if(parts.Length == 1) return root;
					if(found != null && found.gameObject.activeInHierarchy) return found.gameObject;
				}
				return null;
			}
			return Engine.LiveObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
		}
	}

	public class Component : Object {

		private GameObject _gameObject;
		internal void Attach(GameObject go) { _gameObject = go; name = go.name; }

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject.transform; } }

		public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }
		public void SendMessage(string methodName) { _gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { _gameObject.SendMessage(methodName, value); }
	}

	public class Transform : Component, IEnumerable {

		private Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;
		public Vector3 localEulerAngles { get; set; }
		public Vector3 eulerAngles {
			// Angles are added per axis here, while Unity composes parent and local rotations as
			// quaternions, so the two differ once more than one axis is turned.
			get { return _parent == null ? localEulerAngles : _parent.eulerAngles + localEulerAngles; }
			set { localEulerAngles = _parent == null ? value : value - _parent.eulerAngles; }
		}

		public Vector3 position {
			// Position adds the parent's position to localPosition and ignores the parent's
			// rotation and scale here, while Unity transforms localPosition by both.
			get { return _parent == null ? localPosition : _parent.position + localPosition; }
			set { localPosition = _parent == null ? value : value - _parent.position; }
		}
		public Vector3 lossyScale {
			get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
		}

		public Transform parent {
			get { return _parent; }
			set { SetParent(value, true); }
		}
		public Transform root { get { return _parent == null ? this : _parent.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public int GetSiblingIndex() { return _parent == null ? 0 : _parent.children.IndexOf(this); }

		public void SetParent(Transform newParent) { SetParent(newParent, true); }
		public void SetParent(Transform newParent, bool worldPositionStays) {
			Vector3 world = position;
			bool before = gameObject.activeInHierarchy;
			if(_parent != null) _parent.children.Remove(this);
			_parent = newParent;
			if(newParent != null) {
				newParent.children.Add(this);
				if(!gameObject.isAsset) gameObject.scene = null;
			} else if(gameObject.scene == null) {
				gameObject.scene = Engine.ActiveSceneName;
			}
			if(worldPositionStays) position = world;
			Engine.ActiveChanged(gameObject, before);
		}

		public Transform Find(string path) {
			Transform current = this;
			foreach(string part in path.Split('/')) {
				current = current.children.FirstOrDefault(c => c.gameObject.name == part);
				if(current == null) return null;
			}
			return current;
		}

		public void Rotate(Vector3 euler) { localEulerAngles += euler; }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }

		internal IEnumerable<Transform> SelfAndDescendants() {
			yield return this;
			foreach(Transform child in children.ToArray())
				foreach(Transform t in child.SelfAndDescendants()) yield return t;
		}

		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}

	public class RectTransform : Transform {
		public Vector2 sizeDelta { get; set; }
		/// <summary>
		/// The rect here is always centred, as if the pivot were (0.5, 0.5) and the anchors met,
		/// while Unity derives it from pivot, anchors and sizeDelta.
		/// </summary>
		public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
	}

	public class Behaviour : Component {
		private bool _enabled = true;
		public bool enabled {
			get { return _enabled; }
			set {
				if(_enabled == value) return;
				_enabled = value;
				if(gameObject != null && gameObject.activeInHierarchy) Engine.EnabledChanged(this, value);
			}
		}
		public bool isActiveAndEnabled { get { return _enabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour {

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value) {
			IEnumerator routine = (IEnumerator)Engine.CallByName(this, methodName, value);
			return Engine.StartCoroutine(this, routine, methodName);
		}
		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, c => c.methodName == methodName); }
		public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, c => c.Holds(routine)); }
		public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, c => c == routine); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this, c => true); }

		public void Invoke(string methodName, float time) {
			Engine.StartCoroutine(this, InvokeLater(methodName, time), "Invoke:" + methodName);
		}
		private IEnumerator InvokeLater(string methodName, float time) {
			yield return new WaitForSeconds(time);
			Engine.CallByName(this, methodName, null);
		}

		public static void print(object message) { Debug.Log(message); }
	}
}
