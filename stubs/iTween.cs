// Stand-in for the tweening library (iTween, iTweenPath). A tween is a component on the tweened
// object that the engine's frame driver updates: from its start (after "delay") it moves, fades or
// counts toward its end value over its time ("time", else "duration", else distance / "speed",
// else 1 s) along its ease, sets the end value when that time has passed, then sends its
// "oncomplete" message to "oncompletetarget" (else the tweened object) with "oncompleteparams".
// A path is followed along straight lines between its nodes. Keys are read in any letter case.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class iTween : MonoBehaviour {

	public enum EaseType { linear, easeInCubic, easeInExpo, easeOutExpo, easeInCirc }
	public enum LoopType { none, pingPong }

	private enum Kind { Move, Fade, Value }

	private Kind _kind;
	private Dictionary<string, object> _args;
	private string _tweenName;
	private float _time, _delay, _elapsed;
	private EaseType _ease;
	private LoopType _loop;
	private bool _ignoreTimeScale, _local, _begun, _stopped, _backward;
	private Vector3[] _points;                       // Move: the way from start to end
	private float _from, _to;                        // Value: the numbers; Fade: _to is the alpha
	private List<KeyValuePair<Component, float>> _alphas; // Fade: each renderer with its alpha at the start

	/// <summary>Pairs of key and value into a table.</summary>
	public static Hashtable Hash(params object[] args) {
		Hashtable table = new Hashtable();
		for(int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		if(args.Length % 2 != 0) Debug.LogError("iTween.Hash: odd number of arguments; the last one is ignored.");
		return table;
	}

	/// <summary>Moves to "position", or to the given "x"/"y"/"z", or along "path" (Vector3[]; "movetopath" false starts at its first node).</summary>
	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move); }

	/// <summary>Fades the alpha of the object's sprite renderers and UI graphics (children included) to "alpha".</summary>
	public static void FadeTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Fade); }

	/// <summary>Counts from "from" to "to", sending "onupdate" with each value to the object.</summary>
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Value); }

	/// <summary>Stops every tween on the object; none of them completes.</summary>
	public static void Stop(GameObject target) {
		if(target == null) return;
		foreach(iTween t in target.GetComponents<iTween>()) t.Halt();
	}

	/// <summary>Stops the object's tweens of that "name".</summary>
	public static void StopByName(GameObject target, string name) {
		if(target == null) return;
		foreach(iTween t in target.GetComponents<iTween>()) if(t._tweenName == name) t.Halt();
	}

	private static void Launch(GameObject target, Hashtable args, Kind kind) {
		if(target == null) { Debug.LogError("iTween: no object to tween."); return; }
		iTween t = target.AddComponent<iTween>();
		t._kind = kind;
		t._args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		foreach(DictionaryEntry e in args) t._args[e.Key.ToString()] = e.Value;
		t._tweenName = t.Arg("name") as string;
		t._delay = t.Number("delay", 0f);
		t._ease = t.Arg("easetype") is EaseType ease ? ease : EaseType.linear;
		t._loop = t.Arg("looptype") is LoopType loop ? loop : LoopType.none;
		t._ignoreTimeScale = t.Flag("ignoretimescale", false);
		t._local = t.Flag("islocal", false);
	}

	private object Arg(string key) { return _args.TryGetValue(key, out object v) ? v : null; }
	private float Number(string key, float otherwise) { object v = Arg(key); return v == null ? otherwise : Convert.ToSingle(v); }
	private bool Flag(string key, bool otherwise) { object v = Arg(key); return v == null ? otherwise : Convert.ToBoolean(v); }

	private void Halt() {
		_stopped = true;
		Destroy(this);
	}

	/// <summary>Reads the start values, when the tween starts (after its delay).</summary>
	private void Begin() {
		float distance = 0f;
		if(_kind == Kind.Move) {
			Vector3 start = _local ? transform.localPosition : transform.position;
			if(Arg("path") is Vector3[] path) {
				_points = Flag("movetopath", true) ? new[] { start }.Concat(path).ToArray() : path;
			} else {
				Vector3 end = Arg("position") is Vector3 p ? p : start;
				end = new Vector3(Number("x", end.x), Number("y", end.y), Number("z", end.z));
				_points = new[] { start, end };
			}
			for(int i = 1; i < _points.Length; i++) distance += Vector3.Distance(_points[i - 1], _points[i]);
		} else if(_kind == Kind.Fade) {
			_to = Number("alpha", 0f);
			_alphas = gameObject.GetComponentsInChildren<SpriteRenderer>(true).Select(r => new KeyValuePair<Component, float>(r, r.color.a))
				.Concat(gameObject.GetComponentsInChildren<Graphic>(true).Select(g => new KeyValuePair<Component, float>(g, g.color.a))).ToList();
			distance = _alphas.Select(a => Mathf.Abs(_to - a.Value)).DefaultIfEmpty(0f).Max();
		} else {
			_from = Number("from", 0f);
			_to = Number("to", 0f);
			distance = Mathf.Abs(_to - _from);
		}
		object time = Arg("time") ?? Arg("duration");
		if(time != null) _time = Convert.ToSingle(time);
		else if(Arg("speed") != null) _time = distance / Number("speed", 1f);
		else _time = 1f;
	}

	private void Update() {
		if(_stopped) return;
		float dt = _ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if(_delay > 0f) { _delay -= dt; return; }
		if(!_begun) { _begun = true; Begin(); }
		_elapsed += dt;
		float t = _time > 0f ? Mathf.Clamp01(_elapsed / _time) : 1f;
		if(t < 1f) { Apply(_backward ? 1f - Ease(t) : Ease(t)); return; }
		if(_loop == LoopType.pingPong) {
			Apply(_backward ? 0f : 1f);
			_backward = !_backward;
			_elapsed = _time > 0f ? _elapsed - _time : 0f;
			return;
		}
		Apply(1f);
		Halt();
		string method = Arg("oncomplete") as string;
		GameObject target = Arg("oncompletetarget") is GameObject g ? g : gameObject;
		if(!string.IsNullOrEmpty(method) && target != null) target.SendMessage(method, Arg("oncompleteparams"));
	}

	/// <summary>Sets the tweened value at the given part of the way (0 start, 1 end).</summary>
	private void Apply(float part) {
		if(_kind == Kind.Move) {
			Vector3 at = PointAlong(part);
			if(_local) transform.localPosition = at; else transform.position = at;
		} else if(_kind == Kind.Fade) {
			foreach(KeyValuePair<Component, float> a in _alphas) SetAlpha(a.Key, a.Value + (_to - a.Value) * part);
		} else {
			string onupdate = Arg("onupdate") as string;
			if(!string.IsNullOrEmpty(onupdate)) gameObject.SendMessage(onupdate, _from + (_to - _from) * part);
		}
	}

	private Vector3 PointAlong(float part) {
		if(part >= 1f) return _points[_points.Length - 1];
		float total = 0f;
		for(int i = 1; i < _points.Length; i++) total += Vector3.Distance(_points[i - 1], _points[i]);
		if(total <= 0f) return _points[_points.Length - 1];
		float left = Mathf.Max(0f, part) * total;
		for(int i = 1; i < _points.Length; i++) {
			float leg = Vector3.Distance(_points[i - 1], _points[i]);
			if(left <= leg) return _points[i - 1] + (_points[i] - _points[i - 1]) * (leg > 0f ? left / leg : 1f);
			left -= leg;
		}
		return _points[_points.Length - 1];
	}

	private static void SetAlpha(Component c, float alpha) {
		if(c is SpriteRenderer r) { Color color = r.color; color.a = alpha; r.color = color; }
		else if(c is Graphic g) { Color color = g.color; color.a = alpha; g.color = color; }
	}

	private float Ease(float t) {
		switch(_ease) {
			case EaseType.easeInCubic: return t * t * t;
			case EaseType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
			case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case EaseType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
			default: return t;
		}
	}
}

/// <summary>A named path of nodes laid in a scene; GetPath finds an enabled one by name (any letter case).</summary>
public class iTweenPath : MonoBehaviour {

	public string pathName = "";
	public List<Vector3> nodes = new List<Vector3>();

	private static readonly List<iTweenPath> _paths = new List<iTweenPath>();

	private void OnEnable() { _paths.Remove(this); _paths.Add(this); }
	private void OnDisable() { _paths.Remove(this); }

	/// <summary>A copy of the nodes of the path of that name (the latest enabled one), or null if there is none.</summary>
	public static Vector3[] GetPath(string requestedName) {
		for(int i = _paths.Count - 1; i >= 0; i--) {
			iTweenPath p = _paths[i];
			if(p != null && string.Equals(p.pathName, requestedName, StringComparison.OrdinalIgnoreCase)) return p.nodes.ToArray();
		}
		Debug.LogError("iTweenPath: no path named '" + requestedName + "'.");
		return null;
	}
}
