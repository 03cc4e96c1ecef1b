/*
 * Shows one path image per map location, chosen by level, with an optional looping fade.
 */
using UnityEngine;
using System.Collections.Generic;

public class InterstitialLocationController : MonoBehaviour {

	[SerializeField]	Module					_correspondingModule;
	[SerializeField]	List<GameObject>		_pathImages;	// 1, 2, and 3 MUDs

	public Module CorrespondingModule { get { return _correspondingModule; } }

	void Start () {
	
	}

	#region API
	/// <summary>
	/// Level is a zero-based index: level 1 shows the second image and hides the others; an
	/// out-of-range level hides every image.
	/// </summary>
	public void SetPathLevel(int level, bool loopingFadeAnimation = false) {

		int levelIndex = 0;
		foreach(GameObject image in _pathImages) {
			if(level == levelIndex) {
				image.SetActive(true);

				if(loopingFadeAnimation) {
					SpriteFader fader = image.GetComponent<SpriteFader>();
					if(fader != null) {
						fader.StartFadeLoop(false);
					}
				}
			}
			else {
				image.SetActive(false);
			}
			levelIndex++;
		}
	}

	public void DoPathAnimation() {

	}
	#endregion

}
