/*
 * Fills a name field and a description field from an achievement in the chosen language.
 */
using UnityEngine;
using UnityEngine.UI;

public class SingleAchievementController : MonoBehaviour {

	#region Unity Inspector vars
	[SerializeField]	Text			_nameField;
	[SerializeField]	Text			_descriptionField;
	#endregion

	#region public
	public void DisplayAchievement(Achievement a, Language lang = Language.ENGLISH) {
		// Any language other than English, not only Spanish, uses the _es texts.
		if (lang == Language.ENGLISH) {
			_nameField.text = a.name_en;
			_descriptionField.text = a.description_en;
		} else {
			_nameField.text = a.name_es;
			_descriptionField.text = a.description_es;
		}
	}
	#endregion
}
