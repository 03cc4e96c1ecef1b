using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The banner shown over the town once every Zoombini has arrived: four lines of text, there until
/// the player closes it. Whoever showed it destroys it on bannerHasDisappeared.
/// </summary>
public class EndGameBanner : MonoBehaviour {

	public delegate void BannerEvent();
	public event BannerEvent bannerHasAppeared;
	public event BannerEvent bannerHasDisappeared;

	[SerializeField]
	private Text _line1;
	[SerializeField]
	private Text _line2;
	[SerializeField]
	private Text _line3;
	[SerializeField]
	private Text _line4;

	public void Show(string line1, string line2, string line3, string line4) {
		_line1.text = line1;
		_line2.text = line2;
		_line3.text = line3;
		_line4.text = line4;

		gameObject.SetActive(true);
		if(bannerHasAppeared != null) {
			bannerHasAppeared();
		}
	}

	/// <summary>
	/// Wired to the banner's close button.
	/// </summary>
	public void OnClose() {
		gameObject.SetActive(false);
		if(bannerHasDisappeared != null) {
			bannerHasDisappeared();
		}
	}
}
