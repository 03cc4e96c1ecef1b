/*
 * Drives the login panel on top of DASession. InitLogin reuses a session that is already logged
 * in, retries silently with remembered credentials, or shows the form, and the login button sends
 * what the user typed. Success raises loginSuccess; failure brings the panel back with the reason.
 * InitLogin must run before OnLoginClick, since it fetches the session instance that both use.
 */
using UnityEngine;
using UnityEngine.UI;

public class DAUILogin : MonoBehaviour
{
	
	[SerializeField]
	private GameObject _loginPanel;
	[SerializeField]
	private InputField _usernameField;
	[SerializeField]
	private InputField _passwordField;
	[SerializeField]
	private Text _errorField;
	[SerializeField]
	private Button _loginButton;

	[SerializeField]
	private GameObject _loadingImage;

	public delegate void LoginSuccess();
	public event LoginSuccess loginSuccess;
	
	DASession s;
	private bool _silentLogin;

	void Awake()
	{
	}

	public void InitLogin(string[] usernameAndPassword = null) {
		s = DASession.Instance;

		// Credentials are taken only when exactly three non-empty strings are given, in the order
		// username, password, universal ID.
		if(usernameAndPassword != null && usernameAndPassword.Length == 3
			 && usernameAndPassword[0] != string.Empty && usernameAndPassword[1] != string.Empty && usernameAndPassword[2] != string.Empty) {
			s.LastUsername = usernameAndPassword[0];
			s.LastPassword = usernameAndPassword[1];
			s.UniversalID = usernameAndPassword[2];
		}

		if(s.IsLoggedIn) {
			OnLoginSuccess(string.Empty);
		}
		else {
			// A silent login needs both remembered values. A failed login clears LastPassword, and
			// a user-code login never sets it, so those cases fall through to the form.
			if(s.LastUsername != string.Empty && s.LastPassword != string.Empty) {
				// Flag as a login that doesn't need proper visual feedback.
				_silentLogin = true;

				// Attempt a login with the previously known username and password.
				s.LogIn(s.LastUsername, s.LastPassword, isUserCode:false, onSuccess:OnLoginSuccess, onFailure:OnLoginFailure);
				_loginPanel.SetActive(false);
				_loadingImage.SetActive(true);
			} else {
				ShowLogin(s.LastUsername, s.LastPassword);
			}
		}
	}

	//-Login
	public void ShowLogin(string username = "", string password = "")
	{
		print("SHOW LOGIN");
		_loadingImage.SetActive(false);
		SetUsername(username);
		SetPassword(password);
		SetErrorMessage("");
	}

	public void SetUsername(string u) {
		_usernameField.text = u;
	}
	public void SetPassword(string p) {
		_passwordField.text = p;
	}
	public void SetErrorMessage(string m) {
		_errorField.text = m;
	}

	public void OnLoginClick()
	{
		s.LogIn(_usernameField.text, _passwordField.text, isUserCode:false, onSuccess:OnLoginSuccess, onFailure:OnLoginFailure);
		_loginPanel.SetActive(false);
		_loadingImage.SetActive(true);
	}
	public void HideLogin()
	{
		_loginPanel.SetActive(false);
	}
	public void OnBackgroundClick()
	{

	}

	/// <summary>
	/// Also reached directly from InitLogin when the session is already logged in, with no request
	/// sent.
	/// </summary>
	public void OnLoginSuccess(string result = "")
	{
		if(loginSuccess != null) {
			loginSuccess();
		}
	}
	public void OnLoginFailure(string reason = "")
	{
		_loadingImage.SetActive(false);
		_loginPanel.SetActive(true);

		if(_silentLogin) {
			_silentLogin = false;
		}
		SetErrorMessage(reason);
	}
}
