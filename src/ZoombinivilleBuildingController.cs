using System.Collections;
using UnityEngine;

/// <summary>
/// A town building earned as an award. Clicking it asks for its plaque; a building earned since
/// the last visit rises from the ground the first time it is shown.
/// </summary>
public class ZoombinivilleBuildingController : BuildingBase {

	public delegate void BuildingClick(ZoombinivilleBuildingController building);
	public event BuildingClick buildingClick;

	[SerializeField]
	private float _riseTime = 1f;

	private Vector3 _fullScale;
	private bool _rising;

	private void OnMouseUpAsButton() {
		if(buildingClick != null) {
			buildingClick(this);
		}
	}

	public void DisplayNewState() {
		_fullScale = transform.localScale;
		_rising = true;
		StartCoroutine(Rise());
	}

	private IEnumerator Rise() {
		for(float t = 0f; t < _riseTime; t += Time.deltaTime) {
			transform.localScale = new Vector3(_fullScale.x, _fullScale.y * t / _riseTime, _fullScale.z);
			yield return null;
		}
		transform.localScale = _fullScale;
		_rising = false;
	}

	private void OnDisable() {
		// Turning away from the view stops the rise; the building is whole when seen again.
		if(_rising) {
			transform.localScale = _fullScale;
			_rising = false;
		}
	}
}
