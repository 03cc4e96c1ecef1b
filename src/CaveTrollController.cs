using UnityEngine;

/// <summary>
/// One troll of the caves: its gatekeeper holds the rule of which Zoombinis it lets pass. Its
/// CaveTrollAnimationController, on the same object, acts the troll out.
/// </summary>
public class CaveTrollController : MonoBehaviour
{
	private Gatekeeper _gateKeeper = new Gatekeeper();

	public Gatekeeper GateKeeper {
		get { return _gateKeeper; }
	}
}
