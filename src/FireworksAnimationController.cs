using System;

/// <summary>
/// Fireworks over the town, one burst at a time: the clip plays from the label of the size
/// ("small", "medium", "big") to its "_end" label and is hidden between bursts.
/// </summary>
public class FireworksAnimationController : SortedEntityAnimationController {

	private Action _onBurstDone;

	public void PlayFireworksOnce(FireworksSize size, Action onBurstDone) {
		_onBurstDone = onBurstDone;
		string label = size.ToString().ToLower();
		Clip.visible = true;
		GoToAndPlay(label, label + "_end", false, BurstDone);
	}

	/// <summary>
	/// Cuts the burst short; its callback no longer runs.
	/// </summary>
	public void StopFireworks() {
		_onBurstDone = null;
		Clip.stop();
		Clip.visible = false;
	}

	private void BurstDone() {
		Clip.visible = false;
		Action done = _onBurstDone;
		_onBurstDone = null;
		if(done != null) {
			done();
		}
	}
}
