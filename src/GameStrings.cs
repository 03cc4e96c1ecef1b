/// <summary>
/// The interface texts (buttons, titles, dialogs, plaques), loaded from Resources "Main/GameStrings".
/// </summary>
public class GameStrings : LocalizedStrings {
	/// <summary>
	/// An id the asset lacks comes back as itself, so a missing text shows where it is used.
	/// </summary>
	public string GetGameString(string id, Language language) {
		string text = Find(id, language);
		return text != null ? text : id;
	}
}
