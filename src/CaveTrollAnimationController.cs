using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Acts out a cave troll: its intro and outro animations (picked at random from the clip labels
/// given), and answering a Zoombini. Given the walking Zoombini, the troll waits until it steps
/// into one of its trigger regions and logs its ResponseEvent there, once: an accept lets the
/// Zoombini walk on; a rejection (armed with EnableTriggerRegions(true) and the path's reject
/// animation) stops it, plays the reject animation and then sends the Zoombini to where that
/// animation throws it.
/// </summary>
public class CaveTrollAnimationController : SortedEntityAnimationController
{
	/// <summary>Reject animations (PathAnimationName) and the mover each ends with; any other name sends the Zoombini back to its start.</summary>
	private static readonly Dictionary<string, Action<ZoombiniController>> REJECT_MOVES = new Dictionary<string, Action<ZoombiniController>> {
		{ "reject_upper_left", StoneColdCavesController.MoveZoombiniToUpperLeftRejectPoint },
		{ "reject_lower_left", StoneColdCavesController.MoveZoombiniToLowerLeftRejectPoint },
		{ "reject_upper_right", StoneColdCavesController.MoveZoombiniToUpperRightRejectPoint },
		{ "reject_lower_right", StoneColdCavesController.MoveZoombiniToLowerRightRejectPoint }
	};

	[SerializeField]
	private string[] _introAnimations = new string[0];
	[SerializeField]
	private string[] _outroAnimations = new string[0];
	/// <summary>Where the troll catches a Zoombini on each path it guards.</summary>
	[SerializeField]
	private Collider2D[] _triggerRegions = new Collider2D[0];

	public bool HasPlayedIntro { get; private set; }
	/// <summary>The log event of the troll's answer to the Zoombini it was last given.</summary>
	public ZMBLogData ResponseEvent { get; set; }
	public string PathAnimationName { get; set; }
	/// <summary>The Zoombini to answer once it reaches a trigger region.</summary>
	public ZoombiniController Zoombini { get; set; }

	protected override void Update()
	{
		base.Update();
		if(Zoombini != null && InTriggerRegion(Zoombini.transform.position))
		{
			ZoombiniController zc = Zoombini;
			Zoombini = null;
			MainController.Instance.DataArcadeLog(ResponseEvent);
			if(ResponseEvent.eventType == ZMBLogEventType.OBJECT_MOVE_ACCEPTED)
			{
				return;
			}
			EnableTriggerRegions(false);
			zc.StopTweening();
			Action<ZoombiniController> move;
			if(!REJECT_MOVES.TryGetValue(PathAnimationName, out move))
			{
				move = StoneColdCavesController.MoveZoombiniBackToStart;
			}
			GoToAndPlay(PathAnimationName, PathAnimationName + "_end", false, () => move(zc));
		}
	}

	private bool InTriggerRegion(Vector3 position)
	{
		foreach(Collider2D region in _triggerRegions)
		{
			if(region.OverlapPoint(position))
				return true;
		}
		return false;
	}

	public void EnableTriggerRegions(bool enable)
	{
		foreach(Collider2D region in _triggerRegions)
		{
			region.enabled = enable;
		}
	}

	public void PlayRandomIntroAnimation(Action callback)
	{
		HasPlayedIntro = true;
		PlayRandom(_introAnimations, callback);
	}

	public bool HasOutroAnimation()
	{
		return _outroAnimations.Length > 0;
	}

	public void PlayRandomOutroAnimation(Action callback)
	{
		PlayRandom(_outroAnimations, callback);
	}

	private void PlayRandom(string[] labels, Action callback)
	{
		string label = labels[UnityEngine.Random.Range(0, labels.Length)];
		GoToAndPlay(label, label + "_end", false, callback);
	}
}
