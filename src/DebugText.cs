using UnityEngine;
using UnityEngine.UI;

public class DebugText : MonoBehaviour
{
	static DebugText _instance;
	public static DebugText Instance
	{
		get { return _instance; }
	}

	Text _field;

	void Awake()
	{
		_instance = this;
	}

	void Start()
	{
		_field = GetComponent<Text>();
		_field.text = string.Empty;
	}

	/// <summary>
	/// Set the text that we are to display.
	/// </summary>
	/// <param name="newText">The text to show.</param>
	public void SetText(string newText)
	{
		// Calls are ignored while debug content is turned off, so text written then is lost.
		if (DataManager.Instance.ShowDebugContent)
		{
			_field.text = newText;
		}
	}

	/// <summary>
	/// Appends the text.
	/// </summary>
	/// <param name="newText">New text.</param>
	public void AppendText(string newText)
	{
		if (DataManager.Instance.ShowDebugContent)
		{
			_field.text += "\n" + newText;
		}
	}

	/// <summary>
	/// Clears the text.
	/// </summary>
	public void ClearText()
	{
		SetText(string.Empty);
	}

}
