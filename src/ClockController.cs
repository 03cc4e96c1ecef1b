/*
 * Positions and scales the clock for the intro or game layout, and shows a remaining time by
 * darkening a dusk overlay and moving the clip to that time's frame label.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClockController : SortedEntityAnimationController
{
	public int max_time = 10;
	private const float startingDimness = 0f;
	private const float endingDimness = 0.4f;
	[SerializeField]
	private Image _duskImage;

	/** Layout Variables **/
	
	public Vector2     introPos;
	public Vector2     gamePos;
	public float       introScaleFactor;
	public float       gameScaleFactor;

	/*************/
	/** METHODS **/

	public void SetDisplayForGameMode(HotelDimensiaController.GAME_MODE mode, int puzzleLevel)
	{
		Vector3 pos = gameObject.transform.position;
		Vector3 scale = Vector3.one;

		switch (mode)
		{
		case HotelDimensiaController.GAME_MODE.Intro:
			pos.x = introPos.x;
			pos.y = introPos.y;
			scale.x = introScaleFactor;
			scale.y = introScaleFactor;
			break;
		case HotelDimensiaController.GAME_MODE.Game:
		    // At puzzle level 3 in game mode the clip is hidden, but it is still moved and scaled
		    // like any other level.
		    if (puzzleLevel == 3)
		    {
                Clip.visible = false;
            }
		    pos.x = gamePos.x;
		    pos.y = gamePos.y;
		    scale.x = gameScaleFactor;
		    scale.y = gameScaleFactor;
			break;
		}

		gameObject.transform.position = pos;
        gameObject.transform.localScale = scale;
	}

	public void SetTime(int time,bool animateTransition)
	{
		// Fraction of time used up, scaled into the 0 to 0.4 alpha range; with max_time 10 and
		// time 4 this gives 0.6 and an alpha of 0.24, while time 10 gives 0 (no dusk).
		float timeFrac = (max_time - time)/(float)max_time;
		float dimnessRange = endingDimness;

		float a = startingDimness + (timeFrac*dimnessRange);
		
		Color duskColor = _duskImage.color;
		duskColor.a = a;
		_duskImage.color = duskColor;

		// Each time value has its own label pair; time 4 plays from "time_4" to "time_4_end", or
		// stops at "time_4" when no transition is wanted.
		string startLabel = "time_" + time;
		string endLabel = startLabel + "_end";

		if (animateTransition)
			GoToAndPlay(startLabel,endLabel,false,null);
		else
			GoToAndStop("time_" + time);

	}
}
