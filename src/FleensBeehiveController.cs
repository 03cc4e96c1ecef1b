using UnityEngine;

/// <summary>
/// The beehive on the branch of the Fleens. Each Fleen that jumps off the branch stirs it one state
/// further (clip labels "hive0" to "hive3", each with its "_end"); the third state releases the
/// bees. The branch holds one Fleen per Zoombini up to three, so a smaller party starts the hive
/// further on and its last branch Fleen still releases the bees.
/// </summary>
public class FleensBeehiveController : SortedEntityAnimationController {

	private const int BEES_RELEASED_STATE = 3;

	private int _state;

	public void SetStateForLevelStart(int zoombiniCount) {
		_state = BEES_RELEASED_STATE - Mathf.Min(zoombiniCount, BEES_RELEASED_STATE);
		GoToAndStop("hive" + _state);
	}

	/// <summary>One state further; returns the new state.</summary>
	public int IncrementState() {
		_state++;
		return _state;
	}

	public void PlayState(int state) {
		GoToAndPlay("hive" + state, "hive" + state + "_end");
	}
}
