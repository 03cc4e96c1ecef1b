// Stand-in for the Flash-animation renderer (pumpkin.*: MovieClip, DisplayObject, CEvent, ...):
// blank clips with no art. A clip holds whatever frame label or named child it is asked for (made
// on first ask), plays one frame on each engine frame (Engine.Step) through a hidden runner object,
// runs its frame scripts and raises ENTER_FRAME, CHANGED and the other events that the code listens
// for, so code that waits on an animation goes on. Also the namespaces that src/ files name in a
// `using` but take nothing from (LibUniSWF, GooglyEyes, MultiPart, DataObjects, pumpkin.animation,
// pumpkin.text, pumpkin.tweener).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace pumpkin.events {

	/// <summary>An event raised by a clip: its type and the clip that raised it.</summary>
	public class CEvent {
		/// <summary>Raised each time a playing clip moves on to its next frame.</summary>
		public const string ENTER_FRAME = "enterFrame";
		/// <summary>Raised when the frame is set by the code (currentFrame).</summary>
		public const string CHANGED = "changed";

		public readonly string type;
		public readonly object target;

		public CEvent(string type, object target) { this.type = type; this.target = target; }
	}

	/// <summary>Keeps listeners by event type and calls them in the order they were added.</summary>
	public class EventDispatcher {
		private readonly Dictionary<string, List<Action<CEvent>>> _listeners = new Dictionary<string, List<Action<CEvent>>>();

		public void addEventListener(string type, Action<CEvent> listener) {
			if(!_listeners.TryGetValue(type, out List<Action<CEvent>> list)) _listeners[type] = list = new List<Action<CEvent>>();
			if(!list.Contains(listener)) list.Add(listener);
		}

		public void removeEventListener(string type, Action<CEvent> listener) {
			if(_listeners.TryGetValue(type, out List<Action<CEvent>> list)) list.Remove(listener);
		}

		/// <summary>The event types that have a listener now.</summary>
		internal string[] ListenedTypes() { return _listeners.Where(p => p.Value.Count > 0).Select(p => p.Key).ToArray(); }

		/// <summary>Calls the type's listeners; one that throws is logged and the others still run.</summary>
		internal void Dispatch(CEvent e) {
			if(!_listeners.TryGetValue(e.type, out List<Action<CEvent>> list)) return;
			foreach(Action<CEvent> listener in list.ToArray()) Call(listener, e);
		}

		internal static void Call(Action<CEvent> handler, CEvent e) {
			try { handler(e); } catch(Exception ex) { Debug.LogException(ex); }
		}
	}
}

namespace pumpkin.display {
	using pumpkin.events;

	/// <summary>A blank display object: a visibility flag and named children, each made on first ask.</summary>
	public class DisplayObject : EventDispatcher {
		private readonly Dictionary<string, DisplayObject> _children = new Dictionary<string, DisplayObject>();

		public bool visible { get; set; } = true;

		/// <summary>The child of that name; a blank clip holds every child it is asked for.</summary>
		public DisplayObject getChildByName(string name) {
			if(name == null) return null;
			if(!_children.TryGetValue(name, out DisplayObject child)) _children[name] = child = new DisplayObject();
			return child;
		}
	}

	/// <summary>
	/// A blank timeline, frames counted from 0. It starts on frame 0 of 1, playing. A label it
	/// doesn't hold yet is added at the timeline's end together with its end label
	/// "&lt;label&gt;_end" on the frame after it (the game's clips close each range so), so a play
	/// from a label reaches its end label on the following frame. Playing past the last frame goes
	/// back to frame 0. Each play() raises, on its first frame, the events that the code listens
	/// for other than ENTER_FRAME and CHANGED (the art would raise them somewhere in the range).
	/// </summary>
	public class MovieClip : DisplayObject {
		private const string End = "_end";

		private readonly Dictionary<string, int> _labels = new Dictionary<string, int>();
		private readonly Dictionary<int, Action<CEvent>> _scripts = new Dictionary<int, Action<CEvent>>();
		private int _frame;
		private int _totalFrames = 1;
		private bool _raiseOnPlay;

		internal bool playing = true;
		/// <summary>The behaviour that shows the clip, if any: the clip waits while its object is inactive.</summary>
		internal MovieClipBehaviour owner;

		public MovieClip() { ClipRunner.Add(this); }

		public int totalFrames { get { return _totalFrames; } }

		/// <summary>Setting it goes to that frame (kept within the timeline): its script runs and CHANGED is raised.</summary>
		public int currentFrame {
			get { return _frame; }
			set { Enter(Mathf.Clamp(value, 0, _totalFrames - 1), CEvent.CHANGED); }
		}

