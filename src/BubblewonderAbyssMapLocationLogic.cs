/*
 * Declares three enumerations: colours with None at -1, four directions, and four template
 * algorithm variants.
 */
using UnityEngine;

public enum BubblewonderAbyssColors
{
	None = -1,
	Green,
	Yellow,
	Red,
	Purple,
	Inactive
}

public enum BubblewonderAbyssDirection
{
	Up,
	Down,
	Left,
	Right
}

public enum BubblewonderAbyssAlgorithm
{
	Template1,
	Template2a,
	Template2b,
	Template3
}
