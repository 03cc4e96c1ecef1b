/// <summary>
/// Captions for narration, by the sound file's name, loaded from Resources "Main/CaptionStrings".
/// </summary>
public class CaptionStrings : LocalizedStrings {
	/// <summary>
	/// Empty when the file has no caption, which MainController reads as "show nothing".
	/// </summary>
	public string GetCaptionString(string filename, Language language) {
		string text = Find(filename, language);
		return text != null ? text : string.Empty;
	}
}
