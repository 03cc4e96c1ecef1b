using System;
using pumpkin.events;

/// <summary>
/// A launch pad's clip: it forms the bubble around the Zoombini on the pad and lifts it through
/// the hoop (up or right, as the pad faces). The clip raises ZoombiniPassedThroughHoop on the way.
/// </summary>
public class BubblewonderAbyssButtonAnimationController : SortedEntityAnimationController {
	private const string PASSED_THROUGH_HOOP = "ZoombiniPassedThroughHoop";

	private BubblewonderAbyssDirection _direction;
	private BubblewonderAbyssBubbleAnimationController _bubble;

	public void SetDirection(BubblewonderAbyssDirection direction) {
		_direction = direction;
	}

	/// <summary>The bubble waiting on the pad for the next Zoombini.</summary>
	public void SetBubble(BubblewonderAbyssBubbleAnimationController bubble) {
		_bubble = bubble;
	}

	public void SetZoombiniPassedThroughHoopCallback(Action<CEvent> callback) {
		Clip.addEventListener(PASSED_THROUGH_HOOP, callback);
	}

	/// <summary>
	/// Plays "form_up" or "form_right"; at its end the Zoombini sits in the bubble and callback
	/// runs.
	/// </summary>
	public void PlayFormAnimation(ZoombiniController zc, Action callback) {
		string label = "form_" + _direction.ToString().ToLower();
		GoToAndPlay(label, label + "_end", false, () => {
			zc.transform.position = _bubble.transform.position;
			callback();
		});
	}
}
