/*
 * Runs the game shell as one persistent object. It loads the HUD scene once, then swaps gameplay
 * scenes additively through LoadModuleAsync, which shows a loading screen, tears down the previous
 * module and picks the HUD layout for the new one. Module controllers register themselves as
 * ActiveModule and report back through ModuleReadyToDisplay. The loading screen hides only once
 * both that call and the load itself have finished. HUD buttons, focus and quit, and Data Arcade
 * monitor callbacks all feed DataArcadeLog, which stamps each event with a level string and a
 * puzzle time and holds events back while a pause or error dialog is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MainController : MonoBehaviour {

	/// <summary>
	/// Set in Awake; the latest Awake wins, and other scripts reach the controller only through
	/// Instance.
	/// </summary>
	private static MainController _instance;
	public static MainController Instance { get { return _instance; } }

	[SerializeField]
	private LoadingScreen _loadingScreen;
	/// <summary>
	/// Two-sided handshake: pleaseHide is set when the module reports ready before the load
	/// finishes, okayToHide when the load finishes first. Whichever side comes second hides the
	/// loading screen, and ShowLoadingScreen resets both.
	/// </summary>
	private bool pleaseHideLoadingScreen;
	private bool okayToHideLoadingScreen;

	[SerializeField]
	private DataArcadeInactivityPanel _inactivity;

	/// <summary>
	/// DontDestroyOnLoad keeps this controller and its coroutines alive across scene changes; the
	/// inactivity panel starts hidden.
	/// </summary>
	private void Awake() {
		_instance = this;
		DontDestroyOnLoad(this.gameObject);
		Application.targetFrameRate = 30;
		SoundManager.MAX_ACTIVE = 4;
		_inactivity.Hide(string.Empty);
	}

	/// <summary>
	/// Set by the module itself through ModuleControllerBase.CheckForMainScene, and cleared in
	/// UnloadActiveModule.
	/// </summary>
	private ModuleControllerBase _activeModule;

	public ModuleControllerBase ActiveModule {
		get { return _activeModule; }
		set { _activeModule = value; }
	}

	/// <summary>
	/// True from the start of LoadModuleAsync until the new scene and HUD are set up; load requests
	/// made meanwhile are dropped, and Data Arcade error handling waits while it is set.
	/// </summary>
	private bool _moduleIsLoading;
	
	public bool ModuleIsLoading {
		get { return _moduleIsLoading; }
	}

	public UnityEngine.Camera ModuleCamera {
		get { return _activeModule.moduleCamera; }
	}

	private void Start() {

		LoadHUD();

	}

	/// <summary>
	/// Losing focus saves the current user when there is one and logs PAUSE_GAME, which
	/// DataArcadeLog treats as the start of a pause. Regaining focus waits for the end of the frame
	/// before logging RESUME_GAME, which ends the pause and flushes the events buffered meanwhile.
	/// </summary>
	private IEnumerator OnApplicationFocus(bool focusStatus) {

		if(!focusStatus) {

			if(DataManager.Instance != null && DataManager.Instance.CurrentUserData != null) {

				DataManager.Instance.SaveCurrentUserData();

			}

			ZMBLogData pauseData = new ZMBLogData(ZMBLogEventType.PAUSE_GAME);
			DataArcadeLog(pauseData);

			yield return new WaitForEndOfFrame();

		} else {

			yield return new WaitForEndOfFrame();

			ZMBLogData resumeData = new ZMBLogData(ZMBLogEventType.RESUME_GAME);
			DataArcadeLog(resumeData);

		}

	}

	/// <summary>
	/// Saves, lets the active module log where the player quit with appQuit set, then ends the Data
	/// Arcade session.
	/// </summary>
	private void OnApplicationQuit () {

		//save data
		if(DataManager.Instance != null && DataManager.Instance.CurrentUserData != null) {

			DataManager.Instance.SaveCurrentUserData();

		}

		//log location quit
		if(DataManager.Instance.CurrentUserData != null) {

			_activeModule.LogLocationQuit(true);

		}

		//log session end
		ZMBLogData sessionEndData = new ZMBLogData(ZMBLogEventType.GAME_SESSION_END);
		DataArcadeLog(sessionEndData);

	}

	/// <summary>
	/// Only a pause saves; the logging for focus changes happens in OnApplicationFocus.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus) {

		if(pauseStatus) {

			if(DataManager.Instance != null && DataManager.Instance.CurrentUserData != null) {

				DataManager.Instance.SaveCurrentUserData();

			}

		}

	}

	//handles HUD
	
	private void LoadHUD() {

		StartCoroutine(LoadHUDAsync());

	}

	/// <summary>
	/// The HUD scene is loaded additively and kept for the whole run, and its button events are
	/// wired only after that load completes. A player who has already seen the intro goes straight
	/// to ZoombiniIsle.
	/// </summary>
	private IEnumerator LoadHUDAsync() {

		AsyncOperation async = SceneManager.LoadSceneAsync("HUD", LoadSceneMode.Additive);
		yield return async;

		//wire HUD events
		HUDController.Instance.onMapButton += OnMapButton;
		HUDController.Instance.onHelpButton += OnHelpButton;
		HUDController.Instance.onSkipButton += OnSkipButton;
		
		if(DataManager.Instance.HavePlayedIntro()) {

			LoadModule(Module.ZoombiniIsle);

		} else {

			PlayIntro();

		}

	}

	/// <summary>
	/// Leaving for the map takes one of three paths: straight to the map from the creator or in
	/// practice mode; straight to the map with the journey path reset, for rest stops and
	/// Zoombiniville; or a confirmation dialog for any other module, answered in OnMapConfirmation.
	/// </summary>
	public void OnMapButton() {

		ZMBLogData mapButtonData = new ZMBLogData(ZMBLogEventType.SELECT_MAP);
		DataArcadeLog(mapButtonData);

		//go back to map from creator and cliffs without a dialog
		if(_activeModule is CreatorController) {

			LogMapButtonEvents();
			LoadModule(Module.Map);
			// LoadModule only starts a coroutine, so the party is sent back before the map scene
			// actually loads.
			DataManager.Instance.SendCurrentPartyBack();

			//go back to map from puzzle in practice mode without a dialog
		} else if(DataManager.Instance.CurrentPuzzleMode == PuzzleMode.PRACTICE) {

			LogMapButtonEvents();
			LoadModule(Module.Map);

			//go back to map from rest stop without dialog
		} else if (_activeModule is RestStopController || _activeModule is ZoombinivilleController) {

			//update
			LogMapButtonEvents();
			// A currentPath and currentIndexInPath of -1 mark the player as being on no path; this
			// is saved before the map loads.
			DataManager.Instance.CurrentUserData.currentPath = -1;
			DataManager.Instance.CurrentUserData.currentIndexInPath = -1;
			DataManager.Instance.SaveCurrentUserData();
			LoadModule(Module.Map);

		} else if (_activeModule is ZoombinivilleController) {

			LogMapButtonEvents();

		} else {

			//go back to map from puzzle, show dialog
			List<string> labels = new List<string>();
			labels.Add(DataManager.Instance.GetGameString("Map_Confirmation_No").ToUpper());
			labels.Add(DataManager.Instance.GetGameString("Map_Confirmation_Yes").ToUpper());
			// Button index 0 is No and 1 is Yes, matching the order the labels are added;
			// OnMapConfirmation relies on that order.
			_mapDialog = HUDController.Instance.ShowDialog(DataManager.Instance.GetGameString("Map_Confirmation").ToUpper(), labels);
			_mapDialog.dialogBoxButtonEvent += OnMapConfirmation;

			// Logging ABANDON_JOURNEY_DIALOG starts a Data Arcade pause, so later events queue
			// until OnMapConfirmation logs RESUME_GAME.
			ZMBLogData logData = new ZMBLogData(ZMBLogEventType.ABANDON_JOURNEY_DIALOG);
			DataArcadeLog(logData);
		}

		PlayUIClick();
	}

	private DialogBoxController _mapDialog;
	/// <summary>
	/// Unsubscribes first so the handler runs once per dialog. Either answer ends the pause with
	/// RESUME_GAME; only Yes sends the party back, clears the path and loads the map.
	/// </summary>
	public void OnMapConfirmation(int buttonIndex) {
		_mapDialog.dialogBoxButtonEvent -= OnMapConfirmation;
		HUDController.Instance.HideDialog();

		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.RESUME_GAME);
		DataArcadeLog(logData);

		if(buttonIndex == 0) {
			//cancel
		} else {
			LogMapButtonEvents();
			DataManager.Instance.SendCurrentPartyBack();
			DataManager.Instance.CurrentUserData.currentPath = -1;
			DataManager.Instance.CurrentUserData.currentIndexInPath = -1;
			DataManager.Instance.SaveCurrentUserData();
			LoadModule(Module.Map);
		}
		PlayUIClick();
	}

	/// <summary>
	/// Lets the active module log where the player left; appQuit stays false here.
	/// </summary>
	private void LogMapButtonEvents() {

		_activeModule.LogLocationQuit();

	}

	//HELP SCREENS

	private HelpBoxController _helpDialog;
	/// <summary>
	/// The help title is the localized scene name of the current module; SELECT_HELP starts a Data
	/// Arcade pause that OnHelpDismiss ends.
	/// </summary>
	public void OnHelpButton() {

		PlayUIClick();

		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.SELECT_HELP);
		DataArcadeLog(logData);

		string helpTitle = DataManager.Instance.GetSceneNameForModule(_currentLoadedModule);
		helpTitle = DataManager.Instance.GetGameString(helpTitle);
		
		// The tutorial option is off for ZoombiniIsle, ShelterRock, ShadeTree and Zoombiniville,
		// and on for every other module.
		bool enableTutorial = true;
		if( _currentLoadedModule == Module.ZoombiniIsle || 
		    _currentLoadedModule == Module.ShelterRock || 
		    _currentLoadedModule == Module.ShadeTree ||
		    _currentLoadedModule == Module.Zoombiniville
		    //no video for Zoombiniville
		    ) {
			enableTutorial = false;
		}
		
		List<string> labels = new List<string>();
		labels.Add(DataManager.Instance.GetGameString("OK_Btn"));

		_helpDialog = HUDController.Instance.ShowHelp(helpTitle, GetHelpText(), labels, enableTutorial);
		_helpDialog.dialogBoxButtonEvent += OnHelpDismiss;
	}

	/// <summary>
	/// Looks up the hint for the current module. ZoombiniIsle, ShelterRock and ShadeTree use level
	/// 0, while others use the current puzzle level; without a user, English is used.
	/// LoadModuleAsync also calls this to decide whether help is offered at all.
	/// </summary>
	private string GetHelpText() {

		int puzzleLevel = 0;
		switch (_currentLoadedModule) {

			case (Module.ZoombiniIsle):
			case (Module.ShelterRock):
			case (Module.ShadeTree):
				puzzleLevel = 0;
				break;
			default:
				puzzleLevel = DataManager.Instance.CurrentPuzzleLevel;
				break;
		}

		Language lang = Language.ENGLISH;
		if(DataManager.Instance.CurrentUserData != null) {
			lang = DataManager.Instance.CurrentUserData.language;
		}

		return DataManager.Instance.hints.GetHint(this._currentLoadedModule, puzzleLevel, lang);

	}

	/// <summary>
	/// The default index lets this be called without a button; logging RESUME_GAME ends the pause
	/// begun by SELECT_HELP.
	/// </summary>
	public void OnHelpDismiss(int buttonIndex = 0) {

		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.RESUME_GAME);
		DataArcadeLog(logData);

		PlayUIClick();
		HideHelpContent();
	}

	/// <summary>
	/// Also called after logout and abort, when no help may be open; the null check covers a dialog
	/// that was never shown.
	/// </summary>
	private void HideHelpContent() {

		if(this._helpDialog != null) {
			this._helpDialog.dialogBoxButtonEvent -= OnHelpDismiss;
		}

		HUDController.Instance.HideHelp();
	}
	
	//DATA VIEWER

	public void OnSkipButton() {

		// Logs a PUZZLE_EXIT as if the whole current party crossed, with none left behind or
		// ejected, then finishes the puzzle. The creator and rest stops are left alone.
		if(!(_activeModule is CreatorController) && !(_activeModule is RestStopController)) {

			ZMBLogData logData = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
			logData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
			logData.eventData["numZoombinisDeparting"] = DataManager.Instance.CurrentUserData.currentParty.CountParty().ToString();
			logData.eventData["leftBehindCount"] = "0";
			logData.eventData["ejectedCount"] = "0";
			MainController.Instance.DataArcadeLog(logData);

			DataManager.Instance.PuzzleDone();
		}
		
	}

	//LOADING MODULES

	public void LoadModule(Module module) {
		
		// Returns at once; a request made while another load is running is ignored rather than
		// queued.
		StartCoroutine(LoadModuleAsync(module));
		
	}

	/// <summary>
	/// _lastLoadedModule holds the previous module once a load completes and tells practice visits
	/// from journey visits. _currentLoadedModule is the module being or last loaded, and it drives
	/// help, logging levels and unloading.
	/// </summary>
	private Module _lastLoadedModule;
	private Module _currentLoadedModule;
	private IEnumerator LoadModuleAsync(Module module) {
		
		if(_moduleIsLoading) {
			yield break;
		}
		
		_moduleIsLoading = true;

		// Resets the loading-screen handshake first, so flags left from the previous load cannot
		// hide the new screen early.
		ShowLoadingScreen();

		//clear stray text
		DebugText.Instance.ClearText();

		//time for camera animations to load
		yield return null;
		
		// Must run before _currentLoadedModule is overwritten below, because UnloadActiveModule
		// unloads the scene named for its current value.
		yield return StartCoroutine(UnloadActiveModule());

		DataManager dm = DataManager.Instance;
		_currentLoadedModule = module;
		string sceneName = dm.GetSceneNameForModule(module);

		//load scene
		if(sceneName != string.Empty) {
			AsyncOperation async = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
			yield return async;
		}

		//show HUD
		if(	module == Module.Map || 
		    module == Module.MapInterstitial || 
		    module == Module.CliffScene || 
		    module == Module.RoadToZoombiniville ||
		    module == Module.Intro
		    ) {

			HUDController.Instance.ShowHUD(HUD_TYPE.NO_BUTTONS, false);

		} else if(module == Module.ShelterRock || module == Module.ShadeTree || module == Module.Zoombiniville) {

			HUDController.Instance.ShowHUD(HUD_TYPE.MAP_ONLY, false);
			HUDController.Instance.EnableMap(true);
			HUDController.Instance.EnableHelp(true);

		} else {

			// Skip appears only with debug content on, in journey mode, and never on ZoombiniIsle.
			bool showSkip = DataManager.Instance.ShowDebugContent && module != Module.ZoombiniIsle && DataManager.Instance.CurrentPuzzleMode == PuzzleMode.JOURNEY;

			HUD_TYPE type = HUD_TYPE.DEFAULT;
			// Example: HotelDimensia at CurrentPuzzleLevel 3 uses the horizontal layout; levels 0
			// to 2 keep the default.
			if(module == Module.HotelDimensia && dm.CurrentPuzzleLevel == 3) {
				type = HUD_TYPE.HORIZONTAL;
			}

			HUDController.Instance.ShowHUD(type, showSkip);
			HUDController.Instance.EnableMap(true);

			// Help is shown and enabled only when a hint exists for this module and level.
			bool help = GetHelpText() != string.Empty;
			HUDController.Instance.ShowHelp(help);
			HUDController.Instance.EnableHelp(help);

		}

		//update analytics
		if(module == Module.ShelterRock || module == Module.ShadeTree) {

			if(_lastLoadedModule == Module.Map) {

				dm.CurrentUserData.visitedModules.IncrementModuleVisitCount(module, dm.CurrentPuzzleLevel, PuzzleMode.PRACTICE);

			} else {

				dm.CurrentUserData.visitedModules.IncrementModuleVisitCount(module, dm.CurrentPuzzleLevel, PuzzleMode.JOURNEY);

			}

		} else if(dm.CurrentUserData != null) {

			dm.CurrentUserData.visitedModules.IncrementModuleVisitCount(module, dm.CurrentPuzzleLevel, dm.CurrentUserData.currentPuzzleMode);

		}

		//hide loading screen
		if(pleaseHideLoadingScreen) {
			HideLoadingScreen();
		} else {
			okayToHideLoadingScreen = true;
		}

		// Cleared only after everything above, so an error raised during the load is held until
		// here.
		_moduleIsLoading = false;
		_lastLoadedModule = module;

		AmbientSoundController.Instance.BeginForModule(module);

		// An error that arrived mid-load is shown now that loading is over.
		if(_dataArcadeErrorWaitingToAppear) {
			OnDataArcadeErrorAppeared();
		}
	}

	/// <summary>
	/// Each module calls this from PostStart once it is ready to be seen.
	/// </summary>
	public void ModuleReadyToDisplay() {

		//hide loading screen
		if(okayToHideLoadingScreen) {
			HideLoadingScreen();
		} else {
			pleaseHideLoadingScreen = true;
		}

		if(DataManager.Instance.CurrentUserData != null) {
			MusicController.Instance.PlayMusic(_currentLoadedModule, DataManager.Instance.CurrentPuzzleLevel);
		}

	}

	/// <summary>
	/// Stops audio, destroys the module and unloads its scene, resets the HUD, then frees the sound
	/// cache, unused assets, movie-clip caches and managed memory before the next scene loads.
	/// </summary>
	private IEnumerator UnloadActiveModule() {

		AmbientSoundController.Instance.StopModule();
		MusicController.Instance.StopMusic();

		if(_activeModule != null) {
			_activeModule.DestroyThisModule();
			_activeModule = null;

			// The scene name comes from _currentLoadedModule, which still names the outgoing
			// module at this point.
			SceneManager.UnloadScene(DataManager.Instance.GetSceneNameForModule(_currentLoadedModule));
		}

		if(HUDController.Instance != null) {
			HUDController.Instance.EnableArrow(false);
			HUDController.Instance.EnableHelp(false);
			HUDController.Instance.EnableMap(false);
			HUDController.Instance.HideHUD();
			HUDController.Instance.HideUserManagement();
		}

		SecondaryAudioController.StopAll(false);

		yield return new WaitForSeconds(0.25f);
		
		SoundManager.instance.clearCache();

		AsyncOperation asyncUnload = Resources.UnloadUnusedAssets();
		yield return asyncUnload;

		pumpkin.swf.MovieClipPlayer.clearContextCache(true);

		System.GC.Collect();

	}

	private void ShowLoadingScreen() {
		_loadingScreen.gameObject.SetActive(true);
		_loadingScreen.ShowLoadingImages(true);

		pleaseHideLoadingScreen = false;
		okayToHideLoadingScreen = false;
	}

	/// <summary>
	/// Captions that were moved to the top while the loading screen was up are put back behind.
	/// </summary>
	public void HideLoadingScreen() {
		_loadingScreen.gameObject.SetActive(false);
		HUDController.Instance.ReturnCaptioningToBack();
	}

	#region audio

	public void PlayUI_SFX(string name) {
		SoundManager.instance.PlaySfxStr("audio/sfx/" + name);
	}

	public void PlayUIClick() {
		PlayUI_SFX("Map");
	}

	/// <summary>
	/// Random.Range with ints excludes the upper bound, so one of NARsuccess1 to NARsuccess9 plays.
	/// </summary>
	public void PlayNarratorSucceed() {
		
		int index = UnityEngine.Random.Range(1, 10);
		string url = string.Format("audio/narrator/NARsuccess{0}", index.ToString());
		SecondaryAudioController.PlayResource(url);

	}

	private void PlayNarratorLose() {
		
		// Picks one of NARlost1 to NARlost4.
		int index = UnityEngine.Random.Range(1, 5);
		string url = string.Format("audio/narrator/NARlost{0}", index.ToString());
		SecondaryAudioController.PlayResource(url);

	}

	/// <summary>
	/// Random.Range(0, 4) gives 0 to 3. At level 0 a lose line plays three times in four, and at
	/// level 3 never by chance, but a module visited three times or fewer always gets one.
	/// </summary>
	public void PlayNarratorLose(Module m) {

		if(UnityEngine.Random.Range(0, 4) > DataManager.Instance.CurrentPuzzleLevel || DataManager.Instance.CurrentUserData.visitedModules.CountTotalVisits(m) <= 3) {

			PlayNarratorLose();

		}
		
	}

	public void StopNarration() {
		SecondaryAudioController.StopAll(false);
	}

	#endregion

	#region captions

	/// <summary>
	/// Shows the caption for a clip when the user has captions on and a caption exists for the
	/// clip's file name, and returns whether it did. Example: audio/narrator/NARsuccess4 is looked
	/// up as NARsuccess4. A path with no slash is used whole, since LastIndexOf then gives -1.
	/// </summary>
	public bool CheckForClosedCaptioning(string resourcePath) {

		bool hasCaptions = false;

		//check for captions
		if(DataManager.Instance.CurrentUserData.captions) {
			
			//get filename
			string filename = resourcePath.Substring(resourcePath.LastIndexOf('/') + 1);
			
			string captionString = DataManager.Instance.GetCaptionString(filename);
			if(captionString != string.Empty) {
				
				HUDController.Instance.ShowClosedCaptioningWithString(captionString);
				// The full path is kept so HideClosedCaptioning can tell whether the clip that
				// finished is the one being captioned.
				_lastCaptionFilename = resourcePath;
				hasCaptions = true;

				// While the loading screen is up, captions move to the top so they stay visible;
				// HideLoadingScreen moves them back.
				if(_loadingScreen.gameObject.activeSelf) {
					HUDController.Instance.MoveCaptioningToTop();
				}
			}
		}

		return hasCaptions;

	}

	private string _lastCaptionFilename = string.Empty;

	/// <summary>
	/// Hides when called with no name, when the name matches the captioned clip, or when nothing
	/// was recorded, so a different clip ending leaves newer captions on screen.
	/// </summary>
	public void HideClosedCaptioning(string filename = "") {
		if(filename == string.Empty || filename == _lastCaptionFilename || _lastCaptionFilename == string.Empty) {
			_lastCaptionFilename = string.Empty;
			HUDController.Instance.HideClosedCaptioning();
		}
	}

	#endregion

	#region intro

	/// <summary>
	/// Picks the plain or captioned movie, with Spanish captions for Spanish users. A first viewing
	/// plays with controls hidden, and a repeat viewing shows full controls.
	/// </summary>
	public void PlayIntro() {

		bool firstTime = !DataManager.Instance.HavePlayedIntro();

		string filename = "ZMB_Intro_480.mp4";

		if(DataManager.Instance != null) {
			if(DataManager.Instance.CurrentUserData != null) {
				if(DataManager.Instance.CurrentUserData.captions) {

					filename = "ZMB_Intro_480_captions_english.mp4";
					if(DataManager.Instance.CurrentUserData.language == Language.SPANISH) {
						filename = "ZMB_Intro_480_captions_spanish.mp4";
					}

				}

			}
		}

		StartCoroutine(PlayHandheldIntroCoroutine(firstTime, filename));

	}

	private IEnumerator PlayHandheldIntroCoroutine(bool firstTime, string filename) {

		if(firstTime) {

			Handheld.PlayFullScreenMovie(filename, Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFill);

		} else {

			Handheld.PlayFullScreenMovie(filename, Color.black, FullScreenMovieControlMode.Full, FullScreenMovieScalingMode.AspectFill);

		}

		//delay one frame for no flash
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		// Only a first viewing marks the intro as played and moves on through IntroDone.
		if(firstTime) {

			DataManager.Instance.SetIntroAsPlayed();
			DataManager.Instance.IntroDone();

		}

	}

	#endregion

	#region Data Arcade

	//DATA ARCADE

	//called by DataArcadeMonitor
	private void OnDataArcadeBeforeLogout() {
		print("before logout");
		// _logoutInProcess stops repeated calls from logging the session end twice until
		// OnDataArcadeAfterLogout clears it.
		if(_logoutInProcess == false) {
			_logoutInProcess = true;

			// No location quit is logged while a load is in progress, nor with no game open.
			if(_activeModule != null && !_moduleIsLoading && DataManager.Instance.CurrentUserData != null) {
				_activeModule.LogLocationQuit(true);
			}

			ZMBLogData gameQuitData = new ZMBLogData(ZMBLogEventType.GAME_SESSION_END);
			DataArcadeLog(gameQuitData);
		}
	}

	private bool _logoutInProcess = false;

	//called by DataArcadeMonitor
	private void OnDataArcadeAfterLogout() {
		print("after logout");
		// After logout the user is cleared, any help is closed, and the game returns to
		// ZoombiniIsle.
		_logoutInProcess = false;
		DataManager.Instance.ClearDataArcadeUser();
		HideHelpContent();
		LoadModule(Module.ZoombiniIsle);
	}

	//called by DataArcadeMonitor
	private void OnDataArcadeAbort() {
		print("OnDataArcadeAbort");
		DataManager.Instance.ClearDataArcadeUser();
		HideHelpContent();
		// Unlike the after-logout path, an abort also turns off auto login and hides the
		// inactivity panel.
		DataManager.Instance.allowAutoLogin = false;
		LoadModule(Module.ZoombiniIsle);
		_inactivity.Hide(string.Empty);
	}
	
	//called by DataArcadeMonitor
	private bool _dataArcadeErrorWaitingToAppear;
	/// <summary>
	/// Guards against pausing twice; a second appear call would otherwise overwrite
	/// _previousTimeScale with 0.
	/// </summary>
	private bool _dataArcadeErrorIsVisible;
	/// <summary>
	/// Restored when the error disappears; starts at 1, normal speed.
	/// </summary>
	private float _previousTimeScale = 1f;
	/// <summary>
	/// Freezes game time and starts a Data Arcade pause stamped with the session's last update
	/// time, so later events queue until the error clears.
	/// </summary>
	public void OnDataArcadeErrorAppeared() {
		print("ERROR APPEARED: " + _moduleIsLoading);
		//data arcade will crash if it tries to log while a module is loading
		if(_moduleIsLoading) {
			_dataArcadeErrorWaitingToAppear = true;
		} else {
			_dataArcadeErrorWaitingToAppear = false;
			if(!_dataArcadeErrorIsVisible) {
				_previousTimeScale = Time.timeScale;
				Time.timeScale = 0.0f;
				DataArcadePause(DASession.lastUpdateTime);
				_dataArcadeErrorIsVisible = true;
			}
		}
	}
	
	//called by DataArcadeMonitor
	public void OnDataArcadeErrorDisappeared() {
		print("ERROR DISAPPEARED");
		// Restores the time scale saved on appear and ends the pause, which shifts a running
		// puzzle's start time by the length of the pause.
		Time.timeScale = _previousTimeScale;
		DataArcadeResume(DASession.lastUpdateTime);
		_dataArcadeErrorIsVisible = false;

		ZMBLogData resumeData = new ZMBLogData(ZMBLogEventType.RECOVERED_FROM_ERROR_DIALOG);
		// Sent at once, since the pause has just ended; the events held since the error follow it.
		DataArcadeLog(resumeData);

	}

	#region Logging

	//called from ModuleControllerBase.LogLocationQuit when there's no ZoombiniLogData event, e.g. Map
	public void DataArcadeLog(ZMBLogEventType e, Dictionary<string, object> eventData) {
		ZMBLogData data = new ZMBLogData(e, eventData);
		DataArcadeLog(data);
	}

	/// <summary>
	/// Each event is buffered while paused, dropped on screens that are not logged, given a level
	/// string and a puzzle time in seconds of unscaled time, then sent to the session. Resume-type
	/// events are followed by the buffered ones.
	/// </summary>
	public void DataArcadeLog(ZMBLogData data) {

		//we're paused; buffer these events for later
		if(_pauseStartTime > -1 && data.eventType != ZMBLogEventType.RESUME_GAME && _pauseEventQueue != null) {
			_pauseEventQueue.Add(data);
			return;
		}

		// Unscaled time keeps counting while timeScale is 0 during an error.
		double t = Time.unscaledTime;

		//translate ZMBLogEventType.PUZZLE_LEVEL = 0-3 to Module.STRING
		bool isPuzzleLevel = true;
		switch(_currentLoadedModule) {
			//Manages state player states, eg. Zoombinis at Shelterrock
			case (Module.ShadeTree):
			case (Module.Zoombiniville):
			case (Module.Map):
			case (Module.ZoombiniIsle):
			case (Module.ShelterRock):
				isPuzzleLevel = false;
				break;

			//These events don't need to be logged
			case (Module.MapInterstitial):
			case (Module.Intro):
			case (Module.RoadToZoombiniville):
				return;

			default:
				isPuzzleLevel = true;
				break;
		}

		//put the level string in the data object
		if(isPuzzleLevel) {
			// Puzzle modules carry the current puzzle level, while the other logged modules pass
			// -1 for no level.
			data.level = ZMBLogData.GenerateLevelString(this._currentLoadedModule, DataManager.Instance.CurrentPuzzleLevel);
		} else {
			data.level = ZMBLogData.GenerateLevelString(this._currentLoadedModule, -1);
		}

		//add stats to puzzle start
		if(data.eventType == ZMBLogEventType.PUZZLE_START || data.eventType == ZMBLogEventType.GAME_SESSION_START) {
			data.eventData["gameName"] = DataManager.Instance.CurrentUserName;
			data.eventData["gameCount"] = DataManager.Instance.GetUserNames().Count.ToString();
			data.eventData["achievementCount"] = DataManager.Instance.CurrentUserData.GetAchievementCount().ToString();
			data.eventData["zoombiniisleDepartureCount"] = DataManager.Instance.CurrentUserData.cohortCounts.GetZoombiniCount(Module.ZoombiniIsle, false).ToString();
			data.eventData["shelterrockDepartureCount"] = DataManager.Instance.CurrentUserData.cohortCounts.GetZoombiniCount(Module.ShelterRock, false).ToString();
			data.eventData["shadetreeDepartureCount"] = DataManager.Instance.CurrentUserData.cohortCounts.GetZoombiniCount(Module.ShadeTree, false).ToString();
			data.eventData["currentLanguage"] = DataManager.Instance.CurrentUserData.language.ToString();
			data.eventData["captionsMode"] = DataManager.Instance.CurrentUserData.captions ? "1" : "0";
			data.eventData["zoombinivilleCount"] = DataManager.Instance.CurrentUserData.CountZoombinisAtSite(Module.Zoombiniville).ToString();
			data.eventData["shelterrockCount"] = DataManager.Instance.CurrentUserData.CountZoombinisAtSite(Module.ShelterRock).ToString();
			data.eventData["shadetreeCount"] = DataManager.Instance.CurrentUserData.CountZoombinisAtSite(Module.ShadeTree).ToString();
		}

		//pause / resume
		if(data.eventType == ZMBLogEventType.PAUSE_GAME || data.eventType == ZMBLogEventType.SELECT_HELP || data.eventType == ZMBLogEventType.ABANDON_JOURNEY_DIALOG) {
			DataArcadePause(t);
		} else if(data.eventType == ZMBLogEventType.RESUME_GAME) {
			DataArcadeResume(t);
		}

		//record puzzle start time before calculating puzzleTime
		if(data.eventType == ZMBLogEventType.PUZZLE_START && isPuzzleLevel) {
			data.puzzleTime = 0.0f;
			_puzzleStartTime = t;
			// Logged one-based, so level 0 is reported as 1.
			data.eventData["currentLevel"] = (DataManager.Instance.CurrentPuzzleLevel + 1).ToString();
		} else if(data.eventType == ZMBLogEventType.PUZZLE_EXIT && isPuzzleLevel && _puzzleStartTime > -1.0f) {
			//calculate puzzle exit time before clearing puzzle start time
			data.puzzleTime = t - _puzzleStartTime;
			_puzzleStartTime = -1;
		} else if(data.eventType == ZMBLogEventType.GAME_SESSION_START) {
			//clear puzzle start time for cold starts
			data.puzzleTime = -1;
			_puzzleStartTime = -1;
		} else if(_puzzleStartTime >= 0f) {
			data.puzzleTime = (t - _puzzleStartTime);
		} else {
			data.puzzleTime = -1;
		}

		//send event to Data Arcade
		DASession dataArcade = DASession.Instance;
		// Without a session, the event is dropped.
		if(dataArcade != null) {
			dataArcade.LogData(data, null, null);
		}

		//do we have pause-events to flush?
		if((data.eventType == ZMBLogEventType.RESUME_GAME || data.eventType == ZMBLogEventType.RECOVERED_FROM_ERROR_DIALOG) && _pauseEventQueue != null) {
			// Buffered events go back through DataArcadeLog in order. The pause has already ended,
			// so they are sent rather than queued again, with their times measured now, at the
			// flush.
			foreach(ZMBLogData d in _pauseEventQueue) {
				DataArcadeLog(d);
			}
			_pauseEventQueue = null;
		}

	}

	/// <summary>
	/// -1 means not paused; DataArcadePause sets it to the pause time.
	/// </summary>
	private double _pauseStartTime = -1;
	/// <summary>
	/// Null when not paused; each pause gets a new list, which is dropped after the flush.
	/// </summary>
	private List<ZMBLogData> _pauseEventQueue;
	private void DataArcadePause(double t) {
		_pauseStartTime = t;
		_pauseEventQueue = new List<ZMBLogData>();
	}

	private void DataArcadeResume(double t) {
		// The puzzle start moves only when both a puzzle and a pause are running.
		if(_puzzleStartTime >= 0.0f && _pauseStartTime >= 0.0f) {
			_puzzleStartTime += t - _pauseStartTime;
		}
		_pauseStartTime = -1;
	}

	/// <summary>
	/// -1 when no puzzle is being timed.
	/// </summary>
	private double _puzzleStartTime = -1.0f;

	#endregion

	#region Wait views

	//called by DataArcadeMonitor
	public void OnDataArcadeLoginShow() {
	}
	
	//called by DataArcadeMonitor
	public void OnDataArcadeLoginStart() {
		ShowWaitWindow("Logging in...", "wait-login");
	}
	
	//called by DataArcadeMonitor
	public void OnDataArcadeLoginEnd() {
		HideWaitWindow("wait-login");
	}

	//called by DataArcadeMonitor
	public void OnDataArcadeLogoutStart() {
		ShowWaitWindow("Logging out...", "wait-logout");
	}

	//called by DataArcadeMonitor
	public void OnDataArcadeLogoutEnd() {
		HideWaitWindow("wait-logout");
	}

	//called by DataArcadeMonitor
	public void OnDataArcadeRetryStart() {
		ShowWaitWindow("Trying again...", "wait-retry");
	}

	//called by DataArcadeMonitor
	public void OnDataArcadeRetryEnd() {
		HideWaitWindow("wait-retry");
	}

	/// <summary>
	/// The window is named after windowName so HideWaitWindow and the spinner can find it with
	/// GameObject.Find; it is parented under the Data Arcade panel.
	/// </summary>
	private void ShowWaitWindow(string text, string windowName) {

		GameObject prefab = Resources.Load<GameObject>("HUD/Wait Screen");
		GameObject window = GameObject.Instantiate(prefab) as GameObject;
		window.transform.SetParent(GameObject.Find("Panel - Data Arcade").transform, false);
		window.transform.Find("Text").GetComponent<Text>().text = text;
		window.name = windowName;

		StartCoroutine(AnimateWaitSpinner(windowName));

	}

	private void HideWaitWindow(string windowName) {
		
		GameObject window = GameObject.Find(windowName);
		if(window != null) {
			Destroy(window.gameObject);
		}
		
	}

	/// <summary>
	/// Starts one frame later and stops once the window is destroyed. It turns 270 degrees a second
	/// (360 times 0.75) on unscaled time, so it keeps spinning while game time is frozen.
	/// </summary>
	private IEnumerator AnimateWaitSpinner(string windowName) {

		yield return null;

		GameObject waitWindow = GameObject.Find(windowName);
		while(waitWindow != null) {
			Transform spinner = waitWindow.transform.Find("Spinning Icon");
			spinner.Rotate(0.0f, 0.0f, -360 * Time.unscaledDeltaTime * 0.75f);
			yield return null;
		}

	}

	#endregion

	#region Inactivity


	public void OnInactivityWarning() {
		_inactivity.Show();
	}

	#endregion
	#endregion

}
