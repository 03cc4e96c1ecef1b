/*
 * Drives one door's animation clip. InitAppearance picks a door type and row, and later labels are
 * built from those. A type is formatted into each label, or 0 when the door is already opened.
 * PlayZoombiniFallDown hands a Zoombini to the shared sync object, which picks an animation set
 * from its foot value and plays the row's reject animation. The same call records the Zoombini
 * whose "ouch" sound the clip's event plays until RetractPlatform detaches that listener.
 */
using UnityEngine;
using LibUniSWF;
using pumpkin.animation;
using pumpkin.display;
using System;
using pumpkin.events;

public class DoorAnimationController : SortedEntityAnimationController
{
	private const int MIN_DOOR_TYPE = 1;
	private const int MAX_DOOR_TYPE = 3;
	private int       _doorType;

	private int       _doorRow;

	public  CustomZoombiniAnimationSync customZoombiniAnimationSync;

	private ZoombiniController _currentZoombini;

	/// <summary>
	/// Closed and reject labels use the same format, so a closed door rests on the first frame of
	/// its reject animation.
	/// </summary>
	private string closedFrame = "door{0}_reject";
	private string rejectFrame = "door{0}_reject";
	private string openFrame = "door{0}_open";

	private string platformExtendFrame = "platform{0}_extend";

	/// <summary>
	/// Indexed directly by the synced Zoombini's foot value, so that value must be 0 to 4.
	/// </summary>
	private string[] _animationSetNames = {"zmb_dimensia_wheels","zmb_dimensia_propeller","zmb_dimensia_spring","zmb_dimensia_shoes","zmb_dimensia_skates"};

	protected override void Start()
	{
		base.Start();

		// OnOuch uses _currentZoombini, which stays unset until PlayZoombiniFallDown runs.
		Clip.addEventListener("ouchEvent",OnOuch);
	}

	private void OnOuch(CEvent e)
	{
	    ZoombiniSoundController.PlaySound(_currentZoombini,ZoombiniSound.Ouch);
	}

	public void InitAppearance(int row,bool randomizeAppearance=true)
	{
		_doorRow = row;

		if (randomizeAppearance)	
			_doorType = UnityEngine.Random.Range(MIN_DOOR_TYPE,MAX_DOOR_TYPE+1);
		else
			_doorType = 1;

		string closedFrameLabel = string.Format(closedFrame,_doorType);

		GoToAndStop(closedFrameLabel);
	}

	public void PlayZoombiniFallDown(ZoombiniController zc,bool doorIsOpened, Action callback=null)
	{
		_currentZoombini = zc;
		// Clearing first drops any Zoombini still linked from an earlier fall before the new one
		// is attached.
		customZoombiniAnimationSync.ClearSyncedZoombiniController();
		customZoombiniAnimationSync.SetSyncedZoombiniController(zc);

		int footValue = customZoombiniAnimationSync.GetSyncedZoombiniFootValue();

		string animationSetName = GetAnimationSetFromFoot(footValue);

		// Rows are zero-based here but one-based in the animation names; row 0 plays
		// "reject_row1".
		string animationBaseName = "reject_row" + (_doorRow+1);
		string animationStartName = string.Format(rejectFrame,_doorType);

		if (doorIsOpened)
			animationStartName = string.Format(rejectFrame,0);

		customZoombiniAnimationSync.SetAnimationBeginFrameName(animationStartName);

		customZoombiniAnimationSync.LoadDataForAnimation(animationSetName,animationBaseName);
		customZoombiniAnimationSync.SyncAndPlay((()=>
		    {
			    // The Zoombini is unlinked before the caller's callback runs, so the callback sees
			    // a cleared sync object.
			    customZoombiniAnimationSync.ClearSyncedZoombiniController();
			    if (callback != null)
			        callback();
			}));
	}

	public void RetractPlatform(bool doorIsOpened)
	{
		// Once the platform retracts, later "ouchEvent" dispatches from this clip play no sound.
		Clip.removeEventListener("ouchEvent",OnOuch);

		string rejectFrameLabel = string.Format(rejectFrame,_doorType);
		
		if (doorIsOpened)
			rejectFrameLabel = string.Format(rejectFrame,0);

		// With type 2 and a closed door this plays from "door2_reject" to "door2_reject_end".
		string endFrameLabel = rejectFrameLabel + "_end";

		GoToAndPlay(rejectFrameLabel,endFrameLabel);
	}

	public void ReextendPlatform(bool doorIsOpened)
	{
		string platformExtendFrameLabel = string.Format(platformExtendFrame,_doorType);
		
		if (doorIsOpened)
			platformExtendFrameLabel = string.Format(platformExtendFrame,0);

		string platformExtendEndFrameLabel = platformExtendFrameLabel + "_end";

		GoToAndPlay(platformExtendFrameLabel,platformExtendEndFrameLabel);
	}

	private string GetAnimationSetFromFoot(int footValue)
	{
		return _animationSetNames[footValue];
	}

	/*** PLAY OPEN ANIMATION ***/

	public void PlayDoorOpen(Action callback=null)
	{
		string openFrameLabel = string.Format(openFrame,_doorType);
		string openEndFrameLabel = openFrameLabel + "_end";

		GoToAndPlay(openFrameLabel,openEndFrameLabel,false,callback);
	}
}
