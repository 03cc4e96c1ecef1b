using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Runs queued steps in order, each once: a step that goes on at once is followed by the next in
/// the same frame; one that waits (a delay, a pause, a clip range) is checked each frame. Once
/// the queue is empty the sequencer idles; steps added later wait for the next StartQueue.
/// </summary>
public class EventSequencer : MonoBehaviour {

	private readonly List<EventSequence_Action> _queue = new List<EventSequence_Action>();
	private EventSequence_Action _current;
	private bool _running;

	/// <summary>A new, empty sequencer on an object of its own.</summary>
	public static EventSequencer GetNewSequencer() {
		return new GameObject("EventSequencer").AddComponent<EventSequencer>();
	}

	public void AddDataToQueue(EventSequence_Action step) {
		_queue.Add(step);
	}

	/// <summary>Moves the steps queued in the other sequencer, in order, to the end of this one's queue.</summary>
	public void AddSequenceToSequencer(EventSequencer other) {
		_queue.AddRange(other._queue);
		other._queue.Clear();
	}

	public void AddDataAndStart(EventSequence_Action step) {
		AddDataToQueue(step);
		StartQueue();
	}

	/// <summary>Starts (or, if running, goes on with) the queue.</summary>
	public void StartQueue() {
		_running = true;
		Run();
	}

	/// <summary>Drops the steps not yet run and removes the sequencer.</summary>
	public void DestroySequencer() {
		_queue.Clear();
		_running = false;
		Destroy(gameObject);
	}

	private void Update() {
		Run();
	}

	private void Run() {
		while(_running) {
			if(_current != null) {
				if(!_current.IsDone) {
					return;
				}
				_current = null;
			}
			if(_queue.Count == 0) {
				_running = false;
				return;
			}
			_current = _queue[0];
			_queue.RemoveAt(0);
			_current.Begin();
		}
	}
}
