using System;

/// <summary>
/// A step of an EventSequencer: runs actionToExecute when reached, then the sequence goes on at
/// once, or with autoContinue off only once ContinueExecution is called (which may happen early).
/// The other steps are kinds of this one.
/// </summary>
public class EventSequence_Action {

	public string name;
	public Action actionToExecute;
	public bool autoContinue = true;

	private bool _continued;

	public static EventSequence_Action GetNewAction() {
		return new EventSequence_Action();
	}

	public void ContinueExecution() {
		_continued = true;
	}

	internal virtual bool IsDone {
		get { return _continued; }
	}

	/// <summary>Called by the sequencer when the step is reached.</summary>
	internal virtual void Begin() {
		if(actionToExecute != null) {
			actionToExecute();
		}
		if(autoContinue) {
			ContinueExecution();
		}
	}
}
