/*
 * Holds a spawned interstitial's background and its ordered map locations.
 */
using UnityEngine;
using System.Collections.Generic;

public class InterstitialSet : MonoBehaviour {

	public GameObject							background;
	public List<InterstitialLocationController>	locations;

}
