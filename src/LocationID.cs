/// <summary>
/// Log codes of the Lion's Lair places other than its tiles. The tiles log their own codes
/// (TileMarker.dataArcadeLocationID, 1 to 16), so these come after them.
/// </summary>
public enum LocationID
{
	TIGHTROPE = 17,
	ABYSS
}
