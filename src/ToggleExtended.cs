using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A toggle that also tells when the player clicks it: onClicked runs only on a click (with the
/// new isOn), while onValueChanged runs on every change, including ones the code makes.
/// </summary>
public class ToggleExtended : Toggle {

	public class ClickedEvent : UnityEvent<bool> { }

	public ClickedEvent onClicked = new ClickedEvent();

	public override void OnPointerClick(PointerEventData eventData) {
		if(!IsInteractable()) {
			return;
		}
		base.OnPointerClick(eventData);
		onClicked.Invoke(isOn);
	}
}
