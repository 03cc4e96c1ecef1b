using UnityEngine;

/// <summary>
/// One of the ferry's boats; the area shows the one of the puzzle level. Its seats are the slots
/// of its DestinationGroup, each at a BoatSpotMarker. Its clip holds a range per seat for the
/// seat's ejector throwing a rejected Zoombini off: "seat&lt;n&gt;_eject", or the stronger
/// "seat&lt;n&gt;_eject_water" that carries it over the water.
/// </summary>
public class BoatConfiguration : MonoBehaviour
{
	public DestinationGroup destinationGroup;

	[SerializeField] private SortedEntityAnimationController _animation;

	public void PlayEjectAnimation(int seatIndex, bool intoWater)
	{
		string label = string.Format(intoWater ? "seat{0}_eject_water" : "seat{0}_eject", seatIndex);
		_animation.GoToAndPlay(label, label + "_end");
	}
}
