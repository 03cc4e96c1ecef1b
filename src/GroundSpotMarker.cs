/*
 * Marks a ground spot by its index and a separate logging location ID.
 */
using UnityEngine;

public class GroundSpotMarker : MonoBehaviour
{
	public int index;
	public int dataArcadeLocationID;

	public override string ToString()
	{
		return string.Format("GroundSpotMarker index:{0}", index.ToString());
	}
}
