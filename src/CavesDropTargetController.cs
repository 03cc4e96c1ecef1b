using UnityEngine;

/// <summary>
/// The start of one path to a cave: a Zoombini dropped here waits in _zoombini until it walks the
/// path, past _firstTroll (left or right) and then _secondTroll (upper or lower), to the cave's
/// _destinationGroup. A troll that turns it back plays the path's reject animation, named by
/// _firstRejectPath or _secondRejectPath (see CaveTrollAnimationController).
/// </summary>
public class CavesDropTargetController : DropTargetController
{
	public ZoombiniController _zoombini;
	public CaveTrollAnimationController _firstTroll;
	public CaveTrollAnimationController _secondTroll;
	public DestinationGroup _destinationGroup;
	public string _firstRejectPath;
	public string _secondRejectPath;
}
