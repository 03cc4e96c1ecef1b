/// <summary>
/// The lily shapes of the lily grid, as its 0-based tile values (ToadsTileType LILY1-LILY4).
/// </summary>
public enum ToadsLilyGridPartType {
	PART_0,
	PART_1,
	PART_2,
	PART_3
}
