/*
 * Plays Toads sound effects by category. Each category keeps a static list of clip names. A public
 * method picks a name, by index for chimes and at random otherwise, prefixes the audio/Toads/
 * folder and passes the path and optional callback to SecondaryAudioController.PlayResource.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ToadsAudioManager : MonoBehaviour {


	private const string PATH = "audio/Toads/";
	
	/// <summary>
	/// PlayChime indexes this list directly, so order must be 0 to 3; any other value makes the
	/// List indexer throw ArgumentOutOfRangeException.
	/// </summary>
	private static List<string> _chimes = new List<string>() {
		"LPADchime1",
		"LPADchime2",
		"LPADchime3",
		"LPADchime4",
	};
	
	/// <summary>
	/// With a single entry, the random pick always returns that one clip, and adding names adds
	/// variety without touching callers.
	/// </summary>
	private static List<string> _crabMoves = new List<string>() {
		"LPADcrab2",
	};
	
	private static List<string> _crabSplash = new List<string>() {
		"LPADcrab1",
	};
	
	private static List<string> _frogJump = new List<string>() {
		"LPADfrog2",
	};
	
	private static List<string> _frogSpring = new List<string>() {
		"LPADfrog3",
	};
	
	private static List<string> _frogLand = new List<string>() {
		"LPADland1",
		"LPADland2",
	};
	
	private static List<string> _splashes = new List<string>() {
		"LPADsplash1",
		"LPADsplash2",
		"LPADsplash3",
	};
	
	private static List<string> _wandLand = new List<string>() {
		"LPADwand",
	};

		
	private static string BuildAudioPath(string fileName)
	{
		// For example, LPADwand becomes audio/Toads/LPADwand with no extension added.
		string path = string.Format("{0}{1}", PATH, fileName);
		return path;
	}
	
	private static void PlayAudio (string audioFileName, Action callback)
	{
		SecondaryAudioController.PlayResource(BuildAudioPath(audioFileName), callback);
	}
	
	/// <summary>
	/// The callback defaults to null and is passed through unchanged.
	/// </summary>
	public static void PlayChime(int order, Action callback = null)
	{
		PlayAudio(_chimes[order], callback);
	}
	
	public static void PlayRandomFrogJump(Action callback = null) {
		PlayAudio(_frogJump.GetRandomElement(), callback);  
	}
	
	public static void PlayRandomFrogSpring(Action callback = null) {
		PlayAudio(_frogSpring.GetRandomElement(), callback);  
	}
	
	public static void PlayRandomCrabMove(Action callback = null) {
		PlayAudio(_crabMoves.GetRandomElement(), callback); 
	}
	
	public static void PlayRandomCrabSplash(Action callback = null) {
		PlayAudio(_crabSplash.GetRandomElement(), callback); 
	}
	
	public static void PlayRandomFrogLand(Action callback = null) {
		PlayAudio(_frogLand.GetRandomElement(), callback); 
	}
	
	public static void PlayRandomSplash(Action callback = null) {
		PlayAudio(_splashes.GetRandomElement(), callback);    
	}
	
	public static void PlayWandLand(Action callback = null) {
		PlayAudio(_wandLand.GetRandomElement(), callback);  
	}
}
