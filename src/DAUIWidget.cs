/*
 * Shows the logout widget for a logged-in user and the error panel that DASession drives, and
 * turns button clicks into events and session calls. ShowErrorPanel raises onErrorAppeared only
 * when the panel goes from hidden to shown, but raises onErrorDisappeared on every hide request. A
 * retry or abort button is hidden when its label is empty, which is how DASession shows a panel
 * with a single choice. Retry asks the session to resend the queue head; abort clears the
 * session's queue and login before raising onErrorAbort.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;
using UnityEngine.EventSystems;

public class DAUIWidget : MonoBehaviour
{
	public static DAUIWidget Instance;
	
	#region IDs
	[SerializeField]
	private GameObject _logoutWidget;
	[SerializeField]
	private Text _nameField;
	[SerializeField]
	private Button _logoutBlocker;
	
	[SerializeField]
	private GameObject _errorPanel;
	[SerializeField]
	private Text _errorMessage;
	[SerializeField]
	private Button _retryButton;
	[SerializeField]
	private Button _abortButton;
	[SerializeField]
	private Text _errorExtraMessage;
	#endregion

	public delegate void OnLogoutComplete();
	public event OnLogoutComplete onLogoutComplete;

	public delegate void OnErrorAbort();
	public event OnErrorAbort onErrorAbort;

	public delegate void OnErrorAppeared();
	public event OnErrorAppeared onErrorAppeared;

	public delegate void OnErrorDisappeared();
	public event OnErrorDisappeared onErrorDisappeared;

	private void Awake()
	{
		Instance = this;

		ShowLogoutWidget();
		_errorPanel.SetActive(false);
	}

	public void ShowLogoutWidget(bool show = true)
	{
		_logoutWidget.SetActive(show);

		if(show) {
			// The blocker raised on a logout click is lowered whenever the widget is shown again.
			_logoutBlocker.gameObject.SetActive(false);
		}
	}

	public void SetUsername(string username)
	{
		_nameField.text = string.Format("Not {0}?", username);
	}

	public void OnButtonClick()
	{
		_logoutBlocker.gameObject.SetActive(true);
		// Only raises onLogoutComplete; no request is sent to the server from here.
		OnLogout();
	}
	
	public void OnLogout(string result = "") 
	{
		if(onLogoutComplete != null) {
			onLogoutComplete();
		}
	}

	public void ShowErrorPanel(bool show = true, string message = "", string extraMessage = "", string retryButtonText = "", string abortButtonText = "")
	{
		if(show) {
			if(!_errorPanel.activeSelf) {
				_errorPanel.SetActive(true);
				
				if(onErrorAppeared != null) {
					onErrorAppeared();
				}
			}
			_errorMessage.text = message;
			
			if(retryButtonText == string.Empty) {
				_retryButton.gameObject.SetActive(false);
			} else {
				_retryButton.gameObject.SetActive(true);
				// Re-enabled because ErrorRetry disables it, so a retry that fails again leaves a
				// usable button.
				_retryButton.interactable = true;
				_retryButton.gameObject.GetComponentInChildren<Text>().text = retryButtonText;
			}
			if(abortButtonText == string.Empty) {
				_abortButton.gameObject.SetActive(false);
			} else {
				_abortButton.gameObject.SetActive(true);
				_abortButton.gameObject.GetComponentInChildren<Text>().text = abortButtonText;
			}
			_errorExtraMessage.text = extraMessage;
		} else {
			// Raised even when the panel is already hidden, for example by DASession at Start and
			// on every logout.
			if(onErrorDisappeared != null) {
				onErrorDisappeared();
			}
			_errorPanel.SetActive(false);
		}
	}

	public void ErrorRetry()
	{
		// Disabled until the next error panel, so repeated clicks cannot start the queue more than
		// once.
		_retryButton.interactable = false;
		_errorExtraMessage.text = "Retrying.";
		DASession.Instance.OnErrorRetry();
	}
	public void ErrorAbort()
	{
		DASession.Instance.OnErrorAbort();

		if(onErrorAbort != null) {
			onErrorAbort();
		}

		ShowErrorPanel(false,"","","","");
	}
}
