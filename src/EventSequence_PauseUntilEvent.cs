/// <summary>A step that holds its sequence until ContinueExecution is called (e.g. by a sound's or animation's callback).</summary>
public class EventSequence_PauseUntilEvent : EventSequence_Action {

	public static EventSequence_PauseUntilEvent GetNewPauseEvent() {
		EventSequence_PauseUntilEvent pause = new EventSequence_PauseUntilEvent();
		pause.autoContinue = false;
		return pause;
	}
}
