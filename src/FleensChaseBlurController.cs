using System;

/// <summary>
/// The blur of the chase around the tree: it plays while the Zoombini and its Fleen are hidden
/// behind the tree, then calls back so they come out on the other side.
/// </summary>
public class FleensChaseBlurController : SortedEntityAnimationController {

	public void PlayBlur(Action onComplete) {
		GoToAndPlay("blur", "blur_end", false, onComplete);
	}
}
