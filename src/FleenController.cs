using UnityEngine;

/// <summary>
/// A Fleen on screen, placed and walked by DestinationGroups like a Zoombini. Its clip shows the
/// look of its Fleen data (a child part per trait value, named as Fleen.TRAIT_NAMES) and plays its
/// animations by label; it runs while it walks and stands again after an animation ends.
/// </summary>
public class FleenController : MultipartBodyController {

	public enum FleenAnimations {
		FRONT34,
		IDLE_BOP,
		WALK_PROFILE
	}

	[SerializeField]
	private EntityAnimationController _animation;

	private FleenAnimations _currentAnimation;

	public new Fleen Data {
		get { return (Fleen)_data; }
	}

	/// <summary>Takes the Fleen's data: of each trait, only the part of its value is visible.</summary>
	public override void InitWithData(Zoombini initData = null, bool isAvailable = true) {
		base.InitWithData(initData, isAvailable);
		for(int a = 0; a < (int)ZoombiniAttributes.NUM_ATTRIBUTES; a++) {
			int value = initData.GetTraitValue((ZoombiniAttributes)a);
			for(int v = 0; v < Fleen.TRAIT_NAMES.GetLength(1); v++) {
				_animation.Clip.getChildByName(Fleen.TRAIT_NAMES[a, v]).visible = v == value;
			}
		}
		PlayAnimation(FleenAnimations.FRONT34);
	}

	/// <summary>Plays the animation (labels: its name and name + "_end"); once over, the Fleen stands again.</summary>
	public void PlayAnimation(FleenAnimations animation, bool loop = false) {
		_currentAnimation = animation;
		string label = animation.ToString();
		_animation.GoToAndPlay(label, label + "_end", loop, loop ? (System.Action)null : OnAnimationDone);
	}

	private void OnAnimationDone() {
		if(_currentAnimation != FleenAnimations.FRONT34) {
			PlayAnimation(FleenAnimations.FRONT34);
		}
	}

	protected override void OnWalking(bool walking) {
		if(walking) {
			PlayAnimation(FleenAnimations.WALK_PROFILE, true);
		}
		else if(_currentAnimation == FleenAnimations.WALK_PROFILE) {
			PlayAnimation(FleenAnimations.FRONT34);
		}
	}
}
