/*
 * Shared game-wide enumerations, mostly plain ordinal lists; two are bit flags, and several
 * reserve -1 or a trailing member as a sentinel.
 */
using System;

public enum FireworksSize {
	NONE,
	SMALL,
	MEDIUM,
	BIG
}

public enum HUD_TYPE {
	DEFAULT,
	MAP_ONLY,
	HORIZONTAL,
	NO_BUTTONS
}

public enum HotelAxis {
	COL,
	ROW,
	CELL
}

public enum JumpDirection {
	RIGHT,
	DOWN,
	LEFT,
	UP,
	NONE
}

public enum Language {
	ENGLISH,
	SPANISH
}

public enum LogPanelType {
	LOG,
	ERROR
}

public enum Module {
	Map,
	ZoombiniIsle,
	AllergicCliffs,
	StoneColdCaves,
	PizzaPass,
	ShelterRock,
	Ferryboat,
	Toads,
	StoneRise,
	Fleens,
	HotelDimensia,
	MudballWall,
	ShadeTree,
	LionsLair,
	MirrorMachine,
	BubblewonderAbyss,
	Zoombiniville,
	MapInterstitial,
	CliffScene,
	Intro,
	RoadToZoombiniville
}

/// <summary>
/// Invalid sits at -1, so the real attributes take the values 0 to 2.
/// </summary>
public enum MudballAttributes {
	Invalid = -1,
	Color,
	Shape,
	FillColor
}

public enum MudballDimensions {
	Invalid = -1,
	Row,
	Column,
	Panel
}

public enum MudballWallColors {
	Blue,
	Red,
	Yellow,
	Pink,
	Green,
	None
}

public enum MudballWallShapes {
	Square,
	Triangle,
	Star,
	Circle,
	Diamond,
	None
}

public enum NarrationType {
	GENERIC,
	LEVEL1,
	LEVEL2_FIRST,
	LEVEL2_SECOND,
	PRACTICE
}

public enum Orient {
	LEFT,
	RIGHT
}

public enum PathStatus {
	BLOCKED,
	CONTINUE,
	HIT_TOP,
	HIT_RIGHT,
	HIT_LEFT,
	HIT_BOTTOM
}

/// <summary>
/// Flag values are powers of two, so toppings combine with bitwise OR; SAUCEONLY is 0 and means
/// that no flag is set.
/// </summary>
[Flags]
public enum PizzaPass_PizzaToppings {
	SAUCEONLY = 0,
	PINEAPPLE = 1,
	PEPPER = 2,
	PEPPERONI = 4,
	MUSHROOM = 8,
	CHEESE = 16
}

/// <summary>
/// Same bit layout as the pizza flags, with ICECREAMONLY at 0 meaning no extra topping.
/// </summary>
[Flags]
public enum PizzaPass_SundaeToppings {
	ICECREAMONLY = 0,
	WHIP = 1,
	SPRINKLES = 2,
	FUDGE = 4
}

public enum PuzzleMode {
	JOURNEY,
	PRACTICE
}

public enum StoneRiseColumnTypes {
	One,
	Two,
	Three,
	/// <summary>
	/// NUM_COLUMN_TYPES comes after the three real types, so its value, 3, is their count.
	/// </summary>
	NUM_COLUMN_TYPES
}

public enum StoneRiseConnection {
	DiagonalLeft,
	DiagonalRight,
	Horizontal
}

public enum StoneRiseSymbols {
	Invalid = -1,
	Feet,
	Eyes,
	Hair,
	Nose
}

public enum ToadsTileEditorView {
	Lily,
	Flower,
	Color,
	GameView,
	Number,
	None
}

public enum ToadsTileType {
	/// <summary>
	/// NONE at -1 leaves LILY1 at 0, and the rest follow in order up to RED at 11.
	/// </summary>
	NONE = -1,
	LILY1,
	LILY2,
	LILY3,
	LILY4,
	DIAMOND,
	FLOWER,
	CROSS,
	BLUE,
	YELLOW,
	AQUA,
	PINK,
	RED
}

public enum TravelPartyType {
	Creator,
	Camp1,
	Camp2,
	Current
}

public enum UserManagementMode {
	LOAD,
	LOAD_REQUIRED,
	SAVE,
	SAVE_REQUIRED
}
