using System;

/// <summary>
/// The gate of the Lion's Lair: it holds one peg per mistake allowed ("pegs4" to "pegs7"). Each
/// mistake knocks out the next peg ("peg1", "peg2", ... in that order); with the last one out the
/// gate crashes ("crash").
/// </summary>
public class GateAnimationController : SortedEntityAnimationController {

	public int MaxPegCount {
		set { GoToAndStop("pegs" + value); }
	}

	/// <summary>Knocks out the peg of that index (0 for the first mistake).</summary>
	public void PlayGateAnimation(int pegIndex, Action callback) {
		string label = "peg" + (pegIndex + 1);
		GoToAndPlay(label, label + "_end", false, callback);
	}

	public void PlayGateCrash(Action callback) {
		GoToAndPlay("crash", "crash_end", false, callback);
	}
}
