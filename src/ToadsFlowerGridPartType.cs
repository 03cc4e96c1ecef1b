/// <summary>
/// The flower shapes of the flower grid, as its 0-based tile values (ToadsTileType DIAMOND, FLOWER,
/// CROSS).
/// </summary>
public enum ToadsFlowerGridPartType {
	PART_0,
	PART_1,
	PART_2
}
