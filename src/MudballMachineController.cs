using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The mudball machine. The player makes the loaded ball with its buttons (color, shape and, on
/// the hard walls, fill color: the OnXxx handlers the buttons are wired to) and fires it with the
/// arrow. It holds the level's supply of mud: each ball formed takes one, and once none is left
/// the wall controller is told the mud is empty.
/// </summary>
public class MudballMachineController : SortedEntityAnimationController
{
	[SerializeField]
	private MudBallMachineDiskController	_disk;
	[SerializeField]
	private MudballClipController			_clip;
	[SerializeField]
	private Button							_arrowButton;
	[SerializeField]
	private GameObject						_arrowHighlight;
	[SerializeField]
	private List<Button>					_colorButtons;
	[SerializeField]
	private List<Button>					_shapeButtons;
	/// <summary>
	/// Shown only on the hard walls, whose third dimension runs along the fill color.
	/// </summary>
	[SerializeField]
	private List<Button>					_fillColorButtons;

	private int								_mudballsLeft;
	private MudballWallColors				_color;
	private MudballWallShapes				_shape;
	private MudballWallColors				_fillColor;

	/// <summary>
	/// Fills the mud container with the level's supply and forms the first ball. The arrow waits
	/// for the Zoombinis to take their seats on the catapult.
	/// </summary>
	public void Initalize(MudballWallConfig config)
	{
		_mudballsLeft = config._mudballs;
		bool hard = MudballWallController.Instance.IsHardMode;
		_fillColor = hard ? MudballWallColors.Blue : MudballWallColors.None;
		foreach(Button button in _fillColorButtons)
		{
			button.gameObject.SetActive(hard);
		}
		DisableAllButtons();
		GoToAndPlay("fill", "fill_end", false, delegate() {
			FormBall();
			MudballWallController.Instance.OnMudContainerFilled();
		});
	}

	public void OnColorButton(int color)
	{
		MudballWallController.BallColorChanged((MudballWallColors)color);
	}

	public void OnShapeButton(int shape)
	{
		MudballWallController.ShapeChanged((MudballWallShapes)shape);
	}

	public void OnFillColorButton(int color)
	{
		MudballWallController.ShapeColorChanged((MudballWallColors)color);
	}

	public void OnArrowButton()
	{
		MudballWallController.ArrowButtonPressed(_color, _shape, _fillColor);
	}

	public void ChangeBallColor(MudballWallColors color)
	{
		_color = color;
		_clip.Show(_color, _shape, _fillColor);
	}

	public void ChangeShape(MudballWallShapes shape)
	{
		_shape = shape;
		_clip.Show(_color, _shape, _fillColor);
	}

	public void ChangeShapeColor(MudballWallColors color)
	{
		_fillColor = color;
		_clip.Show(_color, _shape, _fillColor);
	}

	/// <summary>
	/// The loaded ball as the Data Arcade names it: one-based color, shape and fill color digits,
	/// the last 0 when the ball has no fill color, e.g. "230".
	/// </summary>
	public string BallToDataArcadeID()
	{
		int fill = _fillColor == MudballWallColors.None ? 0 : (int)_fillColor + 1;
		return string.Format("{0}{1}{2}", (int)_color + 1, (int)_shape + 1, fill);
	}

	public void FireMudball(MudballWallTile tile, MudballWallColors color, MudballWallShapes shape, MudballWallColors fillColor, System.Action callback)
	{
		_disk.FireMudball(tile, color, shape, fillColor, callback);
	}

	/// <summary>
	/// Forms the next ball once the fired one has hit the wall (so the hit is judged first), or
	/// reports the mud empty.
	/// </summary>
	public void CreateMudball()
	{
		StartCoroutine(FormAfterHit());
	}

	private IEnumerator FormAfterHit()
	{
		while(MudballController.InFlight)
		{
			yield return null;
		}
		if(_mudballsLeft == 0)
		{
			MudballWallController.MudEmpty();
			yield break;
		}
		GoToAndPlay("form", "form_end", false, delegate() {
			FormBall();
			MudballWallController.MudballFormed();
		});
	}

	private void FormBall()
	{
		_mudballsLeft--;
		_clip.Show(_color, _shape, _fillColor);
		SetButtons(_colorButtons, true);
		SetButtons(_shapeButtons, true);
		SetButtons(_fillColorButtons, true);
	}

	public void EnableArrowButton()
	{
		_arrowButton.interactable = true;
	}

	public void HighlightArrowButton()
	{
		_arrowHighlight.SetActive(true);
	}

	public void DisableAllButtons()
	{
		_arrowButton.interactable = false;
		_arrowHighlight.SetActive(false);
		SetButtons(_colorButtons, false);
		SetButtons(_shapeButtons, false);
		SetButtons(_fillColorButtons, false);
	}

	private static void SetButtons(List<Button> buttons, bool interactable)
	{
		foreach(Button button in buttons)
		{
			button.interactable = interactable;
		}
	}
}
