using System;

/// <summary>
/// A cart of the mirror machine. Its clip rolls it in ("enter" to "position1"/"position2"), takes a
/// Zoombini from the platform ("start" to "position3_N") and leaves ("position3_N_exit"). On the way
/// the clip passes the frames that raise its events: "layerSwitch" (the cart comes in front of the
/// machine), "layerSwitchFurther" (and further in front) and "zmbSmackGem" (a rejected Zoombini hits
/// the gem).
/// </summary>
public class MirrorMachineCartAnimationController : EntityAnimationController {

	public event Action OnLayerSwitch;
	public event Action OnLayerSwitchFurther;
	public event Action OnZMBSmackGem;

	protected override void Start() {
		base.Start();
		Clip.addFrameScript("layerSwitch", e => Raise(OnLayerSwitch));
		Clip.addFrameScript("layerSwitchFurther", e => Raise(OnLayerSwitchFurther));
		Clip.addFrameScript("zmbSmackGem", e => Raise(OnZMBSmackGem));
	}

	private static void Raise(Action handler) {
		if(handler != null) {
			handler();
		}
	}
}
