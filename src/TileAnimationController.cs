/*
 * Plays the tile fall-through and pop-up animations through a CustomZoombiniAnimationSync bound to
 * one Zoombini. The animation set comes from the Zoombini's foot value, and the starting frame
 * comes from its slot. Each play call stores the Zoombini so the clip's "ouchEvent" plays the ouch
 * sound for it.
 */
using UnityEngine;
using pumpkin.events;

public class TileAnimationController : SortedEntityAnimationController {

	public CustomZoombiniAnimationSync customZoombiniAnimationSync;
	
	private ZoombiniController _currentZoombini;
	
	/// <summary>
	/// Indexed directly by foot value, so that value must be 0–4.
	/// </summary>
	private string[] _animationSetNames = new string[]
	{ 
		"zmb_LionsLair_wheels", "zmb_LionsLair_propeller", "zmb_LionsLair_spring", "zmb_LionsLair_shoes" , "zmb_LionsLair_skates"
	};
	
	protected override void Start ()
	{
		base.Start();
		Clip.addEventListener("ouchEvent", OnOuch);
	}
	

	void OnOuch(CEvent e)
	{
		ZoombiniSoundController.PlaySound(_currentZoombini, ZoombiniSound.Ouch);
	}
	
	public void PlayZoombiniFallThrough(int slot, ZoombiniController zc, System.Action callback=null)
	{
		_currentZoombini = zc;
		
		customZoombiniAnimationSync.ClearSyncedZoombiniController();
		
		customZoombiniAnimationSync.SetSyncedZoombiniController(zc);
		int footValue = customZoombiniAnimationSync.GetSyncedZoombiniFootValue();
		
		string animationSetName = GetAnimationSetFromFoot(footValue);
		string animationName = "tile_fallThrough";
		
		// Slots are zero-based but frame names are one-based: slot 0 starts at
		// "tile1_fallThrough".
		customZoombiniAnimationSync.SetAnimationBeginFrameName("tile" + (slot + 1) + "_fallThrough", null);
		customZoombiniAnimationSync.LoadDataForAnimation(animationSetName, animationName, true);
		
		customZoombiniAnimationSync.SyncAndPlay(callback);
	}
	
	public void PlayZoombiniPopUp(int slot, ZoombiniController zc, System.Action callback=null)
	{
		_currentZoombini = zc;
		
		Vector3 zmbPosition = zc.gameObject.transform.localPosition;
		// Shifts the Zoombini by a fixed local offset before the pop-up is synced.
		zmbPosition += new Vector3(-139.75f, 644.45f, 0);
		zc.gameObject.transform.localPosition = zmbPosition;
		customZoombiniAnimationSync.ClearSyncedZoombiniController();
		
		customZoombiniAnimationSync.SetSyncedZoombiniController(zc);
		int footValue = customZoombiniAnimationSync.GetSyncedZoombiniFootValue();
		string animationSetName = GetAnimationSetFromFoot(footValue);
		string animationName = "tile_popUp";
		
		customZoombiniAnimationSync.SetAnimationBeginFrameName("tile" + (slot + 1) + "_popUp", null);
		customZoombiniAnimationSync.LoadDataForAnimation(animationSetName, animationName, false);
		
		customZoombiniAnimationSync.SyncAndPlay(callback);
	}

	private string GetAnimationSetFromFoot(int footValue)
	{
		return _animationSetNames[footValue];
	}
}
