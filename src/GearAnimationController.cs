/*
 * Runs a gear clip; when stopped on its last frame, the clip is rewound to frame 0.
 */
using UnityEngine;

public class GearAnimationController : SortedEntityAnimationController {

    public void BeginGearAnimation()
    {
        Clip.play();
    }
		
	public void EndGearAnimation()
	{
		Clip.stop ();
		if (Clip.currentFrame == Clip.totalFrames - 1) {
			Clip.currentFrame = 0;
		}
	}
}
