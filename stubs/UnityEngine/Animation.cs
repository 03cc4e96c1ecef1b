// Stand-in for the engine's legacy animation component (Animation, AnimationClip, AnimationEvent):
// moves nothing. A play lasts its clip's length in scaled time and on the way sends the clip's
// events (their functionName) to the object, as the engine does.
using System.Linq;

namespace UnityEngine {

	public class AnimationEvent {
		public float time;
		public string functionName;
	}

	public class AnimationClip : Object {
		public float length { get; set; }
		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
	}

	public class Animation : Behaviour {
		private float _time;
		private int _sent;

		public AnimationClip clip { get; set; }
		public bool isPlaying { get; private set; }

		public bool Play() {
			_time = 0f;
			_sent = 0;
			isPlaying = clip != null;
			return isPlaying;
		}

		private void Update() {
			if(!isPlaying) return;
			_time += Time.deltaTime;
			AnimationEvent[] events = clip.events.OrderBy(e => e.time).ToArray();
			while(_sent < events.Length && events[_sent].time <= _time) {
				SendMessage(events[_sent++].functionName);
			}
			isPlaying = _time < clip.length;
		}
	}
}
