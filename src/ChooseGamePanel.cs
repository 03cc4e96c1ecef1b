/*
 * Builds selectable name toggles from saved game names and turns the player's choice into events:
 * pick a name, start a new game, delete a name, cancel, practice or watch the intro. Show creates
 * the toggles and must run before the buttons are used, since the selection is read from the
 * toggle list; Hide destroys them. In the expanded-user version the list is sorted and holds up to
 * 30 names. It also sizes a scroll container and uses a separate new-game button instead of a New
 * Game toggle.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ChooseGamePanel : MonoBehaviour
{
	public delegate void GameNameSelected(string gameName);
	public event GameNameSelected gameNameSelected;

	public delegate void NewGameSelected();
	public event NewGameSelected newGameSelected;

	public delegate void GameNameDeleted(string gameName);
	public event GameNameDeleted gameNameDeleted;

	public delegate void ChooseGameCancelled();
	public event ChooseGameCancelled chooseGameCancelled;

	public delegate void ViewIntroSelected();
	public event ViewIntroSelected viewIntroSelected;

	public delegate void PracticeUserSelected();
	public event PracticeUserSelected practiceUserSelected;

	[SerializeField]
	private GameObject 		_listOfNames;

	private List<NameToggle> _toggles;

	[SerializeField]
	private Text 			_titleText;

	[SerializeField]
	private Button 			_cancelButton;

	[SerializeField]
	private Text 			_cancelButtonText;

	[SerializeField]
	private Button 			_startButton;

	[SerializeField]
	private Text 			_startButtonText;

	[SerializeField]
	private Button 			_deleteButton;

	[SerializeField]
	private Text 			_deleteButtonText;

	[SerializeField]
	private Text _watchIntroText;

	private bool isExpandedUser = false; // determines whether we will allow the user to have 30 users

	[SerializeField]
	private GameObject _scrollContainer; // for the optional scroll bar in expanded user version

	[SerializeField]
	private Button _newGameButton; // for the optional new game button on the bottom
	[SerializeField]
	private Text _newGameButtonText;

	[SerializeField]
	private Button _practiceButton; // for the optional practice mode
	[SerializeField]
	private Text _practiceText;

	/// <summary>
	/// Five slots by default; Awake raises it to 30 only when DataManager exists and reports the
	/// expanded-user version.
	/// </summary>
	private int MAX_NAMES = 5;

	void Awake()
	{
		if (DataManager.Instance != null)
		{
			this.isExpandedUser = DataManager.Instance.isExpandedUserVersion;
			if (this.isExpandedUser)
			{
				this.MAX_NAMES = 30;
			}
		}
	}

	public void Show(List<string> names, bool allowCancel = true)
	{
		this.gameObject.SetActive(true);
		float totalScrollEnabledHeight = 0;
		float spacing = 0;
		if (this.isExpandedUser)
		{
			totalScrollEnabledHeight = 0f;
			spacing = _scrollContainer.GetComponent<VerticalLayoutGroup>().spacing;
		}

		_toggles = new List<NameToggle>();

		if (_newGameButton != null)
		{
			_newGameButton.interactable = false;
		}

		if (this.isExpandedUser)
		{
			// Sorts the caller's list in place, so the caller sees the new order too.
			names.Sort();
		}


		// Only one slot past the names gets an entry. With 3 names and 5 slots, toggles 0 to 2 are
		// names, slot 3 is the New Game entry and slot 4 adds nothing; with 5 or more names no New
		// Game entry appears and names past the fifth are not listed.
		for (int i = 0; i < MAX_NAMES; ++i)
		{
			if (i < names.Count)
			{
				this.AddToggle(names[i], false);
				if (this.isExpandedUser)
				{
					// The container height becomes the number of names shown times the layout
					// spacing, e.g. 4 names at spacing 10 give 40.
					totalScrollEnabledHeight += spacing;
				}
			}
			else if (i == names.Count)
			{
				if (this.isExpandedUser && _newGameButton != null)
				{
					_newGameButton.interactable = true;
				}
				else
				{
					this.AddToggle(DataManager.Instance.GetGameString("New_Game"), true);
				}
			}
			else
			{
				// don't need any more toggles
			}
		}

		_cancelButton.interactable = allowCancel;

		if (this.isExpandedUser)
		{
			// expand to allow scroll bar
			RectTransform rt = _scrollContainer.GetComponent<RectTransform>();
			Vector2 v2 = rt.sizeDelta;
			v2.y = totalScrollEnabledHeight;
			rt.sizeDelta = v2;
		}

		DataManager dataManager = DataManager.Instance;
		_titleText.text = dataManager.GetGameString("User_Select_Title").ToUpper();
		// Cancel only changes interactable, which does not affect activeSelf, so this depends on
		// the button object's own active state.
		if (_cancelButton.gameObject.activeSelf)
		{
			_cancelButtonText.text = dataManager.GetGameString("Cancel_Btn").ToUpper();
		}
		_startButtonText.text  = dataManager.GetGameString("Start_Btn").ToUpper();
		_deleteButtonText.text = dataManager.GetGameString("Delete_Btn").ToUpper();

		if (_newGameButtonText != null) // optional field
		{
			_newGameButtonText.text = dataManager.GetGameString("New_Game");
		}

		if (_practiceText != null) // optional field
		{
			_practiceText.text = dataManager.GetGameString("Mode_Practice");
		}

		// Nothing is selected yet, so start and delete stay disabled until ToggleToggled runs.
		_startButton.interactable = false;
		_deleteButton.interactable = false;

		_watchIntroText.text = dataManager.GetGameString("Watch_Intro").ToLower();
	}

	private void AddToggle(string toggleName, bool isNewUser)
	{
		// Each row is a new instance of the prefab loaded from Resources, parented without keeping
		// its world position so it lays out inside the list.
		GameObject o = Resources.Load("HUD/Toggle - Username") as GameObject;
		GameObject instance = Instantiate(o);
		instance.transform.SetParent(_listOfNames.transform, false);

		Toggle t = instance.GetComponent<Toggle>();
		t.isOn = false;
		// Joining the shared ToggleGroup keeps at most one name on at a time, which
		// GetSelectedToggle relies on to return a single choice.
		t.group = _listOfNames.GetComponent<ToggleGroup>();

		Toggle toggle = instance.GetComponent<Toggle>();
		toggle.isOn = false;

		NameToggle nt = instance.GetComponent<NameToggle>();
		nt.SetName(toggleName);

		nt.IsNewUserToggle = isNewUser;

		nt.nameToggled += ToggleToggled;

		_toggles.Add(nt);
	}

	//
	// Called when a name's Toggle Value has changed.
	//
	private void ToggleToggled(bool on)
	{
		// Start is enabled on any change, including a toggle turning off; delete stays disabled
		// for the New Game entry.
		_startButton.interactable = true;
		NameToggle nt = GetSelectedToggle();
		_deleteButton.interactable = !nt.IsNewUserToggle;

		if (on)
		{
			MainController.Instance.PlayUIClick();
		}
	}

	public void Hide()
	{
		this.gameObject.SetActive(false);

		if (_toggles != null)
		{
			foreach (NameToggle t in _toggles)
			{
				Destroy(t.gameObject);
			}
			_toggles = null;
		}
	}

	public void OnStartButton()
	{
		NameToggle nt = GetSelectedToggle();
		if (nt != null)
		{
			// The New Game entry raises newGameSelected instead of passing its label as a name.
			if (nt.IsNewUserToggle)
			{
				if (newGameSelected != null)
				{
					newGameSelected();
				}
			}
			else if (gameNameSelected != null)
			{
				gameNameSelected(nt.GetName());
			}
		}
	}

	public void OnDeleteButton()
	{
		NameToggle nt = GetSelectedToggle();
		if (nt != null && !nt.IsNewUserToggle && gameNameDeleted != null)
		{
			gameNameDeleted(nt.GetName());
		}
	}

	public void OnCancelButton()
	{
		if (chooseGameCancelled != null)
		{
			chooseGameCancelled();
		}
	}

	public void OnNewGameButton()
	{
		if (newGameSelected != null)
		{
			newGameSelected(); 
		}
	}

	public void OnPracticeButton()
	{
		if (practiceUserSelected != null)
		{
			practiceUserSelected(); 
		}
	}

	private NameToggle GetSelectedToggle()
	{
		NameToggle returnValue = null;
		// Returns the first toggle that is on, or null when none is.
		foreach(NameToggle t in _toggles)
		{
			if (t.gameObject.GetComponent<Toggle>().isOn)
			{
				returnValue = t;
				break;
			}
		}

		return returnValue;
	}

	public void OnViewIntroButton()
	{
		if (viewIntroSelected != null)
		{
			viewIntroSelected(); 
		}
	}
}
