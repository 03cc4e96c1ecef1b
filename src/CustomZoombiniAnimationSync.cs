using UnityEngine;
using System;

/// <summary>
/// Moves a Zoombini (or any object) along a custom animation from CustomZoombiniAnimations: in
/// step with an animation controller's clip (SyncAndPlay: the clip plays from the begin label to
/// the end label and each of its frames places the object on the matching frame of the data), or
/// at a frame rate of its own (CustomAnimationUpdate). A relative animation's positions are
/// offsets from where the object stood when it began; otherwise they are its local position.
/// While synced, a Zoombini holds its SYNCED pose.
/// </summary>
[Serializable]
public class CustomZoombiniAnimationSync {

	/// <summary>The clip that SyncAndPlay follows (set by the scene, or by SetAnimationController).</summary>
	[SerializeField]
	private EntityAnimationController _animationController;

	private ZoombiniController _zoombini;
	private GameObject _syncedObject;
	private string _beginFrameName;
	private string _endFrameName;
	private CustomZoombiniAnimations.Frame[] _frames;
	private bool _relative;
	private Vector3 _origin;

	internal int FrameCount {
		get { return _frames.Length; }
	}

	public void SetSyncedZoombiniController(ZoombiniController zc) {
		_zoombini = zc;
		_syncedObject = zc.gameObject;
	}

	public void ClearSyncedZoombiniController() {
		_zoombini = null;
		_syncedObject = null;
	}

	public void SetSyncedGameObject(GameObject go) {
		_syncedObject = go;
	}

	public void SetAnimationController(EntityAnimationController animationController) {
		_animationController = animationController;
	}

	/// <summary>The clip range to follow; with no end label it ends at "&lt;begin&gt;_end".</summary>
	public void SetAnimationBeginFrameName(string beginFrameName, string endFrameName = null) {
		_beginFrameName = beginFrameName;
		_endFrameName = endFrameName ?? beginFrameName + "_end";
	}

	public int GetSyncedZoombiniFootValue() {
		return _zoombini.Data.GetTraitValue(ZoombiniAttributes.FEET);
	}

	/// <summary>Takes the frames of the set's animation from data (by default the shared ModuleControllerBase.CustomAnimationData).</summary>
	public void LoadDataForAnimation(string setName, string animationName, bool relative = true, CustomZoombiniAnimations data = null) {
		_frames = (data ?? ModuleControllerBase.CustomAnimationData).GetFrames(setName, animationName);
		_relative = relative;
	}

	/// <summary>Plays the clip range with the object in step; onComplete runs when the range ends.</summary>
	public void SyncAndPlay(Action onComplete = null) {
		EntityAnimationController animation = _animationController;
		int begin = animation.Clip.getFrameLabel(_beginFrameName);
		int end = animation.Clip.getFrameLabel(_endFrameName);
		Begin();
		for(int f = begin; f <= end; f++) {
			int frame = f - begin;
			animation.AddFrameCommand(() => ApplyFrame(frame), f);
		}
		animation.GoToAndPlay(begin, end, false, () => {
			for(int f = begin; f <= end; f++) {
				animation.RemoveFrameCommand(f);
			}
			ApplyFrame(FrameCount - 1);
			if(onComplete != null) {
				onComplete();
			}
		});
	}

	internal void Begin() {
		_origin = _syncedObject.transform.localPosition;
		if(_zoombini != null) {
			_zoombini.ShowSingleFrame(ZoombiniAnimations.SYNCED);
		}
	}

	/// <summary>Places the object on the frame (past the last one, on the last).</summary>
	internal void ApplyFrame(int frame) {
		CustomZoombiniAnimations.Frame f = _frames[Mathf.Min(frame, FrameCount - 1)];
		Transform t = _syncedObject.transform;
		Vector3 start = _relative ? _origin : Vector3.zero;
		t.localPosition = new Vector3(start.x + f.x, start.y + f.y, t.localPosition.z);
	}
}
