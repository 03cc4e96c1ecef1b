using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts the Data Arcade session with the main scene, shows the login form when the server has the
/// Data Arcade enabled, and hands the form's and the widget's events to MainController's handlers,
/// which it reaches by message. Sits beside DASession, so the session has started first.
/// </summary>
public class DataArcadeMonitor : MonoBehaviour {

	[SerializeField]
	private DASession _session;
	[SerializeField]
	private DAUILogin _login;
	[SerializeField]
	private DAUIWidget _widget;
	// The form's login button and the widget's retry button, which open the wait windows.
	[SerializeField]
	private Button _loginButton;
	[SerializeField]
	private Button _retryButton;

	private bool _loggingIn;
	private bool _retrying;
	private bool _errorShown;

	void Start() {
		_login.loginSuccess += OnLoginSuccess;
		_loginButton.onClick.AddListener(OnLoginClick);
		_retryButton.onClick.AddListener(OnRetryClick);
		_widget.onLogoutComplete += OnLogout;
		_widget.onErrorAppeared += OnErrorAppeared;
		_widget.onErrorDisappeared += OnErrorDisappeared;
		_widget.onErrorAbort += OnErrorAbort;

		_login.gameObject.SetActive(false);
		_session.Initialize();
		_session.GameStatus(OnGameStatus);
	}

	void Update() {
		// A refused login shows the form again; a failed retry makes the retry button pressable again.
		if(_loggingIn && _login.gameObject.activeSelf) {
			EndLogin();
		}
		if(_retrying && _retryButton.interactable) {
			EndRetry();
		}
	}

	private void OnGameStatus(string xml) {
		if(DAGameStatus.LoadFromText(xml).dataArcadeEnabled) {
			ShowLogin();
		}
	}

	private void ShowLogin() {
		_login.gameObject.SetActive(true);
		Notify("OnDataArcadeLoginShow");
		_login.InitLogin();
	}

	private void OnLoginClick() {
		if(!_loggingIn) {
			_loggingIn = true;
			Notify("OnDataArcadeLoginStart");
		}
	}

	private void OnLoginSuccess() {
		_login.HideLogin();
		EndLogin();
	}

	private void EndLogin() {
		_loggingIn = false;
		Notify("OnDataArcadeLoginEnd");
	}

	private void OnLogout() {
		Notify("OnDataArcadeBeforeLogout");
		Notify("OnDataArcadeLogoutStart");
		_session.LogOut(OnLoggedOut, reason => Notify("OnDataArcadeLogoutEnd"));
	}

	private void OnLoggedOut(string result) {
		Notify("OnDataArcadeLogoutEnd");
		Notify("OnDataArcadeAfterLogout");
		ShowLogin();
	}

	private void OnRetryClick() {
		if(!_retrying) {
			_retrying = true;
			Notify("OnDataArcadeRetryStart");
		}
	}

	private void EndRetry() {
		_retrying = false;
		Notify("OnDataArcadeRetryEnd");
	}

	private void OnErrorAppeared() {
		_errorShown = true;
		Notify("OnDataArcadeErrorAppeared");
	}

	// The widget hides its panel on every logout and recovery too; only a shown error is handed on.
	private void OnErrorDisappeared() {
		if(_retrying) {
			EndRetry();
		}
		if(_errorShown) {
			_errorShown = false;
			Notify("OnDataArcadeErrorDisappeared");
		}
	}

	// The session is cleared: the player logs in again.
	private void OnErrorAbort() {
		if(_retrying) {
			EndRetry();
		}
		Notify("OnDataArcadeAbort");
		ShowLogin();
	}

	private void Notify(string handler) {
		MainController.Instance.SendMessage(handler);
	}
}
