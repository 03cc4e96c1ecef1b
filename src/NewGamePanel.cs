/*
 * Collects a name for a new game and reports it through events, along with cancel, practice and
 * watch-intro choices. Show resets the localized labels and buttons. Typing enables start only
 * while the trimmed text is non-empty, and starting or cancelling clears the field.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewGamePanel : MonoBehaviour
{
	public delegate void GameNameEntered(string gameName);
	public event GameNameEntered gameNameEntered;

	public delegate void NewGameCancelled();
	public event NewGameCancelled newGameCancelled;

	public delegate void ViewIntroSelected();
	public event ViewIntroSelected viewIntroSelected;

	public delegate void PracticeUserSelected();
	public event PracticeUserSelected practiceUserSelected;

	[SerializeField]
	private Text _titleText;

	[SerializeField]
	private Button _cancelButton;

	[SerializeField]
	private Text _cancelButtonText;

	[SerializeField]
	private Button _startButton;

	[SerializeField]
	private Text _startButtonText;

	[SerializeField]
	private Button _deleteButton;

	[SerializeField]
	private Text _deleteButtonText;

	[SerializeField]
	private InputField _inputField;

	[SerializeField]
	private Text _placeholderTextField;

	[SerializeField]
	private Text _watchIntroText;    
	[SerializeField]
	private GameObject _expandedUserUI; // only in expanded user version

	[SerializeField]
	private Button _practiceButton; // only in expanded user version
	[SerializeField]
	private Text _practiceButtonText;

	void Start()
	{
	}

	public void Show(bool allowCancel = true)
	{
		this.gameObject.SetActive(true);
		_startButton.interactable = false;
		_cancelButton.interactable = allowCancel;

		DataManager dataManager = DataManager.Instance;
		_titleText.text = dataManager.GetGameString("Game_Name_Title").ToUpper();
		_cancelButtonText.text = dataManager.GetGameString("Cancel_Btn").ToUpper();
		_startButtonText.text = dataManager.GetGameString("Start_Btn").ToUpper();
		_deleteButtonText.text = dataManager.GetGameString("Delete_Btn").ToUpper();
		// Delete is always disabled on this panel.
		_deleteButton.interactable = false;

		_placeholderTextField.text = dataManager.GetGameString("Enter_Name");
		_watchIntroText.text = dataManager.GetGameString("Watch_Intro").ToLower();

		// The practice area appears only when cancelling is not allowed and DataManager reports
		// the expanded-user version.
		if (!allowCancel && dataManager.isExpandedUserVersion)
		{
			_expandedUserUI.SetActive(true);
			_practiceButtonText.text = dataManager.GetGameString("Mode_Practice");
		}
		else
		{
			_expandedUserUI.SetActive(false);
		}
	}

	public void Hide()
	{
		this.gameObject.SetActive(false);
	}

	public void OnValueChange(string newValue)
	{
		// Runs on every edit, so start tracks the current text.
		_startButton.interactable = nameIsValid(newValue);
	}


	public void OnEndEdit(string value)
	{
		
	}

	private bool nameIsValid(string newName)
	{
		// For example "  Ann " becomes "Ann" and is valid, while a name of only spaces trims to
		// empty and keeps start disabled.
		newName = newName.Trim();
		return newName.Length > 0;            
	}

	public void OnCancel()
	{
		// The field is cleared before the event, so the panel reopens empty.
		_inputField.text = string.Empty;
		if (newGameCancelled != null)
		{
			newGameCancelled();
		}
	}

	public void OnStart()
	{
		if (gameNameEntered != null)
		{
			// The trimmed text is sent, and the field is cleared only when a listener exists.
			string newName = _inputField.text.Trim();
			gameNameEntered(newName);
			_inputField.text = string.Empty;
		}
	}

	public void OnPracticeButton()
	{
		if (practiceUserSelected != null)
		{
			practiceUserSelected(); 
		}
	}

	public void OnViewIntroButton()
	{
		if (viewIntroSelected != null)
		{
			viewIntroSelected(); 
		}
	}
}
