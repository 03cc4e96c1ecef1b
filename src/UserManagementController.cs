/*
 * Runs the user selection screen with two panels: a choose-game panel, created from a resource at
 * wake-up (a " LARGE" variant for the expanded user version), and a new-game panel. A mode stack
 * records each mode shown, so cancelling returns to the previous mode or, when none is left,
 * raises userCancelled. Results go out through events, and each handler plays the UI click sound.
 * Deleting the current user forces a required load with no optional way out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UserManagementController : MonoBehaviour
{
	private ChooseGamePanel	      _chooseGamePanel;
	[SerializeField]
	private NewGamePanel _newGamePanel;

	private DataManager        _dm;

	private string             _pendingNameToDelete;

	private DialogBoxController _dialogBox;

	private bool               _haveDeletedCurrentUser;

	/************/
	/** EVENTS **/

	public delegate void NewUserCreated();
	public event         NewUserCreated newUserCreated;

	public delegate void UserSelected();
	public event         UserSelected userSelected;

	public delegate void UserCancelled();
	public event         UserCancelled userCancelled;

	public delegate void UserDeleted(string deletedName);
	public event         UserDeleted userDeleted;

	public delegate void ViewIntro();
	public event         ViewIntro viewIntro;

	public delegate void PracticeUserSelected();
	public event         PracticeUserSelected practiceUserSelected;

	/*************/
	/** METHODS **/

	void Awake()
	{
		_newGamePanel.gameNameEntered += OnNameEntered;
		_newGamePanel.newGameCancelled += OnCancel;
		_newGamePanel.viewIntroSelected += OnViewIntro;
		_newGamePanel.practiceUserSelected += OnPracticeUserSelected;

		_dm = DataManager.Instance;

		// The choose-game panel is created and wired only when a DataManager instance exists.
		if (_dm != null)
		{
		    string panelResourcePath = "HUD/Panel - Choose Game";
		    if (_dm.isExpandedUserVersion)
		    {
		        panelResourcePath += " LARGE";
		    }

			GameObject chooseGamePanelPrefab = Resources.Load<GameObject>(panelResourcePath);
			GameObject chooseGamePanelInstance = (GameObject)Object.Instantiate(chooseGamePanelPrefab);

			chooseGamePanelInstance.transform.SetParent(gameObject.transform,false);

			_chooseGamePanel = chooseGamePanelInstance.GetComponent<ChooseGamePanel>();
			_chooseGamePanel.gameNameSelected += OnNameSelected;
			_chooseGamePanel.newGameSelected += OnNewGameSelected;
			_chooseGamePanel.chooseGameCancelled += OnCancel;
			_chooseGamePanel.gameNameDeleted += OnNameDeleteRequest;
			_chooseGamePanel.viewIntroSelected += OnViewIntro;
			_chooseGamePanel.practiceUserSelected += OnPracticeUserSelected;
		}
	}

    private List<UserManagementMode> _modeStack;

    public void Show(UserManagementMode mode=UserManagementMode.LOAD)
    {
        // Each Show starts a fresh history and clears the deleted-current-user flag.
        _modeStack = new List<UserManagementMode>();

        _haveDeletedCurrentUser = false;

        gameObject.SetActive(true);

        SetMode(mode);
    }

    public void Hide()
    {
        _newGamePanel.Hide();
        _chooseGamePanel.Hide();

        gameObject.SetActive(false);
    }

    public void SetMode(UserManagementMode mode)
    {
        // Every call pushes its mode, including the one OnCancel re-shows, which is why OnCancel
        // pops that mode before calling here.
        _modeStack.Add(mode);

        switch(mode)
        {
        case UserManagementMode.LOAD:
        case UserManagementMode.LOAD_REQUIRED:
            // The flag is true only for LOAD, which separates the optional load from
            // LOAD_REQUIRED; the same applies to SAVE in the next case.
            _chooseGamePanel.Show(_dm.GetUserNames(),mode == UserManagementMode.LOAD);
            _newGamePanel.Hide();
            break;
        case UserManagementMode.SAVE:
        case UserManagementMode.SAVE_REQUIRED:
            _newGamePanel.Show(mode == UserManagementMode.SAVE);
            _chooseGamePanel.Hide();
            break;
        }
    }

    private void OnNameEntered(string newName)
    {
    	// A false result is treated as a duplicate name: a one-button dialog is shown and the
    	// panel stays open.
    	bool result = _dm.AddNewUsername(newName);

    	if (result)
    	{
    		if (newUserCreated != null)
    			newUserCreated();
    	}
    	else
    	{
    		string prompt = string.Format("{0}\n\n{1}",newName,_dm.GetGameString("Duplicate_Game_Name").ToUpper());

    		List<string> labels = new List<string> { _dm.GetGameString("OK_Btn").ToUpper() };

			_dialogBox = HUDController.Instance.ShowDialog(prompt,labels);
			_dialogBox.dialogBoxButtonEvent += OnDuplicateNameConfirm;

    	}

    	MainController.Instance.PlayUIClick();
    }

    private void OnDuplicateNameConfirm(int buttonIndex)
    {
    	// The handler detaches itself so it runs only once for this dialog.
    	_dialogBox.dialogBoxButtonEvent -= OnDuplicateNameConfirm;

    	HUDController.Instance.HideDialog();

		MainController.Instance.PlayUIClick();
    }

    private void OnCancel()
    {
        // With a stack of LOAD then SAVE, SAVE is dropped; LOAD is then popped and pushed again by
        // SetMode, leaving just LOAD. With only one entry the stack empties and userCancelled is
        // raised instead.
        _modeStack.RemoveAt(_modeStack.Count-1);

        if (_modeStack.Count > 0)
        {
            var mode = _modeStack[_modeStack.Count-1];

            _modeStack.RemoveAt(_modeStack.Count-1);

            SetMode(mode);
        }
        else if (userCancelled != null)
            userCancelled();

		MainController.Instance.PlayUIClick();
    }

    private void OnNameSelected(string newName)
    {
    	_dm.SetCurrentUser(newName,false);

    	if (userSelected != null)
    		userSelected();
  
		MainController.Instance.PlayUIClick();
    }

    private void OnNewGameSelected()
    {
    	SetMode(UserManagementMode.SAVE);

		MainController.Instance.PlayUIClick();
    }

    private void OnNameDeleteRequest(string nameToDelete)
    {
    	// Kept until the user answers the confirmation dialog.
    	_pendingNameToDelete = nameToDelete;

    	string prompt = string.Format("{0}\n\n{1}",nameToDelete,_dm.GetGameString("Delete_Confirmation").ToUpper());
    	
    	List<string> labels = new List<string> { _dm.GetGameString("Yes_Btn").ToUpper(),
    		                                     _dm.GetGameString("No_Btn").ToUpper() };

		_dialogBox = HUDController.Instance.ShowDialog(prompt,labels);
		_dialogBox.dialogBoxButtonEvent += OnNameDeleteConfirm;

		MainController.Instance.PlayUIClick();
    }

    private void OnNameDeleteConfirm(int buttonIndex)
    {
    	_dialogBox.dialogBoxButtonEvent -= OnNameDeleteConfirm;

    	HUDController.Instance.HideDialog();

    	// Index 0 is the first label, "Yes"; any other button only closes the dialog.
    	if (buttonIndex == 0)
    	{
            if (_pendingNameToDelete == _dm.CurrentUserName)
            {
                _haveDeletedCurrentUser = true;
                // Rewriting the top mode makes a later re-show through cancel also a required
                // load.
                _modeStack[_modeStack.Count-1] = UserManagementMode.LOAD_REQUIRED;
            }
            _dm.DeleteUserData(_pendingNameToDelete);

    		if (userDeleted != null)
    			userDeleted(_pendingNameToDelete);

			// Hiding and showing again refreshes the list without the deleted name, and turns off
			// the optional flag once the current user is gone.
			_chooseGamePanel.Hide();
			_chooseGamePanel.Show(_dm.GetUserNames(),!_haveDeletedCurrentUser);
    	}

    	MainController.Instance.PlayUIClick();
    }

    private void OnViewIntro()
    {
    	if (viewIntro != null)
    		viewIntro();

		MainController.Instance.PlayUIClick();
    }

    private void OnPracticeUserSelected()
    {
    	// Deleting first discards any earlier practice data and lets the name be added again
    	// without being rejected as a duplicate; the event fires only if that add succeeds.
    	_dm.DeleteUserData(DataManager.PRACTICE_ONLY_USERNAME);

    	bool result = _dm.AddNewUsername(DataManager.PRACTICE_ONLY_USERNAME);

    	if (result && practiceUserSelected != null)
    		practiceUserSelected();

     	MainController.Instance.PlayUIClick();
    }

}
