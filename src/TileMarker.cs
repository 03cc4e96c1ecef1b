using UnityEngine;

/// <summary>
/// One tile of the Lion's Lair floor: its slot in the tile group (0 to 15, the tile column order
/// the hieroglyphs give), the code logged for it, and how a Zoombini standing on it faces and poses.
/// </summary>
public class TileMarker : MonoBehaviour
{
	public int index;
	/// <summary>
	/// Cell identifier used when a drop on this tile is logged.
	/// </summary>
	public int dataArcadeLocationID;
	public Orient orientation;
	public ZoombiniAnimations pose;
}
