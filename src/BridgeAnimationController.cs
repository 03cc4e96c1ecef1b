using System;
using UnityEngine;

/// <summary>
/// One bridge of the Allergic Cliffs: its clip shows the bridge, the pegs of both faces (face 1 is
/// the lower bridge's, face 2 the upper's) and the collapse. A Zoombini synced to the bridge goes
/// with its animation: it walks over to the far end while the bridge plays a crossing, and is
/// knocked back while the face rejects it. IsPlaying holds from a play's start until its callback.
/// </summary>
public class BridgeAnimationController : SortedEntityAnimationController {

	/// <summary>The far end of the bridge, where a crossing Zoombini steps off.</summary>
	[SerializeField]
	private Transform _crossEnd;

	private ZoombiniController _syncedZoombini;
	private bool _playing;

	public bool IsPlaying {
		get { return _playing; }
	}

	public void SyncZoombiniToBridge(ZoombiniController zc) {
		_syncedZoombini = zc;
	}

	public void ClearSyncedZoombini() {
		_syncedZoombini = null;
	}

	public void PlayUpperBridgeZoombiniCrossAnimation(ZoombiniController zc, Action callback) {
		PlayCross("upper_cross", zc, callback);
	}

	public void PlayLowerBridgeZoombiniCrossAnimation(ZoombiniController zc, Action callback) {
		PlayCross("lower_cross", zc, callback);
	}

	/// <summary>The lower face rejects: the peg of that attempt (1 to 6) is put in.</summary>
	public void PlayFace1PegAnimation(int attempt, Action callback) {
		PlayPeg("face1_peg" + attempt, callback);
	}

	/// <summary>The upper face rejects: the peg of that attempt (1 to 6) is put in.</summary>
	public void PlayFace2PegAnimation(int attempt, Action callback) {
		PlayPeg("face2_peg" + attempt, callback);
	}

	/// <summary>The bridge falls and stays fallen.</summary>
	public void PlayBridgesCollapseAnimation(Action callback) {
		_playing = true;
		GoToAndPlay("collapse", "collapse_end", false, () => Finish(callback));
	}

	/// <summary>The crossing ends when the Zoombini reaches the far end.</summary>
	private void PlayCross(string label, ZoombiniController zc, Action callback) {
		_playing = true;
		SyncZoombiniToBridge(zc);
		GoToAndPlay(label, label + "_end");
		Action arrived = null;
		arrived = () => {
			zc.zoombiniTweenComplete -= arrived;
			Finish(callback);
		};
		zc.zoombiniTweenComplete += arrived;
		zc.TweenAlongPath(new Vector3[] { _crossEnd.position });
	}

	private void PlayPeg(string label, Action callback) {
		_playing = true;
		if(_syncedZoombini != null) {
			_syncedZoombini.PlayAnimation(ZoombiniAnimations.FALL_ON_BUTT);
		}
		GoToAndPlay(label, label + "_end", false, () => Finish(callback));
	}

	private void Finish(Action callback) {
		_playing = false;
		if(callback != null) {
			callback();
		}
	}
}
