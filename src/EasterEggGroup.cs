/*
 * Steps through the elements on each click when the game is not paused, showing one at a time and
 * then none, and raises both base events together. With three elements the index runs 0, 1, 2, 3,
 * 0, and at 3 all are hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class EasterEggGroup : EasterEggBase 
{
	[SerializeField]
	private List<GameObject> _elements = null;
	private int _currentIndex;

	[SerializeField]
	private string _sfx = null;

	private void Start()
	{
		_currentIndex = 0;
		UpdateDisplay();
	}

	private void OnMouseUpAsButton()
	{
		if (!DataManager.Instance.GameIsPaused)
		{
			//+1 because we need room for not displaying anything
			_currentIndex = (_currentIndex + 1) % (_elements.Count + 1);
			UpdateDisplay();

			if (_sfx != string.Empty)
			{
				SecondaryAudioController.PlayResource(_sfx);
			}
			OnEasterEggStarted();
			OnEasterEggEnded();
		}
	}

	private void UpdateDisplay()
	{
		int counter = 0;
		foreach (GameObject element in _elements)
		{
			element.SetActive(counter == _currentIndex);
			counter++;
		}
	}
}
