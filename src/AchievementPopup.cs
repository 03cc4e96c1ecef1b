/*
 * Slides an achievement banner up from below its resting position and holds it there. It then
 * slides it back down, deactivates itself and raises achievementPopupComplete. Show starts the
 * timed coroutine and Hide cuts it short; HUDController uses the completion event to show its next
 * queued achievement.
 */
using UnityEngine;
using System.Collections;

public class AchievementPopup : MonoBehaviour
{
	public delegate void AchievementPopupComplete();
	public event AchievementPopupComplete achievementPopupComplete;

	private float			_offscreenY;
	private float			_onscreenY;
	private bool			_isOnscreen;

	public bool IsOnscreen
	{
		get { return _isOnscreen; }
	}

	void Awake()
	{
		// The position at Awake is the resting spot, and the offscreen spot is 180 units below it.
		_onscreenY = this.gameObject.transform.position.y;
		_offscreenY = _onscreenY - 180; // enough to go off the last line when there are 3 lines of achievement

		_isOnscreen = false;
	}

	public void Show(Achievement a, Language lang)
	{
		this.gameObject.SetActive(true);
		SingleAchievementController controller = this.gameObject.GetComponent<SingleAchievementController>();
		controller.DisplayAchievement( a, lang);

		_isOnscreen = true;

		this.StartCoroutine("AchievementPopupSequence");	
	}

	public void Hide()
	{
		// Stopping by name works because Show started the coroutine by name; Hide raises no
		// completion event.
		this.StopCoroutine("AchievementPopupSequence");
		iTween.Stop(this.gameObject);
		_isOnscreen = false;
		this.gameObject.SetActive(false);
	}

	IEnumerator AchievementPopupSequence()
	{
		Vector3 pos = this.gameObject.transform.position;
		pos.y = _offscreenY;
		this.gameObject.transform.position = pos;

		// WaitForSeconds uses scaled time, so the 8.2 seconds of waits (0.5 + 7 + 0.7) stall while
		// Time.timeScale is 0.
		yield return new WaitForSeconds(0.5f);

		iTween.MoveTo(this.gameObject, iTween.Hash("name", "appear", "y", _onscreenY, "time", 0.4f, "easeType", iTween.EaseType.easeOutExpo));
		yield return new WaitForSeconds(7.0f);

		// move the popup back off screen
		iTween.MoveTo(this.gameObject, iTween.Hash("name", "disappear", "y", _offscreenY, "time", 0.3f, "easeType", iTween.EaseType.linear));
		yield return new WaitForSeconds(0.7f);
		_isOnscreen = false;
		this.gameObject.SetActive(false);

		if (achievementPopupComplete != null)
		{
			achievementPopupComplete();
		}
	}
}
