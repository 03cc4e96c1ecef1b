using UnityEngine;

/// <summary>
/// A Zoombini riding a bubble through the Bubblewonder Abyss grid: the cell it is on, the tile it
/// heads for, its travel direction and whether it moves, has finished, or is falling. The
/// controller moves it each fixed step; the tiles it reaches change its course.
/// </summary>
public class ZoombiniBubble {
	public ZoombiniController zc;
	public BubblewonderAbyssBubbleAnimationController bubble;

	/// <summary>The grid cell the bubble is on (whole cells; y grows downwards).</summary>
	public Vector2 coord;
	/// <summary>The cell of the next tile that will act on the bubble.</summary>
	public Vector2 destination;
	public BubblewonderAbyssDirection direction;

	public bool moving;
	public bool complete;
	public bool falling;

	/// <summary>The launch gap between the rider and the tile path it follows.</summary>
	public Vector3 offset;
	/// <summary>The current bob height, and the time that drives the bob.</summary>
	public float yOscillation;
	public float t;

	/// <summary>One cell step in the travel direction, e.g. (0, -1) for Up.</summary>
	public Vector2 GetBubbleDirectionAsVector2() {
		return BubblewonderAbyssGrid.GetDirection(direction);
	}
}
