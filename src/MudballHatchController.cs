/// <summary>
/// The five hatches along the top of the wall; a hatch opens to let a boulder out.
/// </summary>
public class MudballHatchController : SortedEntityAnimationController
{
	/// <summary>
	/// Opens hatch 0 to 4 (left to right) and lets it close again.
	/// </summary>
	public void PlayHatchAnimation(int hatch)
	{
		string label = "hatch" + hatch;
		GoToAndPlay(label, label + "_end");
	}
}
