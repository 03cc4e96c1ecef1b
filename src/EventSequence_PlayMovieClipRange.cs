/// <summary>
/// A step that plays animationController from the startFrameName label to the endFrameName one
/// and holds its sequence until the range ends; actionToExecute, if set, runs when the play
/// reaches the actionFrameName label.
/// </summary>
public class EventSequence_PlayMovieClipRange : EventSequence_Action {

	public EntityAnimationController animationController;
	public string startFrameName;
	public string endFrameName;
	public string actionFrameName;

	public static EventSequence_PlayMovieClipRange GetNewPlayMovieClipRange() {
		EventSequence_PlayMovieClipRange play = new EventSequence_PlayMovieClipRange();
		play.autoContinue = false;
		return play;
	}

	internal override void Begin() {
		EntityAnimationController animation = animationController;
		if(actionFrameName != null && actionToExecute != null) {
			int actionFrame = animation.Clip.getFrameLabel(actionFrameName);
			animation.AddFrameCommand(() => {
				animation.RemoveFrameCommand(actionFrame);
				actionToExecute();
			}, actionFrame);
		}
		animation.GoToAndPlay(startFrameName, endFrameName, false, ContinueExecution);
	}
}
