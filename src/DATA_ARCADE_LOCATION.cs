/// <summary>
/// Log locations of places that ZMBLogLocation has no code for. The mirror machine, where a
/// reflection is accepted or rejected, logs the puzzle's own code.
/// </summary>
public enum DATA_ARCADE_LOCATION
{
	MIRROR_MACHINE = (int)ZMBLogPuzzle.MIRROR_MACHINE
}
