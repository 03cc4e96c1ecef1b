using UnityEngine;

/// <summary>
/// One cell of a PuzzleGrid. A puzzle adds its own tile behaviour to the cell's object.
/// </summary>
public class PuzzleTile : MonoBehaviour {
}
