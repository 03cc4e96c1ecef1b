using UnityEngine;

/// <summary>
/// One lilypad of the 12x12 grid: its lily, the lily's selection glow and the flower drawn on it.
/// A click on the pad is handed to whoever subscribed (the controller wires the wand's tile click).
/// </summary>
public class ToadsTileView : MonoBehaviour {

	[SerializeField]
	private SpriteRenderer _lily;
	[SerializeField]
	private SpriteRenderer _lilyGlow;
	[SerializeField]
	private SpriteRenderer _flower;

	public event System.Action OnMouseUpAsClickCallback;

	public void SetLilySprite(Sprite sprite) {
		_lily.sprite = sprite;
	}

	public void SetLilyGlowSprite(Sprite sprite) {
		_lilyGlow.sprite = sprite;
	}

	public void SetFlowerSprite(Sprite sprite) {
		_flower.sprite = sprite;
	}

	/// <summary>
	/// Shows the glow of a pad picked with the wand.
	/// </summary>
	public void SetGlowVisible(bool isVisible) {
		_lilyGlow.enabled = isVisible;
	}

	public Vector2 GetTileWorldPosition() {
		return transform.position;
	}

	void OnMouseUpAsButton() {
		if (OnMouseUpAsClickCallback != null) {
			OnMouseUpAsClickCallback();
		}
	}
}