		/// <summary>Depth offset of the drawn clip; kept, nothing is drawn.</summary>
		public float zWorldOffset { get; set; }

		public void play() {
			playing = true;
			_raiseOnPlay = true;
			ClipRunner.Add(this);
		}

		public void stop() { playing = false; }

		/// <summary>The frame of the label, adding it (and its end label) at the timeline's end if the clip lacks it.</summary>
		public int getFrameLabel(string label) {
			if(_labels.TryGetValue(label, out int frame)) return frame;
			string start = label.EndsWith(End, StringComparison.Ordinal) ? label.Substring(0, label.Length - End.Length) : label;
			if(!_labels.ContainsKey(start)) _labels[start] = _totalFrames++;
			if(!_labels.ContainsKey(start + End)) _labels[start + End] = _totalFrames++;
			return _labels[label];
		}

		/// <summary>Sets the script that runs when the clip enters the frame (replacing one set before; null removes it).</summary>
		public void addFrameScript(int frame, Action<CEvent> script) {
			if(script == null) _scripts.Remove(frame); else _scripts[frame] = script;
		}

		public void addFrameScript(string label, Action<CEvent> script) { addFrameScript(getFrameLabel(label), script); }

		/// <summary>One frame of play: the events a play raises, then the next frame.</summary>
		internal void Advance() {
			if(_raiseOnPlay) {
				_raiseOnPlay = false;
				foreach(string type in ListenedTypes()) {
					if(type != CEvent.ENTER_FRAME && type != CEvent.CHANGED) Dispatch(new CEvent(type, this));
				}
			}
			if(!playing) return;
			Enter(_frame + 1 >= _totalFrames ? 0 : _frame + 1, CEvent.ENTER_FRAME);
		}

		private void Enter(int frame, string type) {
			_frame = frame;
			CEvent e = new CEvent(type, this);
			if(_scripts.TryGetValue(frame, out Action<CEvent> script)) Call(script, e);
			Dispatch(e);
		}
	}

	/// <summary>The component that shows a clip on its object. Its clip is made on first use.</summary>
	public class MovieClipBehaviour : MonoBehaviour {
		private MovieClip _clip;

		public MovieClip movieClip {
			get {
				// A copy made by Instantiate shares the original's clip at first: it gets one of its own.
				if(_clip == null || !ReferenceEquals(_clip.owner, this)) movieClip = new MovieClip();
				return _clip;
			}
			set {
				_clip = value;
				if(value != null) value.owner = this;
			}
		}
	}

	/// <summary>Hidden object whose Update plays every playing clip one frame.</summary>
	internal class ClipRunner : MonoBehaviour {
		private static ClipRunner _runner;
		private static readonly List<MovieClip> _clips = new List<MovieClip>();

		internal static void Add(MovieClip clip) {
			if(_runner == null || !Engine.LiveObjects().Contains(_runner.gameObject)) {
				// A runner that the engine no longer holds (Engine.Reset) takes its clips with it.
				if(!ReferenceEquals(_runner, null)) _clips.Clear();
				GameObject go = new GameObject("[MovieClip runner]");
				_runner = go.AddComponent<ClipRunner>();
				if(go.isAsset) _runner = null; // made while a prefab was built: the next clip makes a live one
				else DontDestroyOnLoad(go);
			}
			if(!_clips.Contains(clip)) _clips.Add(clip);
		}

		private void Update() {
			if(_runner != this) return;
			HashSet<GameObject> live = new HashSet<GameObject>(Engine.LiveObjects());
			foreach(MovieClip clip in _clips.ToArray()) {
				MovieClipBehaviour owner = clip.owner;
				bool gone = !ReferenceEquals(owner, null) && (owner == null || !live.Contains(owner.gameObject));
				if(gone || !clip.playing) { _clips.Remove(clip); continue; }
				if(!ReferenceEquals(owner, null) && !owner.gameObject.activeInHierarchy) continue;
				clip.Advance();
			}
		}
	}
}

namespace pumpkin.swf {

	public static class MovieClipPlayer {
		/// <summary>Frees the loaded animation files; none are loaded here, so there is nothing to free.</summary>
		public static void clearContextCache(bool all) { }
	}
}

// Namespaces that src/ files name in a `using` and take nothing from: each only has to exist.
namespace pumpkin.animation { internal static class NamespacePlaceholder { } }
namespace pumpkin.text { internal static class NamespacePlaceholder { } }
namespace pumpkin.tweener { internal static class NamespacePlaceholder { } }
namespace LibUniSWF { internal static class NamespacePlaceholder { } }
namespace GooglyEyes { internal static class NamespacePlaceholder { } }
namespace MultiPart { internal static class NamespacePlaceholder { } }
namespace DataObjects { internal static class NamespacePlaceholder { } }
