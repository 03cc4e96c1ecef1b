using System.Collections;
using UnityEngine;

/// <summary>
/// A stone tile of the Stone Rise grid, set in the scene at its grid position (column, row) with
/// the location ID that the research log gives it. Its drop target takes the dragged Zoombinis.
/// </summary>
public class StoneRiseTile : MonoBehaviour {

	private const float REJECT_FLASH_SECONDS = 0.5f;

	[SerializeField]
	private int _column;
	[SerializeField]
	private int _row;
	[SerializeField]
	private int _dataArcadeID;
	[SerializeField]
	private SpriteRenderer _top;

	public int DataArcadeID {
		get { return _dataArcadeID; }
	}

	public string DataArcadeIDString {
		get { return _dataArcadeID.ToString(); }
	}

	public Vector2 GetTilePosition() {
		return new Vector2(_column, _row);
	}

	/// <summary>The stone flashes red.</summary>
	public void PlayTileRejectAnimation() {
		StartCoroutine(FlashReject());
	}

	/// <summary>The stone rises by height over the time given.</summary>
	public void Raise(float height, float time) {
		iTween.MoveTo(gameObject, iTween.Hash("position", transform.position + new Vector3(0.0f, height, 0.0f), "time", time));
	}

	private IEnumerator FlashReject() {
		_top.color = Color.red;
		yield return new WaitForSeconds(REJECT_FLASH_SECONDS);
		_top.color = Color.white;
	}
}
