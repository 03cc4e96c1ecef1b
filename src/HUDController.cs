/*
 * Drives the single in-game HUD: picks the button group for the HUD type, keeps help, map and
 * arrow states across group switches, and relays button presses as events. It opens and closes the
 * dialog, help box and user-management panels, pausing through Time.timeScale while they are open.
 * It also shows captions and the active zoombini's name. Achievements show one at a time, and
 * extras wait in a queue that advances when a popup finishes or the HUD is shown.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;

public class HUDController : MonoBehaviour
{
	public delegate void HUDEvent();
	public event HUDEvent onHelpButton;
	public event HUDEvent onMapButton;
	public event HUDEvent onArrowButton;
	public event HUDEvent onSkipButton;

	private HUDButtonGroup 		_activeButtonGroup;

	[SerializeField]
	private List<HUDButtonGroup> _buttonGroups;

	[SerializeField]
	private Image 				_activeZoombiniName;

	[SerializeField]
	private DialogBoxController _dialogBox;

	[SerializeField]
	private HelpBoxController 	_helpBox;

	[SerializeField]
	private AchievementPopup 	_achievementPopup;
	private List<Achievement> 	_achievementQueue;

	[SerializeField]
	private UserManagementController _userManagement;

	[SerializeField]
	private ClosedCaptioningController _closedCaptioning;

	/// <summary>
	/// Cached button states, applied whenever ShowHUD activates a group and updated even while no
	/// group is active.
	/// </summary>
	private bool _helpVisible 			= true;
	private bool _helpEnabled 			= true;
	private bool _mapEnabled 			= true;
	private bool _arrowEnabled 			= true;

	private static HUDController _instance;
	public static HUDController Instance
	{
		get { return _instance; }
	}

	void Awake()
	{
		// The instance is set even when MainController is missing; in that case this object is
		// destroyed and MainScene replaces the current scene.
		_instance = this;

		if (MainController.Instance == null)
		{
			Destroy(this.gameObject);
			SceneManager.LoadScene("MainScene", LoadSceneMode.Single);
		}
		else
		{
			HideHUD();		
			_activeZoombiniName.gameObject.SetActive(false);
			HideDialog();		
			HideHelp();
			HideClosedCaptioning();
			HideUserManagement();
			HideAchievementPopup();
			// Each finished popup now pulls the next queued achievement.
			_achievementPopup.achievementPopupComplete += AchievementPopupComplete;	
		}


	}

	public void ShowHUD(HUD_TYPE type = HUD_TYPE.DEFAULT, bool showSkip = false)
	{
		this.gameObject.SetActive(true);

		foreach (HUDButtonGroup bg in _buttonGroups)
		{
			if (bg.type == type)
			{
				bg.gameObject.SetActive(true);
				_activeButtonGroup = bg;

				_activeButtonGroup.ShowHelp(_helpVisible);
				_activeButtonGroup.EnableHelp(_helpEnabled);
				_activeButtonGroup.EnableMap(_mapEnabled);
				_activeButtonGroup.EnableArrow(_arrowEnabled);
				// Skip visibility is not cached; each ShowHUD call sets it from its argument,
				// hidden by default.
				_activeButtonGroup.ShowSkip(showSkip);
			}
			else
			{
				bg.gameObject.SetActive(false);
			}
		}

		// Showing the HUD releases one achievement queued while it was inactive.
		ProcessNextAchievementInQueue();
	}

	public void HideHUD()
	{
		HideAchievementPopup();

		this.gameObject.SetActive(false);
		_activeButtonGroup = null;
	}

	public void ShowHelp(bool show)
	{
		_helpVisible = show;
		if(_activeButtonGroup != null)
		{
			_activeButtonGroup.ShowHelp(show);
		}
	}

	public void EnableHelp(bool enabled)
	{
		_helpEnabled = enabled;
		if(_activeButtonGroup != null)
		{
			_activeButtonGroup.EnableHelp(enabled);            
		}
	}

	public void EnableMap(bool enabled)
	{
		_mapEnabled = enabled;

		if(_activeButtonGroup != null)
		{
			_activeButtonGroup.EnableMap(enabled);            
		}
	}

	public void EnableArrow(bool enabled)
	{
		_arrowEnabled = enabled;

		if(_activeButtonGroup != null)
		{
			_activeButtonGroup.EnableArrow(enabled);            
		}
	}

	public void ShowActiveZoombiniName(int id)
	{
		Zoombini z = DataManager.Instance.CurrentUserData.createdZoombinis.GetZoombiniByID(id);

		ShowActiveZoombiniName(z);
	}

	public void ShowActiveZoombiniName(Zoombini z)
	{
		// Names are shown only in journey mode and while the HUD is active; a null zombini
		// does nothing.
		if(z != null && DataManager.Instance.CurrentPuzzleMode == PuzzleMode.JOURNEY && this.gameObject.activeInHierarchy)
		{
			string puzzleName = DataManager.Instance.names.GetNameByIndex(z.name_id);

			_activeZoombiniName.gameObject.SetActive(true);
			_activeZoombiniName.GetComponentInChildren<Text>().text = puzzleName;
		}
	}

	public void HideActiveZoombiniName()
	{
		_activeZoombiniName.gameObject.SetActive(false);
	}

	public DialogBoxController ShowDialog(string messageText, List<string> buttonText)
	{
		_dialogBox.gameObject.SetActive(true);
		_dialogBox.SetText(messageText, buttonText);

		_dialogBox.previousTimescale = Time.timeScale;
		// The previous scale is stored on the dialog before pausing so HideDialog can tell whether
		// the game was already paused.
		Time.timeScale = 0;

		return _dialogBox;
	}

	public void HideDialog()
	{
		// Resumes at a scale of 1 only if the game is paused now and was not paused when the
		// dialog opened; a dialog opened during a pause leaves the pause in place.
		if(Time.timeScale == 0 && _dialogBox.previousTimescale != 0)
		{
			Time.timeScale = 1;
		}

		_dialogBox.gameObject.SetActive(false);
	}

	public HelpBoxController ShowHelp(string header, string messageText, List<string> buttonText, bool showLevel = true)
	{
		_helpBox.gameObject.SetActive(true);
		_helpBox.SetText(messageText, buttonText);
		_helpBox.SetHeader(header);
		if(showLevel)
		{
			// For example, level 2 looks up the key Level_2 and shows its string in upper case.
			string levelKey = string.Format("Level_{0}", DataManager.Instance.CurrentPuzzleLevel);
			_helpBox.SetLevel(DataManager.Instance.GetGameString(levelKey).ToUpper());
		}
		else
		{
			_helpBox.SetLevel(string.Empty);
		}

		_helpBox.previousTimescale = Time.timeScale;
		Time.timeScale = 0;

		return _helpBox;
	}

	public void HideHelp()
	{
		if(Time.timeScale == 0 && _helpBox.previousTimescale != 0)
		{
			Time.timeScale = 1;
		}

		_helpBox.gameObject.SetActive(false);
	}

	public bool IsHelpVisible()
	{
		return _helpBox.gameObject.activeSelf;
	}

	// queues the next achievement to show,
	// shows the achievement when the queue is empty
	public void ShowAchievementPopup(Achievement a)
	{
		// A popup shows at once only when the HUD is active and no popup is showing; otherwise it
		// joins the end of the queue.
		if (this.gameObject.activeSelf && !_achievementPopup.gameObject.activeSelf)
		{
			_achievementPopup.Show(a, DataManager.Instance.CurrentUserData.language);
		}
		else
		{
			if (_achievementQueue == null)
			{
				_achievementQueue = new List<Achievement>();
			}
			_achievementQueue.Add(a);
		}
	}

	// if there is an achievement in the queue, display it
	// removes the achievement from the queue
	private void ProcessNextAchievementInQueue()
	{
		// Takes one achievement from the front; if a popup is still up or the HUD is inactive,
		// ShowAchievementPopup puts it back at the end, so a queue of A then B becomes B then A.
		if (_achievementQueue != null && _achievementQueue.Count > 0)
		{
			Achievement a = _achievementQueue[0];
			_achievementQueue.RemoveAt(0);
			ShowAchievementPopup(a);
		}
	}
	
	private void AchievementPopupComplete()
	{
		ProcessNextAchievementInQueue();
	}

	public void HideAchievementPopup()
	{
		// Only a popup that is active and on screen is hidden, which stops its sequence without
		// raising the completion event.
		if (_achievementPopup.gameObject.activeSelf && _achievementPopup.IsOnscreen)
		{
			_achievementPopup.Hide();
		}
	}

	public void ShowClosedCaptioningWithString(string s)
	{
		_closedCaptioning.gameObject.SetActive(true);
		_closedCaptioning.DisplayString(s);    
	}

	public void HideClosedCaptioning()
	{
		if(_closedCaptioning != null)
		{
			_closedCaptioning.gameObject.SetActive(false);            
		}
	}

	public void MoveCaptioningToTop()
	{
		_closedCaptioning.DisplayOnTop();
	}

	public void ReturnCaptioningToBack()
	{
		_closedCaptioning.ReturnToDefaultSortOrder();
	}

	// shows the user management UI
	public UserManagementController ShowUserManagement(UserManagementMode mode)
	{
		// IMPORTANT: we set timescale to zero here because we need a hook to guarantee that
		// the game will be paused
		Time.timeScale = 0;

		_userManagement.Show(mode);

		return _userManagement;
	}

	public void HideUserManagement()
	{
		// Unlike HideDialog and HideHelp, this resumes at 1 whenever the game is paused, without
		// checking the earlier scale; Awake's call to it also unpauses a paused game.
		if(Time.timeScale == 0)
		{
			Time.timeScale = 1;
		}

		_userManagement.Hide();
	}

	public void OnHelp()
	{
		if(onHelpButton != null)
		{
			onHelpButton();
		}
	}

	public void OnMap()
	{
		if(onMapButton != null)
		{
			onMapButton();
		}
	}

	public void OnArrow()
	{
		if(onArrowButton != null)
		{
			onArrowButton();
		}
	}

	public void OnSkip()
	{
		if(onSkipButton != null)
		{
			onSkipButton();
		}
	}
}
