/*
 * Shows caption text on its own canvas and can lift that canvas to sorting order 100, later
 * restoring the order it had at Start; before Start runs, both sort calls do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClosedCaptioningController : MonoBehaviour
{
	[SerializeField]
	private Text _textField;

	private int _defaultSortOrder;

	private Canvas _canvas;
	void Start()
	{
		_canvas = GetComponent<Canvas>();
		_defaultSortOrder = _canvas.sortingOrder;  
	}

	public void DisplayString(string s)
	{
		_textField.text = s;
	}

	public void DisplayOnTop()
	{
		if(_canvas != null)
		{
			_canvas.sortingOrder = 100;
		}
	}

	public void ReturnToDefaultSortOrder()
	{
		if(_canvas != null)
		{
			_canvas.sortingOrder = _defaultSortOrder;
		}
	}
}
