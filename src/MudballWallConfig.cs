/// <summary>
/// The wall for one party size: how many tiles carry one, two and three dots (each dot lets one
/// Zoombini over, so the dots add up to the party) and how many mudballs the machine holds.
/// </summary>
[System.Serializable]
public class MudballWallConfig
{
	public int _1dotTiles;
	public int _2dotTiles;
	public int _3dotTiles;
	public int _mudballs;
}
