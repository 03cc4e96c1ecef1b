using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Cheers a group: one by one, after a random pause of minDelay to maxDelay seconds each, every
/// Zoombini among the celebrants jumps (and with playSFX shouts hurray). Celebrations may overlap;
/// HaltCelebration stops them all.
/// </summary>
public class CelebrationController : SingletonBehavior<CelebrationController> {

	public void DoCelebration(List<MultipartBodyController> celebrants, bool playSFX = false, float minDelay = 0.15f, float maxDelay = 0.4f) {
		// A copy, as the group the list comes from may change while the cheer goes on.
		StartCoroutine(Celebrate(new List<MultipartBodyController>(celebrants), playSFX, minDelay, maxDelay));
	}

	public void HaltCelebration() {
		StopAllCoroutines();
	}

	private IEnumerator Celebrate(List<MultipartBodyController> celebrants, bool playSFX, float minDelay, float maxDelay) {
		foreach(MultipartBodyController body in celebrants) {
			yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));
			// Only Zoombinis cheer; a body that is gone or is no Zoombini is passed over.
			ZoombiniController zc = body as ZoombiniController;
			if(zc != null) {
				zc.PlayAnimation(ZoombiniAnimations.JUMP);
				if(playSFX) {
					ZoombiniSoundController.PlaySound(zc, ZoombiniSound.Hurray);
				}
			}
		}
	}
}
