using UnityEngine;

/// <summary>
/// Marks one seat of a boat: a drop target whose index is the seat's slot in the boat's
/// DestinationGroup. A Zoombini seated here must share a trait with each Zoombini seated on the
/// adjacent seats.
/// </summary>
public class BoatSpotMarker : MonoBehaviour
{
	public int index;
	/// <summary>Seat identifier used when a placement on this seat is logged.</summary>
	public int dataArcadeLocationID;
	/// <summary>The slot indices of the seats next to this one.</summary>
	public int[] adjacentIndices;
}
