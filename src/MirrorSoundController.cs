/*
 * Plays the mirror machine's sound effects by name. Each public method maps to one clip constant
 * and passes its path, built under kBaseAudioPath, to SecondaryAudioController.
 */
using UnityEngine;
using System;

public class MirrorSoundController : MonoBehaviour 
{
	const string kBaseAudioPath		= "audio/MirrorMachine/";
	const string kBaseAudioPathZMB	= "audio/zmb/";
	
	const string kPickupShard		= "SMOboardGlow";
	const string kLeverPush 		= "SMOlever1";
	const string kLeverPull 		= "SMOlever2";
	const string kLeverGlow			= "SMOleverGlow";
	
	const string kLevelStart 		= "SMOmainJewel";
	const string kActivate 			= "SMOPull1";
	const string kPlatformRotate 	= "SMOPull2";
	const string kSuccess			= "SMOsuccess1a";
	const string kFail 				= "SMOunsuccess1a";
	const string kCartsLeave		= "SMOcartLeave";
	const string kRadiation			= "SMOradiation";
	
	/// <summary>
	/// The callback is passed through to run when the intro finishes; MirrorMachineController uses
	/// it to start the music.
	/// </summary>
	public static void PlayIntro(System.Action callback)
	{
		PlaySound(kLevelStart, callback);
	}
	
	public static void PlayPickup()
	{
		PlaySound(kPickupShard);
	}
	
	/// <summary>
	/// Plays the lever Push sound
	/// </summary>
	public static void PlayLeverPush()
	{
		PlaySound(kLeverPush);
	}
	
	/// <summary>
	/// Plays the lever Pull sound
	/// </summary>
	public static void PlayLeverPull()
	{
		PlaySound(kLeverPull);
	}
	
	/// <summary>
	/// Plays the lever Glow sound
	/// </summary>
	public static void PlayLeverGlow()
	{
		PlaySound(kLeverGlow);
	}
	
	public static void PlayActivate()
	{
		PlaySound(kActivate);
	}
	
	public static void PlaySuccess()
	{
		PlaySound(kSuccess);
	}
	
	public static void PlayFail()
	{
		PlaySound(kFail);
	}
	
	public static void PlayCartsLeave()
	{
		PlaySound(kCartsLeave);
	}
	
	public static void PlayRadiation()
	{
		PlaySound(kRadiation);
	}
	
	public static void PlayPlatformRotate()
	{
		PlaySound(kPlatformRotate);
	}
	
	/// <summary>
	/// Every play method routes through here, and only PlayIntro supplies a callback.
	/// </summary>
	private static void PlaySound(string clipName, System.Action callback = null)
	{
		SecondaryAudioController.PlayResource(BuildAudioPath(clipName), callback);
	}
	
	private static string BuildAudioPath(string clipName)
	{
		// Example: kSuccess becomes audio/MirrorMachine/SMOsuccess1a.
		return kBaseAudioPath + clipName;
	}
}
