using UnityEngine;

/// <summary>
/// An animation whose renderer is drawn on a given sorting layer and order, set at Start and
/// again whenever UpdateLayerSorting is called after the fields change.
/// </summary>
public class SortedEntityAnimationController : EntityAnimationController {

	public string _sortingLayerName = "Default";
	public int _orderInLayer;

	protected override void Start() {
		base.Start();
		UpdateLayerSorting();
	}

	public void UpdateLayerSorting() {
		foreach(Renderer r in GetComponents<Renderer>()) {
			r.sortingLayerName = _sortingLayerName;
			r.sortingOrder = _orderInLayer;
		}
	}
}
