/// <summary>
/// A custom animation from the Fleens' animation data, played on a Fleen (see
/// CustomZoombiniAnimationSync): its jumps off the branch or the platform, its landing, its
/// jump after a Zoombini and its fall under one.
/// </summary>
public class CustomFleenAnimationSync : CustomZoombiniAnimationSync {

	public void SetSyncedFleenController(FleenController fc) {
		SetSyncedGameObject(fc.gameObject);
	}

	/// <summary>Takes the frames of the set's animation from the area's data.</summary>
	public void LoadDataForAnimation(CustomZoombiniAnimations data, string setName, string animationName, bool relative) {
		LoadDataForAnimation(setName, animationName, relative, data);
	}
}
