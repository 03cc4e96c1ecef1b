using UnityEngine;

/// <summary>A step that holds its sequence for delay seconds (game time) from when it is reached.</summary>
public class EventSequence_TimeDelay : EventSequence_Action {

	public float delay;

	private float _endTime;

	public static EventSequence_TimeDelay GetNewTimeDelay() {
		return new EventSequence_TimeDelay();
	}

	internal override bool IsDone {
		get { return Time.time >= _endTime; }
	}

	internal override void Begin() {
		_endTime = Time.time + delay;
	}
}
