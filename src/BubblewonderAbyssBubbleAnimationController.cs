using System;
using UnityEngine;

/// <summary>
/// The bubble that carries one Zoombini across the grid. It ends by popping at a landing, bursting
/// in a collision or being sucked into a vortex; each clip's end removes the bubble.
/// </summary>
public class BubblewonderAbyssBubbleAnimationController : SortedEntityAnimationController {
	private const string POP = "pop";
	private const string COLLIDE = "collide";
	private const string VORTEX = "vortex";

	private ZoombiniController _zoombini;

	public void AssignZoombini(ZoombiniController zc) {
		_zoombini = zc;
	}

	/// <summary>The rider is set down; callback gets it once the pop has played.</summary>
	public void PlayPopAnimation(Action<ZoombiniController> callback) {
		PlayThenRemove(POP, () => callback(_zoombini));
	}

	/// <summary>Callback gets the rider once the burst has played.</summary>
	public void PlayCollideAnimation(Action<ZoombiniController> callback) {
		PlayThenRemove(COLLIDE, () => callback(_zoombini));
	}

	/// <summary>The bubble and its rider are gone once the vortex has played.</summary>
	public void PlayVortexAnimation() {
		PlayThenRemove(VORTEX, () => Destroy(_zoombini.gameObject));
	}

	private void PlayThenRemove(string label, Action done) {
		GoToAndPlay(label, label + "_end", false, () => {
			done();
			Destroy(gameObject);
		});
	}
}
