using UnityEngine;

/// <summary>
/// A building or house of the town, known by the ID that awards and house choices name.
/// </summary>
public class BuildingBase : MonoBehaviour {

	[SerializeField]
	private int _id;

	public int ID { get { return _id; } }
}
