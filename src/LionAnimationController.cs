using System;

/// <summary>
/// The lion of the Lion's Lair; its end sequence lets the placed Zoombinis out.
/// </summary>
public class LionAnimationController : SortedEntityAnimationController {

	public void PlayEndSequence(Action callback) {
		GoToAndPlay("endSequence", "endSequence_end", false, callback);
	}
}
