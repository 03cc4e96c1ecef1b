/*
 * Contract for objects that serialise to and restore from a SimpleJSON node.
 */
using SimpleJSON;

public interface ISaveable {
	JSONNode ToJSON();
	void FromJSON(JSONNode input);
}
