/*
 * Drives a crab on the tile grid. Start ties sounds to frames of its clip before the base setup
 * runs, and the move overrides choose a clip range for each direction. Reaching the bottom plays
 * the exit clip. Only when that clip ends does the crab leave grid navigation, get its move counts
 * reset, return to ToadsController's available pool, and log a crab-exit event with its tile
 * location and the active entity count.
 */
using UnityEngine;
using System;
using pumpkin.events;

public class CrabController : ToadsTileMovementEntity {
	public int instanceID;
	// Use this for initialization
	protected override void Start () {
	
		// Each handler is keyed to a frame number of this clip, so the sounds stay in step only
		// while the clip's frame layout matches these numbers.
		Clip.addFrameScript (5, (a) => {
			//Play a splash audio here.
			ToadsAudioManager.PlayRandomCrabSplash();
		});
		Clip.addFrameScript (8, (a) => {
			//Play move audio here.
			ToadsAudioManager.PlayRandomCrabMove();
		});
		Clip.addFrameScript (16, (a) => {
			ToadsAudioManager.PlayRandomCrabMove();
		});
		Clip.addFrameScript (56, (a) => {
			ToadsAudioManager.PlayRandomCrabMove();
		});
		Clip.addFrameScript (67, (a) => {
			ToadsAudioManager.PlayRandomCrabMove();
		});
		Clip.addFrameScript (79, (a) => {
			ToadsAudioManager.PlayRandomCrabMove();
		});
		Clip.addFrameScript (84, (a) => {
			ToadsAudioManager.PlayRandomCrabSplash();
		});
		base.Start ();
	}
	
	public override void PlayDownAnimation() {
		GoToAndPlay("move_down", "move_down_end", false, null);
	}
	
	public override void PlayUpAnimation() {
		GoToAndPlay("move_down", "move_down_end", false, null);
		
	}
	
	public override void PlayRightAnimation() {
		GoToAndPlay("move_right", "move_right_end", false, null);
	}
	
	/// <summary>
	/// Every bottom hit starts the exit sequence and reports true.
	/// </summary>
	public override bool HitBottom() {
		PlayReturn();
		return true;
	}
	
	public void PlayEmerge(Action callback) {
		GoToAndPlay("emerge", "emerge_end", false, callback);
	}
	
	public void PlayReturn() {
		// All cleanup waits for the exit clip's completion callback, so the crab is still on the
		// grid while that clip plays.
		GoToAndPlay("exit", "exit_end", false, () => {
			ToadsTileMovementController.RemoveFromGridNavigation(this);
			ResetTileMoveCounts();
			ToadsController.AddCrabToAvailable(this);
			
			ZMBLogData logData = new ZMBLogData(ZMBLogEventType.CRAB_EXIT);
			logData.eventData["objectID"] = ToDataArcadeObjectID();
			logData.eventData["instanceID"] = ToDataArcadeInstanceID().ToString();
			logData.eventData["location"] = ToadsController.ConvertTwoToLocationString(_currentTile.x, _currentTile.y);
			logData.eventData["lilypadObjectID"] = ToadsController.GetLilypadObjectID(_currentTile.x, _currentTile.y);
			logData.eventData["activeObjects"] = ToadsTileMovementController._activeEntities.Count.ToString();
			MainController.Instance.DataArcadeLog(logData);
		});
	}
}
