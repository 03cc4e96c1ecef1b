using System;
using UnityEngine;

/// <summary>
/// The seesaw catapult at the foot of the wall. Zoombinis cross its plank to take a seat; a boulder
/// landing on the far end flings the front one over the wall.
/// </summary>
public class MudballCatapultController : SortedEntityAnimationController
{
	/// <summary>
	/// The end of the plank, where a crossing Zoombini steps off to its seat.
	/// </summary>
	[SerializeField]
	private Transform _crossEnd;
	/// <summary>
	/// The top of a flight, above the wall.
	/// </summary>
	[SerializeField]
	private Transform _flightTop;
	/// <summary>
	/// Where a flung Zoombini comes down on top of the wall.
	/// </summary>
	[SerializeField]
	private Transform _landing;

	public void PlayCrossAnimation(ZoombiniController zc, Action callback)
	{
		MoveThen(zc, new Vector3[] { _crossEnd.position }, callback);
	}

	/// <summary>
	/// The catapult throws with the boulder of that type (0 to 2); the callback runs when the
	/// Zoombini lands on the wall.
	/// </summary>
	public void PlayLaunchAnimation(ZoombiniController zc, int boulderType, int zoombinisLaunched, Action callback)
	{
		string label = "launch" + boulderType;
		GoToAndPlay(label, label + "_end");
		zc.PlayAnimation(ZoombiniAnimations.FLY, true);
		MoveThen(zc, new Vector3[] { _flightTop.position, _landing.position }, callback);
	}

	private static void MoveThen(ZoombiniController zc, Vector3[] path, Action callback)
	{
		Action arrived = null;
		arrived = delegate() {
			zc.zoombiniTweenComplete -= arrived;
			callback();
		};
		zc.zoombiniTweenComplete += arrived;
		zc.TweenAlongPath(path);
	}
}
