using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The ferry's captain. Each of his animations is a range of his clip, from its label to
/// "&lt;label&gt;_end". Those of a type (his welcome, his answers to a seated Zoombini...) are listed
/// by the scene, each with the voice line he speaks in it; onSpokenTextStart and onSpokenTextStop
/// tell when a line starts and stops, so its caption shows meanwhile. A new animation cuts the one
/// playing. Between animations he loops his idle range.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CaptainAnimationController : SortedEntityAnimationController
{
	public enum AnimationType
	{
		INTRO,
		WAITING,
		ACCEPT_FIRST,
		ACCEPT,
		REJECT,
		SPLASH,
		GOODBYE
	}

	/// <summary>One animation of a type: its clip label and the voice line (a sound resource) spoken in it, if any.</summary>
	[Serializable]
	public class Performance
	{
		public AnimationType type;
		public string label;
		public string voice;
	}

	private const string IDLE = "idle";
	private const string EJECT = "eject";
	private const string FISH_OUT = "fish_out";
	private const string EXIT = "exit";
	private const string DEPART = "depart";

	public event Action<string> onSpokenTextStart;
	public event Action<string> onSpokenTextStop;

	[SerializeField] private List<Performance> _performances = new List<Performance>();

	private AudioSource _voice;
	private string _spokenText;

	private void Awake()
	{
		_voice = GetComponent<AudioSource>();
	}

	/// <summary>Plays the animation of the type at that index in the scene's list of the type, or one at random.</summary>
	public void PlayAnimationOfType(AnimationType type, Action callback = null, int index = -1)
	{
		List<Performance> ofType = _performances.FindAll(p => p.type == type);
		Performance performance = index < 0 ? ofType.GetRandomElement() : ofType[index];
		Play(performance.label, performance.voice, callback);
	}

	/// <summary>He pulls the lever of the ejectors; onEject runs as it is pulled.</summary>
	public void PlayEjectAnimation(Action onEject)
	{
		Play(EJECT, null, onEject);
	}

	/// <summary>He casts his line; onHooked runs as it hooks the Zoombini in the water.</summary>
	public void PlayFishOutAnimation(Action onHooked)
	{
		Play(FISH_OUT, null, onHooked);
	}

	/// <summary>He casts off: onBoatStart runs when the boat gets under way, onDone once he has sailed off.</summary>
	public void PlayExitAnimation(Action onBoatStart, Action onDone)
	{
		Play(EXIT, null, () =>
		{
			onBoatStart();
			Play(DEPART, null, onDone);
		});
	}

	private void Play(string label, string voice, Action callback)
	{
		StopSpeaking();
		if (!string.IsNullOrEmpty(voice))
		{
			_spokenText = voice;
			_voice.clip = Resources.Load<AudioClip>(voice);
			_voice.Play();
			if (onSpokenTextStart != null)
			{
				onSpokenTextStart(voice);
			}
		}
		GoToAndPlay(label, label + "_end", false, () =>
		{
			StopSpeaking();
			// Idle first: the callback may start his next animation.
			GoToAndPlay(IDLE, IDLE + "_end", true);
			if (callback != null)
			{
				callback();
			}
		});
	}

	private void StopSpeaking()
	{
		if (_spokenText == null)
		{
			return;
		}
		string spoken = _spokenText;
		_spokenText = null;
		_voice.Stop();
		if (onSpokenTextStop != null)
		{
			onSpokenTextStop(spoken);
		}
	}
}
