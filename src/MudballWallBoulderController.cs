using System;

/// <summary>
/// The boulder that rolls out of an open hatch and drops onto the high end of the catapult.
/// </summary>
public class MudballWallBoulderController : SortedEntityAnimationController
{
	/// <summary>
	/// Drops a boulder of the given type (0 to 2) from hatch 0 to 4; the callback runs when it hits
	/// the catapult. The launch count of the batch is not shown by the boulder.
	/// </summary>
	public void LaunchBoulder(int hatch, int zoombinisLaunched, int boulderType, Action callback)
	{
		string label = string.Format("hatch{0}_boulder{1}", hatch, boulderType);
		GoToAndPlay(label, label + "_end", false, callback);
	}
}
