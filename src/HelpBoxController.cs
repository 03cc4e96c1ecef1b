/*
 * Adds a header and a level label to the dialog box; HUDController fills both when opening help.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HelpBoxController : DialogBoxController
{
	[SerializeField]
	private Text _headerText;

	[SerializeField]
	private Text _levelText;

	public void SetHeader(string header)
	{
		_headerText.text = header;
	}

	public void SetLevel(string level)
	{
		_levelText.text = level;
	}
}
