using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The data of the Zoombini animations that an area syncs to its own clips (read by the area's
/// animation sync); loaded from Resources/CustomAnimations. An animation belongs to a set (e.g.
/// one per foot type) and is the position of the moved object on each of its frames.
/// </summary>
public class CustomZoombiniAnimations : ScriptableObject {

	[Serializable]
	public class Frame {
		public float x;
		public float y;
	}

	[Serializable]
	public class Animation {
		public string set;
		public string name;
		public Frame[] frames;
	}

	public List<Animation> animations = new List<Animation>();

	public Frame[] GetFrames(string setName, string animationName) {
		return animations.Find(a => a.set == setName && a.name == animationName).frames;
	}
}
