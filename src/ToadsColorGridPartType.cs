/// <summary>
/// The flower colours of the colour grid, as its 0-based tile values (ToadsTileType BLUE-RED).
/// </summary>
public enum ToadsColorGridPartType {
	PART_0,
	PART_1,
	PART_2,
	PART_3,
	PART_4
}
