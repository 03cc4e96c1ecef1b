/*
 * Fades a sprite's alpha with iTween, either as a looping 0-to-1 ping-pong glow that can be
 * started and stopped, or as a one-off blink coroutine. Both tweens report their values through
 * OnFadeUpdate, which writes them into the renderer cached in Awake.
 */
using UnityEngine;
using System.Collections;

public class SpriteFader : MonoBehaviour
{
	///A reference to the sprite renderer.
	private SpriteRenderer _theSprite;
	
	#region MonoBehaviour Behavior
	
	void Awake()
	{
		_theSprite = gameObject.GetComponent<SpriteRenderer>();
	}
	
	void OnDestroy()
	{
		// Stops all tweens on this object so none calls OnFadeUpdate after destruction.
		iTween.Stop(this.gameObject);
	}
	
	#endregion
	
	//Starts consistent blinking.
	public void StartFadeLoop(bool ignoreTimescale = false)
	{
		_theSprite.gameObject.SetActive(true);
		
		//Start the sprite fully transparent.
		Color c = _theSprite.color; c.a = 0; _theSprite.color = c;
		Hashtable tweenParams = new Hashtable();
		// The name lets StopFadeLoop stop only this tween.
		tweenParams.Add("name", "glow");
		tweenParams.Add("from", 0f);
		tweenParams.Add("to", 1f);
		tweenParams.Add("time", 0.5f);
		tweenParams.Add("easetype", iTween.EaseType.linear);
		// Ping-pong over 0.5 s gives one full fade in and out per second.
		tweenParams.Add("looptype", iTween.LoopType.pingPong);
		// iTween calls this method by name on the target object, so renaming OnFadeUpdate breaks
		// both fades.
		tweenParams.Add("onupdate", "OnFadeUpdate");
		tweenParams.Add("ignoretimescale", ignoreTimescale);
		iTween.ValueTo(this.gameObject, tweenParams);
	}
	
	//Stops consistent blinking.
	public void StopFadeLoop()
	{
		iTween.StopByName(_theSprite.gameObject, "glow");
		_theSprite.gameObject.SetActive(false);
	}
	
	//Applies the tweened alpha to the sprite.
	private void OnFadeUpdate(float alpha)
	{
		Color color = _theSprite.color;
		color.a = alpha;
		_theSprite.color = color;
	}
	
	//Perform a single blink for the fader.
	public IEnumerator DoSingleBlink()
	{
		// Blink cycle: fade out 0.25 s, hold 0.1 s, fade in 0.25 s, then pause 0.5 s, about 1.1 s
		// in all.
		float fadeTime = 0.25f;
		float pauseTime = 0.5f;
		Hashtable tweenParams = new Hashtable();
		tweenParams.Add("name", "fade");
		tweenParams.Add("from", 1f);
		tweenParams.Add("to", 0f);
		tweenParams.Add("time", fadeTime);
		tweenParams.Add("easetype", iTween.EaseType.linear);
		tweenParams.Add("onupdate", "OnFadeUpdate");
		iTween.ValueTo(this.gameObject, tweenParams);
		yield return new WaitForSeconds(fadeTime);
		yield return new WaitForSeconds(0.1f);
		tweenParams = new Hashtable();
		tweenParams.Add("name", "fade");
		tweenParams.Add("from", 0f);
		tweenParams.Add("to", 1f);
		tweenParams.Add("time", fadeTime);
		tweenParams.Add("easetype", iTween.EaseType.linear);
		tweenParams.Add("onupdate", "OnFadeUpdate");
		iTween.ValueTo(this.gameObject, tweenParams);
		yield return new WaitForSeconds(fadeTime);
		yield return new WaitForSeconds(pauseTime);
		yield return null;
	}
}
