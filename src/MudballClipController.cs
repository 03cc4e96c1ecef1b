/// <summary>
/// The clip of the mudball machine: shows the ball that is loaded, as the player makes it.
/// </summary>
public class MudballClipController : SortedEntityAnimationController
{
	public void Show(MudballWallColors color, MudballWallShapes shape, MudballWallColors fillColor)
	{
		Clip.visible = true;
		GoToAndStop(MudballController.LookLabel(color, shape, fillColor));
	}

	/// <summary>
	/// The clip is empty once its ball is fired.
	/// </summary>
	public void Hide()
	{
		Clip.visible = false;
	}
}
