/*
 * Shows the startup splash, fades the first image out, waits for the remaining splash time and
 * then loads the main scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class SplashController : MonoBehaviour
{
	#region Constants
	
	private const float SPLASH1_DURATION = 0.5f;
	private const float SPLASH2_DURATION = 2.0f;
	private const float FADE_DURATION = 0.5f;
	
	#endregion 
	
	#region Serialized Fields 
	
	//Indicates whether or not the build uses multiple binaries.
	[SerializeField]
	private bool _isSplitBinary;
	
	#endregion
	
	#region Member Variables
	
	//References to the objects in the splash.
	[SerializeField]
	private GameObject _splash1;
	
	#endregion
	
	IEnumerator Start()
	{
		yield return new WaitForSeconds(SPLASH1_DURATION);
		iTween.FadeTo(_splash1, iTween.Hash("alpha", 0.0f, "duration", FADE_DURATION));
		
		// Covers the 0.5 s fade plus the 2 s splash, 2.5 s in total.
		yield return new WaitForSeconds(SPLASH2_DURATION + FADE_DURATION);
		
		if(_isSplitBinary)
		{
			// Split builds poll every frame until the data path contains .obb, so loading waits
			// for it.
			while(!Application.dataPath.Contains(".obb"))
			{
				yield return null;
			}
		}
		SceneManager.LoadScene("MainScene");
	}
}
