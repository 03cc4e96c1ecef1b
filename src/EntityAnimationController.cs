using UnityEngine;
using System;
using System.Collections.Generic;
using pumpkin.display;

/// <summary>
/// Plays the movie clip on its object by ranges: from a start frame (or label) to an end one, once
/// and then a callback, or looping. Frames are counted from 0, as the clip counts them. Commands
/// can be set on frames; they run each time the playhead passes that frame until removed.
/// </summary>
[RequireComponent(typeof(MovieClipBehaviour))]
public class EntityAnimationController : MonoBehaviour {

	protected MovieClip _clip;

	private Dictionary<int, Action> _frameCommands = new Dictionary<int, Action>();
	private bool _playingRange;
	private int _startFrame;
	private int _endFrame;
	private int _askedEndFrame;
	private int _startedOnFrame;
	private bool _loop;
	private Action _onComplete;
	/// <summary>The last frame whose commands have run; a range's play starts just before its start.</summary>
	private int _lastFrame = -1;

	public virtual MovieClip Clip {
		get {
			if(_clip == null) {
				_clip = GetComponent<MovieClipBehaviour>().movieClip;
			}
			return _clip;
		}
	}

	protected virtual void Start() {
	}

	protected virtual void OnDestroy() {
	}

	/// <summary>
	/// Follows the playhead: runs the commands of the frames it passed and ends or loops the range
	/// once the end frame is reached (or the clip ran past its last frame back to its first).
	/// </summary>
	protected virtual void Update() {
		if(!_playingRange || Time.frameCount == _startedOnFrame) {
			return;
		}
		int frame = Clip.currentFrame;
		bool atEnd = frame >= _endFrame || frame < _startFrame;
		// At the end, the frames up to the asked end count as passed, even past the clip's last frame.
		RunCommands(atEnd ? _askedEndFrame : frame);
		if(!atEnd) {
			return;
		}
		if(_loop) {
			GoToAndPlay(_startFrame, _askedEndFrame, true, _onComplete);
			return;
		}
		_playingRange = false;
		Clip.stop();
		Action callback = _onComplete;
		_onComplete = null;
		if(callback != null) {
			callback();
		}
	}

	private void RunCommands(int upTo) {
		for(int f = _lastFrame + 1; f <= upTo; f++) {
			Action command;
			if(_frameCommands.TryGetValue(f, out command)) {
				command();
			}
		}
		_lastFrame = upTo;
	}

	/// <summary>Plays from startFrame to endFrame; a loop starts over at the end, else the clip stops there and callback runs.</summary>
	public void GoToAndPlay(int startFrame, int endFrame, bool loop = false, Action callback = null) {
		_startFrame = startFrame;
		_askedEndFrame = endFrame;
		// An end past the clip's last frame ends on its last frame.
		_endFrame = Mathf.Max(startFrame, Mathf.Min(endFrame, Clip.totalFrames - 1));
		_startedOnFrame = Time.frameCount;
		_loop = loop;
		_onComplete = callback;
		_playingRange = true;
		_lastFrame = startFrame - 1;
		Clip.currentFrame = startFrame;
		RunCommands(Clip.currentFrame);
		Clip.play();
	}

	/// <summary>Plays from the start label to the end label (usually "&lt;label&gt;_end").</summary>
	public void GoToAndPlay(string startLabel, string endLabel, bool loop = false, Action callback = null) {
		GoToAndPlay(Clip.getFrameLabel(startLabel), Clip.getFrameLabel(endLabel), loop, callback);
	}

	public void GoToAndPlayByIndex(int startIndex, int endIndex, bool loop = false, Action callback = null) {
		GoToAndPlay(startIndex, endIndex, loop, callback);
	}

	public void GoToAndStop(string label) {
		SetFrameAndStop(Clip.getFrameLabel(label));
	}

	/// <summary>Goes to the frame and plays on freely (no range, no callback).</summary>
	public void SetFrameAndPlay(int frame) {
		_playingRange = false;
		Clip.currentFrame = frame;
		Clip.play();
	}

	public void SetFrameAndStop(int frame) {
		_playingRange = false;
		Clip.currentFrame = frame;
		Clip.stop();
	}

	/// <summary>Sets the command run when a range's play passes the frame (replacing the one set before).</summary>
	public void AddFrameCommand(Action command, int frame) {
		_frameCommands[frame] = command;
	}

	public void RemoveFrameCommand(int frame) {
		_frameCommands.Remove(frame);
	}
}
