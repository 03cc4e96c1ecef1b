/*
 * Turns lists of ints, strings or ISaveable items into JSON arrays and back; each reader walks the
 * array by index from 0 to Count - 1, so a list comes back in the order it was saved. Saveables
 * are rebuilt by making a blank item with new T() and letting its own FromJSON fill it.
 */
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Saves a list of numbers (ids, counts, levels), of texts or of saveable things as a JSON array
/// and reads it back.
/// </summary>
public static class JSONLists {
	public static JSONArray ToJSON(IEnumerable<int> values) {
		JSONArray array = new JSONArray();
		foreach(int value in values) {
			array.Add(new JSONData(value));
		}
		return array;
	}

	public static JSONArray ToJSON(IEnumerable<string> values) {
		JSONArray array = new JSONArray();
		foreach(string value in values) {
			array.Add(value);
		}
		return array;
	}

	public static List<int> IntsFromJSON(JSONNode array) {
		List<int> values = new List<int>();
		for(int i = 0; i < array.Count; i++) {
			// Each element is read by its position, so an array of [3, 7] gives back the list 3,
			// 7.
			values.Add(array[i].AsInt);
		}
		return values;
	}

	public static List<string> StringsFromJSON(JSONNode array) {
		List<string> values = new List<string>();
		for(int i = 0; i < array.Count; i++) {
			values.Add(array[i].Value);
		}
		return values;
	}

	public static JSONArray ToJSON<T>(IEnumerable<T> items) where T : ISaveable {
		JSONArray array = new JSONArray();
		foreach(T item in items) {
			array.Add(item.ToJSON());
		}
		return array;
	}

	public static List<T> SaveablesFromJSON<T>(JSONNode array) where T : ISaveable, new() {
		List<T> items = new List<T>();
		for(int i = 0; i < array.Count; i++) {
			// The new() constraint lets each element get a fresh, empty item before FromJSON fills
			// it.
			T item = new T();
			item.FromJSON(array[i]);
			items.Add(item);
		}
		return items;
	}
}
