/*
 * Hides all loading images, then optionally shows one picked at random; the list needs at least
 * four entries.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LoadingScreen : MonoBehaviour {

	[SerializeField]
	List<Image> _images;

	void Start() {
		HideAllImages();
	}

	public void ShowLoadingImages(bool show) {
		HideAllImages();
		if (show) {
			int index = Random.Range(0, 3);

			// Integer Range excludes its maximum, so image 3 shows on a 1-in-100 roll, otherwise
			// image 0, 1 or 2.
			bool showZbm = Random.Range(0, 100) == 0 ? true : false;
			if (showZbm) {
				index = 3;
			}

			Image img = _images[index];
			img.gameObject.SetActive(true);
		}
	}

	void HideAllImages() {
		foreach (Image img in _images) {
			img.gameObject.SetActive(false);
		}
	}

}
