/// <summary>
/// A Zoombini's voice: each ZoombiniSound is a clip of its own under audio/zmb/, played as a
/// sound effect.
/// </summary>
public static class ZoombiniSoundController {

	private const string BASE_PATH = "audio/zmb/";

	public static void PlaySound(ZoombiniController zc, ZoombiniSound sound) {
		SoundManager.instance.PlaySfxStr(BASE_PATH + sound);
	}
}
