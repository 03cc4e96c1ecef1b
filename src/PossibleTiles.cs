/*
 * Stores the tile slots a Zoombini may fit, filled by LionsLairController.
 */
using UnityEngine;
using System.Collections.Generic;

public class PossibleTiles : MonoBehaviour {

	public List<int> tiles;
}
