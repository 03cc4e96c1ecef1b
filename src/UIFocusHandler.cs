using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIFocusHandler : MonoBehaviour
{
	public Button m_defaultButton;
	public InputField m_defaultInputField;

	void Start()
	{
		FocusDefaultInputField();
	}

	void Update()
	{
		HandleTabCycling();
		HandleDefaultButton();
	}

	private void HandleTabCycling()
	{
		// When the player presses the tab key, find the field the user wants to select next
		// and give it to them
		if (Input.GetKeyDown(KeyCode.Tab) )
		{
			// Find the reference to the currently selected object
			if ( EventSystem.current.currentSelectedGameObject == null)
			{
				// Tab does nothing unless some object is selected.
				return;
			}

			Selectable selectable = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
			if (selectable == null)
			{
				return;
			}

			// backward if shift key is pressed
			bool up = Input.GetKey( KeyCode.LeftShift) || Input.GetKey( KeyCode.RightShift);

			// Tab moves down through the navigation links, Shift+Tab moves up.
			Selectable next = up ? selectable.FindSelectableOnUp() : selectable.FindSelectableOnDown();
			if (next == null)
			{
				// If we didn't find a selectable next element in the same hierarchy
				// then search through the parent until we find something to select
				// if it not contains the selectable element the wrapping don't work

				// Find the ultimate parent, this is where we start looking
				next = selectable;

				Selectable top = null;

				// At the end of the chain it wraps by walking to the far end in the other
				// direction.
				if(up) 
				{
					while((top = next.FindSelectableOnDown()) != null) 
					{
						next = top;
					}    					
				}
				else
				{
					while((top = next.FindSelectableOnUp()) != null)
					{
						next = top;
					}
				}
			}

			InputField nextInputField = next.GetComponent<InputField>();
			// If there was a input feild next then give it focus
			if (nextInputField != null)
			{
				// A simulated click places the caret in an input field, which selecting alone does
				// not.
				nextInputField.OnPointerClick(new PointerEventData(EventSystem.current));  //if it's an input field, also set the text caret
			}

			EventSystem.current.SetSelectedGameObject(next.gameObject);
		}
	}

	private void HandleDefaultButton()
	{
		// When the player hits enter (or return) we pass that as a button press onto the user
		if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
		{
			if (m_defaultButton == null)
			{
				return;
			}
			// Enter simulates a click on the default button, so it follows the button's normal
			// click handling.
			m_defaultButton.OnPointerClick(new PointerEventData(EventSystem.current));
		}
	}

	public void FocusDefaultInputField()
	{
		if (m_defaultInputField == null)
		{
			return;
		}

		FocusInputField(m_defaultInputField);
	}

	public void FocusInputField(InputField inputField)
	{
		inputField.Select();
		// Activating as well as selecting lets typing start without a click.
		inputField.ActivateInputField();            
	}
}
