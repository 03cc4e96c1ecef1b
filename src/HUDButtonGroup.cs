/*
 * Holds one HUD layout's help, map, arrow and skip buttons, identified by type, and shows, hides
 * or enables each; an unassigned button is skipped. HUDController activates the group whose type
 * matches and pushes its cached states into it.
 */
using UnityEngine;

public class HUDButtonGroup : MonoBehaviour
{
	public HUD_TYPE type;

	[SerializeField]
	private GameObject 	_helpButton;

	[SerializeField]
	private GameObject 	_mapButton;

	[SerializeField]
	private GameObject 	_arrowButton;

	[SerializeField]
	private GameObject 	_skipButton;

	public void ShowHelp(bool show)
	{
		if( _helpButton != null)
		{
			_helpButton.SetActive(show);
		}
	}

	public void EnableHelp(bool enabled)
	{
		// A hidden help button is updated as well, so it keeps this state when shown again.
		if(_helpButton != null)
		{
			UnityEngine.UI.Button b = _helpButton.GetComponentInChildren<UnityEngine.UI.Button>(true);
			if(b != null)
			{
				b.interactable = enabled;         
			}
		}
	}

	public void EnableMap(bool enabled)
	{
		if( _mapButton != null)
		{
			// Unlike EnableHelp, this search skips inactive children, so a Button only on a hidden
			// child is not found.
			UnityEngine.UI.Button b = _mapButton.GetComponentInChildren<UnityEngine.UI.Button>();
			b.interactable = enabled;         
		}

	}

	public void EnableArrow(bool enabled)
	{
		if( _arrowButton != null)
		{
			UnityEngine.UI.Button b = _arrowButton.GetComponentInChildren<UnityEngine.UI.Button>();
			b.interactable = enabled;         
		}
	}

	public void ShowSkip(bool show)
	{
		if(_skipButton != null)
		{
			_skipButton.SetActive(show);
		}
	}

}
