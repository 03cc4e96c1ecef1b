// Stand-in for the game engine's player loop. Not the engine: the host (the start program or a
// test) calls Engine.Step to run one frame: time advances, Awake/OnEnable run as objects appear,
// Start before the first Update, then Update, coroutines, LateUpdate and end-of-frame work.
// Scenes and prefabs are built by builders that the host registers under their names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public static class Engine {

		private class LifeState { public bool awoken, started, enabledCalled; }

		private static readonly List<GameObject> _objects = new List<GameObject>();
		private static readonly Dictionary<Component, LifeState> _states = new Dictionary<Component, LifeState>();
		private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		private static readonly List<Object> _toDestroy = new List<Object>();
		private static readonly List<KeyValuePair<float, Object>> _destroyLater = new List<KeyValuePair<float, Object>>();
		private static readonly List<Action> _pendingLoads = new List<Action>();
		private static readonly Dictionary<string, Action> _sceneBuilders = new Dictionary<string, Action>();
		private static readonly Dictionary<string, Func<GameObject>> _prefabBuilders = new Dictionary<string, Func<GameObject>>();
		private static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
		// One list per Build or Instantiate in progress: its objects wake when it ends, as the engine wakes a loaded scene or a new copy.
		private static readonly Stack<List<Component>> _deferred = new Stack<List<Component>>();
		private static int _assetDepth;

		internal const string DontDestroyScene = "DontDestroyOnLoad";
		internal static string ActiveSceneName = "";
		private static string _loadingScene;

		/// <summary>Errors thrown by the game's code during a frame; the engine logs them and goes on.</summary>
		public static readonly List<Exception> Errors = new List<Exception>();
		/// <summary>Names of the scenes loaded so far, in order.</summary>
		public static readonly List<string> LoadedScenes = new List<string>();
		public static event Action<string> SceneLoaded;

		/// <summary>Forgets every object, scene and prefab, and resets time and input: a fresh start.</summary>
		public static void Reset() {
			// What the last run left behind counts as destroyed, as after the program quits.
			foreach(GameObject go in _objects.Concat(_prefabs.Values)) {
				foreach(Transform t in go.transform.SelfAndDescendants()) {
					t.gameObject.destroyed = true;
					foreach(Component c in t.gameObject.components) c.destroyed = true;
				}
			}
			_objects.Clear(); _states.Clear(); _coroutines.Clear(); _toDestroy.Clear(); _destroyLater.Clear();
			_pendingLoads.Clear(); _sceneBuilders.Clear(); _prefabBuilders.Clear(); _prefabs.Clear(); _deferred.Clear();
			_assetDepth = 0; ActiveSceneName = ""; _loadingScene = null;
			Errors.Clear(); LoadedScenes.Clear(); SceneLoaded = null;
			Time.Reset(); Input.Reset(); PlayerPrefs.Reload(); Handheld.PlayedMovies.Clear();
			UnityEngine.EventSystems.EventSystem.current = null;
		}

		public static void RegisterScene(string name, Action builder) { _sceneBuilders[name] = builder; }
		public static void RegisterPrefab(string path, Func<GameObject> builder) { _prefabBuilders[path] = builder; _prefabs.Remove(path); }

		/// <summary>Runs one frame of the given length in seconds (unscaled).</summary>
		public static void Step(float seconds = 1f / 30f) {
			Time.Advance(seconds);
			foreach(Action load in _pendingLoads.ToArray()) { _pendingLoads.Remove(load); load(); }

			foreach(var pair in _destroyLater.Where(p => p.Key <= Time.time).ToArray()) {
				_destroyLater.Remove(pair);
				Destroy(pair.Value);
			}

			List<Behaviour> live = LiveBehaviours();
			foreach(Behaviour b in live) {
				LifeState s = State(b);
				if(s.started || !b.isActiveAndEnabled || b.destroyed) continue;
				s.started = true;
				object result = Call(b, "Start");
				if(result is IEnumerator routine && b is MonoBehaviour mb) StartCoroutine(mb, routine, "Start");
			}
			// FixedUpdate runs exactly once per Step, whatever the frame length; Unity runs it at
			// its fixed timestep, so zero, one or several times in a frame.
			foreach(Behaviour b in live) if(State(b).started && b.isActiveAndEnabled && !b.destroyed) Call(b, "FixedUpdate");
			foreach(Behaviour b in live) if(State(b).started && b.isActiveAndEnabled && !b.destroyed) Call(b, "Update");
			ResumeCoroutines(false);
			foreach(Behaviour b in live) if(State(b).started && b.isActiveAndEnabled && !b.destroyed) Call(b, "LateUpdate");
			ResumeCoroutines(true);
			Input.EndFrame();
			FlushDestroy();
		}

		/// <summary>Runs frames for the given (unscaled) seconds.</summary>
		public static void Run(float seconds, float frame = 1f / 30f) {
			for(float t = 0; t < seconds; t += frame) Step(frame);
		}

		/// <summary>Runs frames until the condition holds; false if it didn't within maxSeconds.</summary>
		public static bool RunUntil(Func<bool> condition, float maxSeconds = 120f, float frame = 1f / 30f) {
			for(float t = 0; t < maxSeconds; t += frame) {
				if(condition()) return true;
				Step(frame);
			}
			return condition();
		}

		/// <summary>Builds objects as a scene load would: Awake runs once the builder has set every field.</summary>
		public static void Build(Action builder) {
			_deferred.Push(new List<Component>());
			List<Component> made;
			try { builder(); } finally { made = _deferred.Pop(); }
			foreach(Component c in made) Wake(c);
		}

		/// <summary>Builds a prefab: an asset that is not in any scene and wakes only when instantiated.</summary>
		public static GameObject MakePrefab(Func<GameObject> builder) {
			_assetDepth++;
			try { return builder(); } finally { _assetDepth--; }
		}

		internal static GameObject LoadPrefab(string path) {
			if(_prefabs.TryGetValue(path, out GameObject cached)) return cached;
			if(!_prefabBuilders.TryGetValue(path, out Func<GameObject> builder)) return null;
			GameObject prefab = MakePrefab(builder);
			_prefabs[path] = prefab;
			return prefab;
		}

		internal static IEnumerable<GameObject> LiveObjects() { return _objects.Where(g => !g.destroyed).ToArray(); }

		/// <summary>Every live object whose root belongs to the named scene.</summary>
		private static GameObject[] SceneObjects(string scene) { return LiveObjects().Where(g => g.transform.root.gameObject.scene == scene).ToArray(); }

		internal static void Register(GameObject go) {
			if(_assetDepth > 0) { go.isAsset = true; return; }
			go.scene = _loadingScene ?? ActiveSceneName;
			_objects.Add(go);
		}

		private static LifeState State(Component c) {
			if(!_states.TryGetValue(c, out LifeState s)) { s = new LifeState(); _states[c] = s; }
			return s;
		}

		internal static void ComponentAdded(Component c) {
			if(c.gameObject.isAsset) return;
			if(_deferred.Count > 0) { _deferred.Peek().Add(c); return; }
			Wake(c);
		}

		private static void Wake(Component c) {
			if(c.destroyed || !c.gameObject.activeInHierarchy) return;
			LifeState s = State(c);
			if(!s.awoken) { s.awoken = true; Call(c, "Awake"); }
			if(c is Behaviour b && b.enabled && !s.enabledCalled && !c.destroyed && c.gameObject.activeInHierarchy) {
				s.enabledCalled = true;
				Call(b, "OnEnable");
			}
		}

		private static void Sleep(Component c) {
			LifeState s = State(c);
			if(s.enabledCalled) { s.enabledCalled = false; Call(c, "OnDisable"); }
			if(c is MonoBehaviour mb) StopCoroutines(mb, x => true);
		}

		internal static void ActiveChanged(GameObject go, bool before) {
			if(go.isAsset || go.destroyed) return;
			bool after = go.activeInHierarchy;
			if(before == after) return;
			foreach(Transform t in go.transform.SelfAndDescendants()) {
				if(t.gameObject.activeInHierarchy != after) continue;
				foreach(Component c in t.gameObject.components.ToArray()) {
					if(after) { if(_deferred.Count > 0) _deferred.Peek().Add(c); else Wake(c); } else Sleep(c);
				}
			}
		}

		internal static void EnabledChanged(Behaviour b, bool enabled) {
			if(b.gameObject.isAsset) return;
			LifeState s = State(b);
			if(enabled) Wake(b);
			else if(s.enabledCalled) { s.enabledCalled = false; Call(b, "OnDisable"); }
		}

		internal static void DestroyLater(Object obj, float delay) { _destroyLater.Add(new KeyValuePair<float, Object>(Time.time + delay, obj)); }

		internal static void Destroy(Object obj) {
			if(!_toDestroy.Contains(obj)) _toDestroy.Add(obj);
		}

		private static void FlushDestroy() {
			while(_toDestroy.Count > 0) {
				Object obj = _toDestroy[0];
				_toDestroy.RemoveAt(0);
				DestroyNow(obj);
			}
		}

		private static void DestroyNow(Object obj) {
			if(obj.destroyed) return;
			if(obj is GameObject go) {
				// As the engine does, every OnDestroy of the hierarchy runs while all of it still exists.
				List<Transform> all = go.transform.SelfAndDescendants().Reverse().ToList();
				foreach(Transform t in all) {
					foreach(Component c in t.gameObject.components.ToArray()) DestroyComponent(c, false);
				}
				foreach(Transform t in all) {
					foreach(Component c in t.gameObject.components) c.destroyed = true;
					t.gameObject.destroyed = true;
				}
				if(go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				_objects.RemoveAll(g => g.destroyed);
			} else if(obj is Component c) {
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
			} else {
				obj.destroyed = true;
			}
		}

		private static void DestroyComponent(Component c, bool mark = true) {
			if(c.destroyed) return;
			if(c.gameObject.activeInHierarchy) Sleep(c);
			else if(c is MonoBehaviour mb) StopCoroutines(mb, x => true);
			if(State(c).awoken) Call(c, "OnDestroy");
			c.destroyed = mark;
			_states.Remove(c);
		}

		private static List<Behaviour> LiveBehaviours() {
			return _objects.Where(g => !g.destroyed && g.activeInHierarchy)
				.SelectMany(g => g.components.OfType<Behaviour>()).Where(b => _states.ContainsKey(b) && _states[b].awoken).ToList();
		}

		// ---------- scenes ----------

		internal static AsyncOperation QueueSceneLoad(string name, bool single) {
			AsyncOperation op = new AsyncOperation();
			// isDone and progress change together when a later Step runs this load, so progress
			// reads only 0 or 1; Unity raises progress step by step while a scene loads.
			_pendingLoads.Add(() => { LoadSceneNow(name, single); op.isDone = true; op.progress = 1f; });
			return op;
		}

		private static void LoadSceneNow(string name, bool single) {
			if(!_sceneBuilders.TryGetValue(name, out Action builder)) {
				Debug.Log("Scene '" + name + "' couldn't be loaded: no builder is registered under that name.");
				return;
			}
			if(single) {
				foreach(GameObject go in LiveObjects().Where(g => g.transform.parent == null && g.scene != DontDestroyScene)) DestroyNow(go);
				ActiveSceneName = name;
			}
			if(ActiveSceneName == "") ActiveSceneName = name;
			LoadedScenes.Add(name);
			string previous = _loadingScene;
			_loadingScene = name;
			try { Build(builder); } finally { _loadingScene = previous; }
			SceneLoaded?.Invoke(name);
		}

		internal static void UnloadScene(string name) {
			foreach(GameObject go in SceneObjects(name).Where(g => g.transform.parent == null)) DestroyNow(go);
			LoadedScenes.Remove(name);
		}

		// ---------- cloning (Instantiate) ----------

		internal static GameObject Clone(GameObject original, Transform parent) {
			var map = new Dictionary<object, object>();
			var copies = new List<Component>();
			GameObject copy = null;
			Build(() => {
				copy = CloneTree(original, map, copies);
				copy.name = original.name + "(Clone)";
				foreach(Component c in copies) Remap(c, map);
				copy.transform.SetParent(parent, false);
				if(parent == null) copy.scene = _loadingScene ?? ActiveSceneName;
			});
			return copy;
		}

		private static GameObject CloneTree(GameObject original, Dictionary<object, object> map, List<Component> copies) {
			GameObject copy = new GameObject(original.name);
			copy.layer = original.layer;
			copy.activeSelfField = original.activeSelfField;
			map[original] = copy;
			Transform ot = original.transform, ct = copy.transform;
			map[ot] = ct;
			ct.localPosition = ot.localPosition; ct.localScale = ot.localScale; ct.localEulerAngles = ot.localEulerAngles;
			if(ot is RectTransform ort) {
				// Swap in a RectTransform, as the original had.
				copy.components.Remove(ct);
				RectTransform rt = new RectTransform();
				rt.Attach(copy);
				copy.components.Insert(0, rt);
				SetTransform(copy, rt);
				// Only localPosition, localScale, localEulerAngles and sizeDelta are copied here,
				// along with the layer and the active flag above; Unity's Instantiate copies every
				// serialized setting, including the rest of a RectTransform, such as its anchors
				// and pivot.
				rt.localPosition = ot.localPosition; rt.localScale = ot.localScale; rt.localEulerAngles = ot.localEulerAngles; rt.sizeDelta = ort.sizeDelta;
				map[ot] = rt;
				ct = rt;
			}
			foreach(Component c in original.components) {
				if(c is Transform) continue;
				Component cc = (Component)c.CloneRaw();
				cc.destroyed = false;
				cc.Attach(copy);
				copy.components.Add(cc);
				map[c] = cc;
				copies.Add(cc);
				ComponentAdded(cc);
			}
			foreach(Transform child in ot.children.ToArray()) {
				GameObject childCopy = CloneTree(child.gameObject, map, copies);
				childCopy.transform.SetParent(ct, false);
			}
			return copy;
		}

		internal static void SetTransform(GameObject go, Transform t) {
			typeof(GameObject).GetProperty("transform").SetValue(go, t);
		}

		private static void Remap(object c, Dictionary<object, object> map) {
			for(Type t = c.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType) {
				foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					object value = f.GetValue(c);
					if(value == null) continue;
					if(value is Events.UnityEventBase ev) {
						f.SetValue(c, ev.CloneFor(t => map.TryGetValue(t, out object m) ? m : t));
					} else if(value is Object o) {
						if(map.TryGetValue(o, out object mapped)) f.SetValue(c, mapped);
					} else if(value is Array arr && typeof(Object).IsAssignableFrom(arr.GetType().GetElementType())) {
						Array copy = (Array)arr.Clone();
						for(int i = 0; i < copy.Length; i++) {
							object e = copy.GetValue(i);
							if(e != null && map.TryGetValue(e, out object m)) copy.SetValue(m, i);
						}
						f.SetValue(c, copy);
					} else if(value is IList list && value.GetType().IsGenericType && (typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]) || Serialized(f))) {
						IList copy = (IList)Activator.CreateInstance(value.GetType());
						foreach(object e in list) copy.Add(e != null && map.TryGetValue(e, out object m) ? m : Copy(e, map));
						f.SetValue(c, copy);
					} else if(Serialized(f)) {
						f.SetValue(c, Copy(value, map));
					}
				}
			}
		}

		private static bool Serialized(FieldInfo f) {
			return !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
		}

		/// <summary>A serialized object of a [Serializable] class of the game's own is copied with its owner, its references remapped, as the engine does.</summary>
		private static object Copy(object value, Dictionary<object, object> map) {
			Type type = value?.GetType();
			if(type == null || !type.IsClass || !type.IsDefined(typeof(SerializableAttribute), false) || type.Assembly == typeof(object).Assembly || value is Object) return value;
			object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
			Remap(copy, map);
			return copy;
		}

		// ---------- messages ----------

		private static MethodInfo FindMethod(Type type, string name, int argCount) {
			for(Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount);
				if(m != null) return m;
			}
			return null;
		}

		private static object Call(Component c, string name) {
			MethodInfo m = FindMethod(c.GetType(), name, 0);
			if(m == null) return null;
			return Invoke(c, m, new object[0]);
		}

		private static object Invoke(Component c, MethodInfo m, object[] args) {
			try {
				return m.Invoke(c, args);
			} catch(TargetInvocationException e) {
				Report(e.InnerException);
				return null;
			}
		}

		internal static void Report(Exception e) {
			Errors.Add(e);
			Console.Error.WriteLine("Exception: " + e);
		}

		/// <summary>Calls a method by name with one argument or none, as SendMessage does.</summary>
		internal static object CallByName(Component c, string name, object value) {
			MethodInfo m = FindMethod(c.GetType(), name, 1);
			if(m != null) return Invoke(c, m, new object[] { value });
			m = FindMethod(c.GetType(), name, 0);
			return m == null ? null : Invoke(c, m, new object[0]);
		}

		/// <summary>Sends an application message (OnApplicationQuit, OnApplicationFocus...) to every live script.</summary>
		public static void SendApplicationMessage(string name, params object[] args) {
			foreach(Behaviour b in LiveBehaviours()) {
				MethodInfo m = FindMethod(b.GetType(), name, args.Length);
				if(m == null) continue;
				object result = Invoke(b, m, args);
				if(result is IEnumerator routine && b is MonoBehaviour mb) StartCoroutine(mb, routine, name);
			}
		}

		// ---------- coroutines ----------

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
			Coroutine c = new Coroutine(owner, routine, methodName);
			Advance(c);
			if(!c.done) _coroutines.Add(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which) {
			foreach(Coroutine c in _coroutines.Where(x => x.owner == (object)owner && which(x)).ToArray()) {
				c.done = true;
				_coroutines.Remove(c);
			}
		}

		private static void ResumeCoroutines(bool endOfFrame) {
			foreach(Coroutine c in _coroutines.ToArray()) {
				if(c.done) { _coroutines.Remove(c); continue; }
				if(c.waitEndOfFrame != endOfFrame || !Ready(c)) continue;
				Advance(c);
				if(c.done) _coroutines.Remove(c);
			}
		}

		private static bool Ready(Coroutine c) {
			object w = c.waiting;
			if(w is WaitForSeconds ws) return Time.time >= c.waitUntil;
			if(w is WaitForSecondsRealtime) return Time.unscaledTime >= c.waitUntil;
			if(w is Coroutine other) return other.done;
			if(w is AsyncOperation op) return op.isDone;
			if(w is CustomYieldInstruction cy) return !cy.keepWaiting;
			return c.startFrame != Time.frameCount;
		}

		private static void Advance(Coroutine c) {
			c.startFrame = Time.frameCount;
			while(!c.done) {
				IEnumerator top = c.stack.Peek();
				bool moved;
				try {
					moved = top.MoveNext();
				} catch(Exception e) {
					Report(e);
					c.done = true;
					return;
				}
				if(c.done) return;
				if(!moved) {
					c.stack.Pop();
					if(c.stack.Count == 0) { c.done = true; return; }
					continue;
				}
				object current = top.Current;
				if(current is IEnumerator nested) { c.stack.Push(nested); continue; }
				c.waiting = current;
				c.waitEndOfFrame = current is WaitForEndOfFrame;
				if(current is WaitForSeconds ws) c.waitUntil = Time.time + ws.seconds;
				if(current is WaitForSecondsRealtime wr) c.waitUntil = Time.unscaledTime + wr.seconds;
				if(current is Coroutine other && other.done) continue;
				return;
			}
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal readonly MonoBehaviour owner;
		internal readonly string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		private readonly IEnumerator _root;
		internal bool done, waitEndOfFrame;
		internal object waiting;
		internal float waitUntil;
		internal int startFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
			this.owner = owner;
			this.methodName = methodName;
			_root = routine;
			if(routine == null) done = true; else stack.Push(routine);
		}
		internal bool Holds(IEnumerator routine) { return _root == routine || stack.Contains(routine); }
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>
	/// Unity's WaitForSecondsRealtime derives from CustomYieldInstruction; here it is a plain
	/// YieldInstruction that Engine.Ready checks by its type, so code that uses it as an
	/// IEnumerator or reads keepWaiting behaves differently.
	/// </summary>
	public sealed class WaitForSecondsRealtime : YieldInstruction {
		internal readonly float seconds;
		public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator {
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
	}
}
