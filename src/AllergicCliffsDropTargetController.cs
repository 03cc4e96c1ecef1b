/// <summary>
/// The waiting spot at the foot of a bridge: a Zoombini dropped there is drawn on the bridge's
/// sorting layer until it crosses.
/// </summary>
public class AllergicCliffsDropTargetController : DropTargetController {

	public string _sortingLayer = "Default";
}
