using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;


//
// The HUD's base dialog box object.
// You can call HUDController's ShowDialog function to show dialog
// boxes.
// The dialog box will have the text specified, and will create the number of buttons that you
// need for this dialog box.
// If a button is clicked, it will send the event back to the specified object, using the specified
// callback method name.
//
public class DialogBoxController : MonoBehaviour
{
	/// <summary>
	/// Carries the index of the clicked button in the serialized button list.
	/// </summary>
	public delegate void DialogBoxButtonrEvent(int buttonIndex);
	public event DialogBoxButtonrEvent dialogBoxButtonEvent;

	[SerializeField]
	private Text _messageText;


	[SerializeField]
	private List<Button> _buttons;

	// pauses the game. remember the time scale so we can go back to it.
	public float previousTimescale;

	void Start()
	{
	}

	public void SetText(string mainText, List<string> buttonText)
	{
		_messageText.text = mainText;

		initButtons(buttonText);
	}

	private void initButtons(List<string> buttonText)
	{
		// All buttons are hidden first so fewer texts than before leave no stale buttons visible.
		foreach (Button button in _buttons)
		{
			button.gameObject.SetActive(false);
		}

		int count = 0;
		foreach (string text in buttonText)
		{
			// Texts are matched to buttons by position, so there must be no more texts than
			// buttons in the list.
			Button b = _buttons[count];
			b.gameObject.SetActive(true);
			Text t = b.GetComponentInChildren<Text>();
			t.text = text;

			count++;
		}
	}

	public void OnButtonClicked(BaseEventData e)
	{
		// Uses the selected object from the event, so the clicked button has to be the selected
		// one.
		GameObject selected = e.selectedObject;

		Button clickedButton = selected.GetComponent<Button>();
		if(clickedButton != null)
		{
			int buttonIndex 	= _buttons.IndexOf(clickedButton);		

			if (dialogBoxButtonEvent != null)
			{
				dialogBoxButtonEvent(buttonIndex);
			}
		}
	}
}
