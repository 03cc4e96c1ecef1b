using UnityEngine;

/// <summary>
/// The mirror machine's lever. A click (the engine calls OnMouseDown on its collider) works only
/// while enabled: it pulls the lever on (test the arrangement) or pushes it back off (reset), then
/// stays disabled until the level enables it again. Its glow prompts the next pull or push.
/// </summary>
public class MirrorSwitchController : MonoBehaviour {

	public delegate void SwitchClickedEvent(bool isSwitchOn);
	public event SwitchClickedEvent OnSwitchClicked;

	/// <summary>The lever's clip: "on" and "off" ranges.</summary>
	[SerializeField]
	private EntityAnimationController _lever;

	[SerializeField]
	private GameObject _glow;

	private bool _isOn;

	public bool IsEnabled { get; set; }

	public void PromptToSwitch() {
		Glow(!_isOn);
	}

	public void PromptToReset() {
		Glow(_isOn);
	}

	public void RemoveHighlight() {
		_glow.SetActive(false);
	}

	private void Glow(bool glow) {
		if(glow) {
			MirrorSoundController.PlayLeverGlow();
		}
		_glow.SetActive(glow);
	}

	private void OnMouseDown() {
		if(!IsEnabled || DataManager.Instance.GameIsPaused) {
			return;
		}
		IsEnabled = false;
		RemoveHighlight();
		_isOn = !_isOn;
		if(_isOn) {
			MirrorSoundController.PlayLeverPull();
		} else {
			MirrorSoundController.PlayLeverPush();
		}
		string label = _isOn ? "on" : "off";
		_lever.GoToAndPlay(label, label + "_end");
		if(OnSwitchClicked != null) {
			OnSwitchClicked(_isOn);
		}
	}
}
