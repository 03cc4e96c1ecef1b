/// <summary>
/// Help texts by area and level, loaded from Resources "Main/Hints". An entry's id is the module's
/// name followed by "_" and the level index (e.g. "Toads_2"), or the module's name alone for a
/// text that holds at every level.
/// </summary>
public class Hints : LocalizedStrings {
	/// <summary>
	/// Empty when the area has no help, which hides the help button.
	/// </summary>
	public string GetHint(Module module, int level, Language language) {
		string text = Find(module + "_" + level, language);
		if(text == null) {
			text = Find(module.ToString(), language);
		}
		return text != null ? text : string.Empty;
	}
}
