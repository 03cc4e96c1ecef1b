/*
 * Drop target that pulses a child glow sprite while shown, but only when drops are enabled, and
 * stops the glow on hide.
 */
using UnityEngine;

public class RestStopDropTargetController : DropTargetController
{
	//Reference to the sprite glow to display.
	private SpriteFader _glow;
	
	public override void Start()
	{
		_glow = gameObject.GetComponentInChildren<SpriteFader>();
		base.Start();
	}
	
	public override void Show()
	{
		if(_glow != null && DropEnabled)
		{
			_glow.StartFadeLoop();
		}
		
		base.Show();
	}
	
	public override void Hide()
	{
		if(_glow != null)
		{
			_glow.StopFadeLoop();
		}
		
		base.Hide();
	}
}
