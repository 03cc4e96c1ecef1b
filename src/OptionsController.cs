using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class OptionsController : MonoBehaviour {
	
	DataManager					_dm;
	[SerializeField]	Text 	_titleText;
	[SerializeField]	Button	_userButton;
	[SerializeField]	Button	_quitButton;
	[SerializeField]	Button	_creditsButtons;

	[SerializeField]	GameObject	_audioElements;
	[SerializeField]	Toggle		_sfxToggle;
	[SerializeField]	Toggle		_musicToggle;

	[SerializeField]	bool		_showLanguageElements = true;

	[SerializeField]	GameObject	_languageElements;
	[SerializeField]	Toggle		_englishToggle;
	[SerializeField]	Toggle		_spanishToggle;
	[SerializeField]	Toggle		_captionsToggle;

	[SerializeField]	GameObject	_developerElements;
	[SerializeField]	Toggle		_debugToggle;

	[SerializeField]	Text[]		_levelIndicators;

	MapController				_map;
	UserManagementController	_umc;
	DialogBoxController			_dialog;

	#region API

	public void SetParent(MapController map) {
		_map = map;

		_dm = DataManager.Instance;
		_sfxToggle.isOn = _dm.CurrentUserData.sfx;
		_musicToggle.isOn = _dm.CurrentUserData.music;

		if(_developerElements != null) {
			_developerElements.SetActive(_dm.ShowDebugContent);
		}
		if(_englishToggle != null) {
			_englishToggle.isOn = (_dm.CurrentUserData.language == Language.ENGLISH);
		}
		if(_spanishToggle != null) {
			_spanishToggle.isOn = (_dm.CurrentUserData.language == Language.SPANISH);
		}
		if(_captionsToggle != null) {
			_captionsToggle.isOn = _dm.CurrentUserData.captions;

			// this is only interactable if you have english selected. When the
			// user's language is spanish, captions are always on, so you can't toggle it.
			_captionsToggle.interactable = (_dm.CurrentUserData.language == Language.ENGLISH);
		}
		if(_debugToggle != null) {
			_debugToggle.isOn = _dm.ShowDebugContent;
		}
		if(_languageElements != null) {
			_languageElements.SetActive(_showLanguageElements);
		}

		// do not show the quit button on the map screen
		if(_quitButton != null) {
			_quitButton.gameObject.SetActive(false);
		}
	}

	public void Show() {
		this.gameObject.SetActive(true);
		UpdateScreenText();
	}
	public void Hide() {
		this.gameObject.SetActive(false);
	}
	public bool IsVisible() {
		return this.gameObject.activeSelf;
	}
	#endregion

	public void UpdateScreenText() {
		if(this.gameObject.activeSelf) {
			_titleText.text = _dm.GetGameString("Options_Title").ToUpper();
			_userButton.GetComponentInChildren<Text>().text = _dm.GetGameString("Change_User").ToUpper();

			// the quit button is only visible in certain cases
			if(_quitButton != null && _quitButton.gameObject.activeSelf) {
				_quitButton.GetComponentInChildren<Text>().text = _dm.GetGameString("Quit_Btn").ToUpper();
			}

			// disabled these elements for prototypes
			if(_creditsButtons != null && _creditsButtons.gameObject.activeSelf) {
				_creditsButtons.GetComponentInChildren<Text>().text = _dm.GetGameString("Credits").ToLower();
			}

			_sfxToggle.GetComponentInChildren<Text>().text = _dm.GetGameString("Options_SFX");
			_musicToggle.GetComponentInChildren<Text>().text = _dm.GetGameString("Options_Music");

			if(_languageElements != null && _showLanguageElements) {
				_englishToggle.GetComponentInChildren<Text>().text = _dm.GetGameString("Options_Lang_English");
				_spanishToggle.GetComponentInChildren<Text>().text = _dm.GetGameString("Options_Lang_Spanish");
				
				_captionsToggle.GetComponentInChildren<Text>().text = _dm.GetGameString("Options_Captions");
			}
		}
	}

	#region UserButton

	public void OnChangeUser() {
		// save current data just so we know which student log was the last to be open
		_dm.SaveCurrentUserData();

		// show the login menu
		UserManagementMode mode = UserManagementMode.LOAD;
		_umc = HUDController.Instance.ShowUserManagement(mode);
		_umc.newUserCreated += OnNewUserCreated;
		_umc.userSelected += OnUserSelected;
		_umc.userCancelled += OnUserCancelled;
		_umc.userDeleted += OnUserDeleted;

		_umc.viewIntro += OnViewIntro;
		_umc.practiceUserSelected += OnPracticeUserSelected;
	}

	void CleanUpUserManagement() {
		// clean up
		if(_umc != null) {
			_umc.newUserCreated -= OnNewUserCreated;
			_umc.userSelected -= OnUserSelected;
			_umc.userCancelled -= OnUserCancelled;
			_umc.userDeleted -= OnUserDeleted;

			_umc.viewIntro -= OnViewIntro;
			_umc.practiceUserSelected -= OnPracticeUserSelected;

			_umc = null;
		}
	}

	void OnNewUserCreated() {
		HUDController.Instance.HideUserManagement();
		CleanUpUserManagement();
		LogGameSessionStart();

		// log out the current user (since current student data is saved to disk) and re-create the
		// app to start a new user's journey.
		MainController.Instance.LoadModule(Module.ZoombiniIsle);
	}

	void OnPracticeUserSelected() {
		// close the login screen
		HUDController.Instance.HideUserManagement();
		CleanUpUserManagement();

		// lose the data saved for the student log in
		_dm.CurrentPuzzleMode = PuzzleMode.PRACTICE;
		LogGameSessionStart();
		MainController.Instance.LoadModule(Module.Map);

	}

	void OnUserSelected() {
		// close up the user management logic, the login dialog and immediately move on to the map.
		// logging out the current student means they will lose the previous saved state. The log in
		// process automatically loads the new data into the data manager.
		HUDController.Instance.HideUserManagement();
		CleanUpUserManagement();
		LogGameSessionStart();

		Module startupModule = _dm.GetStartupModuleForCurrentUser();
		MainController.Instance.LoadModule(startupModule);
	}

	void OnUserDeleted(string deletedName) {
		// handled in user management script
	}

	void OnUserCancelled() {
		// close the login screen
		HUDController.Instance.HideUserManagement();
		CleanUpUserManagement();
	}

	void LogGameSessionStart() {
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData["practiceMode"] = (_dm.CurrentUserData.currentPuzzleMode == PuzzleMode.PRACTICE)? "1" : "0";

		MainController.Instance.DataArcadeLog(ZMBLogEventType.GAME_SESSION_START, eventData);
	}

	void OnViewIntro() {
		_dm.moduleAfterIntro = Module.Map;
		MainController.Instance.PlayIntro();
	}

	#endregion

	public void OnResetUserDataTapped() {
		_dm.ResetCurrentUserData();
		_map.UpdateButtonStates();
	}

	public void OnPrintUserDataTapped() {
		_dm.PrintCurrentUserData();
	}

	#region Toggles
	public void OnSFXToggle(bool value) {
		if(_dm != null) {
			_dm.SetSFX(value);
		}
	}
	public void OnMusicToggle(bool value) {
		if(_dm != null) {
			_dm.SetMusic(value);
		}
	}

	public delegate void LanguageChanged();
	public event LanguageChanged languageChanged;
	public void OnLanguageToggle(BaseEventData e) {
		Toggle toggle = e.selectedObject.GetComponent<Toggle>();

		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.CHANGE_LANGUAGE, null);
		if(toggle == _englishToggle) {
			if(_dm.CurrentUserData.language != Language.ENGLISH) {
				logData.eventData["previousLanguage"] = _dm.CurrentUserData.language.ToString();
				logData.eventData["currentLanguage"] = Language.ENGLISH.ToString();
				MainController.Instance.DataArcadeLog(logData);
			}
			_dm.CurrentUserData.language = Language.ENGLISH;

			// captions always go off if you switch to English
			OnCaptionsToggle(false);
			_captionsToggle.isOn = false;
			_captionsToggle.interactable = true;
		}
		else {
			if(_dm.CurrentUserData.language != Language.SPANISH) {
				logData.eventData["previousLanguage"] = _dm.CurrentUserData.language.ToString();
				logData.eventData["currentLanguage"] = Language.SPANISH.ToString();
				MainController.Instance.DataArcadeLog(logData);
			}
			_dm.CurrentUserData.language = Language.SPANISH;

			// captions are forced (and can't be turned off) if you switch to Spanish
			OnCaptionsToggle(true);
			_captionsToggle.isOn = true;
			_captionsToggle.interactable = false;
		}

		_dm.SaveCurrentUserData();
		UpdateScreenText();
		if(languageChanged != null) {
			languageChanged();
		}
	}

	public void OnCaptionsToggle(bool value) {
		if(_dm != null) {
			_dm.SetCaptions(value);
		}
	}

	public void OnDebugToggle(bool value) {
		if(_dm != null) {
			_dm.SetDebugStatus(value);
		}
	}
	#endregion

	#region Dev/Cheat stuff
	public void VisitAll() {
		_map.CheatVisitAll();
		_map.UpdateButtonStates();
	}

	public void AddSixeenShelterRock() {
		AddSixteen(Module.ShelterRock);
	}
	public void AddSixteenShadeTree() {
		AddSixteen(Module.ShadeTree);
	}
	public void AddSixteenZoombiniville() {
		TravelParty party = new TravelParty();
		List<Zoombini> newZoombinis = Zoombini.GenerateRandomSet(16, null);

		foreach(Zoombini newZoombini in newZoombinis) {
			int newZoombiniId = _dm.CurrentUserData.createdZoombinis.AddNewZoombini(newZoombini);
			party.AddToParty(newZoombiniId);
		}
		
		_dm.CurrentUserData.zoombinivilleState.AddNewParty(party);

		_map.UpdateButtonStates();
	}

	void AddSixteen(Module whichCampsite) {
		TravelParty party = _dm.CurrentUserData.shelterRockParty;
		if(whichCampsite == Module.ShadeTree) {
			party = _dm.CurrentUserData.shadeTreeParty;
		}

		List<Zoombini> newZoombinis = Zoombini.GenerateRandomSet(16, null);

		foreach(Zoombini newZoombini in newZoombinis) {
			int newZoombiniId = _dm.CurrentUserData.createdZoombinis.AddNewZoombini(newZoombini);
			party.AddToParty(newZoombiniId);
		}
		
		_map.UpdateButtonStates();
	}

	public void ShowLog() {
		_map.OnLogButton();
	}
	#endregion

	#region path level stuff
	public delegate void LevelsChanged();
	public event LevelsChanged levelsChanged;

	public void ChangePathLevel(int path) {
		_dm.CurrentUserData.pathLevels.CheatIncrementPathLevel(path);
		UpdatePathLevels();

		if(levelsChanged != null) {
			levelsChanged();
		}
	}

	public void UpdatePathLevels() {
		for(int i = 0; i < _levelIndicators.Length; i++) {
			Text indicator = _levelIndicators[i];
			if(indicator != null && indicator.gameObject.activeSelf) {
				_levelIndicators[i].text = _dm.CurrentUserData.pathLevels.GetLevelForPath(i).ToString();
			}
		}
	}
	#endregion

	public void OnDismiss() {
		MainController.Instance.PlayUIClick();
		Hide();
	}

	#region Quit button
	public void OnQuitButton() {
		List<string> buttons = new List<string>() {
			DataManager.Instance.GetGameString("Yes_Btn"),
			DataManager.Instance.GetGameString("No_Btn")
		};

		_dialog = HUDController.Instance.ShowDialog(DataManager.Instance.GetGameString("Quit_Confirm"), buttons);
		_dialog.dialogBoxButtonEvent += OnQuitConfirm;
	}

	void OnQuitConfirm(int buttonIndex) {
		_dialog.dialogBoxButtonEvent -= OnQuitConfirm;
		_dialog = null;

		HUDController.Instance.HideDialog();

		// first button is OK, quit; second button is cancel, do nothing
		if(buttonIndex == 0) {
			#if UNITY_STANDALONE
				Application.Quit();
			#endif
		}
	}
	#endregion

}
