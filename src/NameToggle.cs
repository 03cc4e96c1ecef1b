/*
 * One selectable name row: it displays a name, marks whether it is the New Game entry and forwards
 * the value OnValueChanged receives to nameToggled listeners. GetName returns the label text.
 */
using UnityEngine;
using UnityEngine.UI;

public class NameToggle : MonoBehaviour
{
	public delegate void NameToggled(bool newValue);
	public event NameToggled nameToggled;

	[SerializeField]
	private Text _nameLabel;

	private bool _isNewUserToggle;
	public bool IsNewUserToggle
	{
		get { return _isNewUserToggle; }
		set { _isNewUserToggle = value; }
	}

	void Start()
	{
		
	}

	public void OnValueChanged(bool newValue)
	{
		if (nameToggled != null)
		{
			nameToggled(newValue);
		}
	}

	public void SetName(string newName)
	{
		_nameLabel.text = newName;
	}

	public string GetName()
	{
		return _nameLabel.text;
	}
}
