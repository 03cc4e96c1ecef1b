using System;

/// <summary>
/// The squirrel who keeps the hotel: it explains the level in two parts before play (a tap skips
/// what is left: it stops and leaves the screen) and reacts when the day ends, pleased when every
/// Zoombini found a room, sorry when time ran out. Each level has its own clip ranges
/// ("level&lt;n&gt;_intro&lt;part&gt;", "level&lt;n&gt;_win", "level&lt;n&gt;_lose", each up to its "_end").
/// </summary>
public class SquirrelController : SortedEntityAnimationController
{
	public void PlayIntroAnimation(int puzzleLevel, int part, Action callback)
	{
		Play(string.Format("level{0}_intro{1}", puzzleLevel, part), callback);
	}

	/// <summary>Leaves the screen at once; the callback of the part that was playing is dropped.</summary>
	public void StopAndExitScreen()
	{
		Play("exit", null);
	}

	public void PlayCompleteAnimation(int puzzleLevel, bool allThrough, Action callback)
	{
		Play(string.Format("level{0}_{1}", puzzleLevel, allThrough ? "win" : "lose"), callback);
	}

	private void Play(string label, Action callback)
	{
		GoToAndPlay(label, label + "_end", false, callback);
	}
}
