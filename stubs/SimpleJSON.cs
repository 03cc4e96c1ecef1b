// Stand-in for the SimpleJSON library (namespace SimpleJSON): a small working JSON tree with a
// parser (System.Text.Json reads the text) and a writer (ToString gives JSON text). Base64 saving
// is the Base64 of that text in UTF-8. Asking an object for a key it lacks, or an array for an
// index past its end, gives null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON {

	public static class JSON {
		/// <summary>The tree of a JSON text; throws on text that isn't JSON.</summary>
		public static JSONNode Parse(string json) {
			using(JsonDocument doc = JsonDocument.Parse(json)) return Read(doc.RootElement);
		}

		private static JSONNode Read(JsonElement e) {
			switch(e.ValueKind) {
				case JsonValueKind.Object:
					JSONClass obj = new JSONClass();
					foreach(JsonProperty p in e.EnumerateObject()) obj.Add(p.Name, Read(p.Value));
					return obj;
				case JsonValueKind.Array:
					JSONArray arr = new JSONArray();
					foreach(JsonElement item in e.EnumerateArray()) arr.Add(Read(item));
					return arr;
				case JsonValueKind.String:
					return new JSONData(e.GetString());
				default: // number, true, false, null: kept as written
					return JSONData.Literal(e.GetRawText());
			}
		}
	}

	/// <summary>A node of the tree: an object (JSONClass), an array (JSONArray) or a value (JSONData).</summary>
	public abstract class JSONNode {
		private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public virtual JSONNode this[string key] {
			get { return null; }
			set { throw new InvalidOperationException("Not a JSON object: " + this); }
		}

		public virtual JSONNode this[int index] {
			get { return null; }
			set { throw new InvalidOperationException("Not a JSON array: " + this); }
		}

		/// <summary>A value's text; "" for an object or array.</summary>
		public virtual string Value { get { return ""; } set { } }

		/// <summary>How many members or items; 0 for a value.</summary>
		public virtual int Count { get { return 0; } }

		public virtual void Add(string key, JSONNode item) { throw new InvalidOperationException("Not a JSON object: " + this); }
		public virtual void Add(JSONNode item) { throw new InvalidOperationException("Not a JSON array: " + this); }

		public int AsInt {
			get { return int.TryParse(Value, NumberStyles.Integer, Inv, out int i) ? i : (int)AsFloat; }
			set { SetLiteral(value.ToString(Inv)); }
		}

		public float AsFloat {
			get { return float.TryParse(Value, NumberStyles.Float, Inv, out float f) ? f : 0f; }
			set { SetLiteral(value.ToString("R", Inv)); }
		}

		public bool AsBool {
			get { return bool.TryParse(Value, out bool b) ? b : AsInt != 0; }
			set { SetLiteral(value ? "true" : "false"); }
		}

		/// <summary>Sets a value written without quotes (a number or true/false).</summary>
		internal virtual void SetLiteral(string text) { Value = text; }

		public static implicit operator JSONNode(string s) { return s == null ? null : new JSONData(s); }
		public static implicit operator string(JSONNode node) { return node == null ? null : node.Value; }

		/// <summary>The node as JSON text.</summary>
		public abstract override string ToString();

		public string SaveToBase64() { return Convert.ToBase64String(Encoding.UTF8.GetBytes(ToString())); }

		public static JSONNode LoadFromBase64(string base64) { return JSON.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(base64))); }

		internal static string Write(JSONNode node) { return node == null ? "null" : node.ToString(); }

		private static readonly JsonSerializerOptions Plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		internal static string Quote(string s) { return JsonSerializer.Serialize(s, Plain); }
	}

	/// <summary>A JSON object: members by key, in the order they were added.</summary>
	public class JSONClass : JSONNode {
		private readonly List<KeyValuePair<string, JSONNode>> _members = new List<KeyValuePair<string, JSONNode>>();

		public override JSONNode this[string key] {
			get { int i = IndexOf(key); return i < 0 ? null : _members[i].Value; }
			set { Add(key, value); }
		}

		public override int Count { get { return _members.Count; } }

		/// <summary>Adds the member, or replaces the one of that key.</summary>
		public override void Add(string key, JSONNode item) {
			int i = IndexOf(key);
			if(i < 0) _members.Add(new KeyValuePair<string, JSONNode>(key, item));
			else _members[i] = new KeyValuePair<string, JSONNode>(key, item);
		}

		private int IndexOf(string key) { return _members.FindIndex(m => m.Key == key); }

		public override string ToString() {
			return "{" + string.Join(",", _members.Select(m => Quote(m.Key) + ":" + Write(m.Value))) + "}";
		}
	}

	/// <summary>A JSON array: items in order.</summary>
	public class JSONArray : JSONNode {
		private readonly List<JSONNode> _items = new List<JSONNode>();

		/// <summary>The item at the index; setting past the end adds it at the end.</summary>
		public override JSONNode this[int index] {
			get { return index >= 0 && index < _items.Count ? _items[index] : null; }
			set { if(index >= 0 && index < _items.Count) _items[index] = value; else _items.Add(value); }
		}

		public override int Count { get { return _items.Count; } }

		public override void Add(JSONNode item) { _items.Add(item); }

		public override string ToString() { return "[" + string.Join(",", _items.Select(Write)) + "]"; }
	}

	/// <summary>A JSON value: a string, or a number, true, false or null kept as written.</summary>
	public class JSONData : JSONNode {
		private string _value;
		private bool _literal;

		public JSONData(string value) { _value = value ?? ""; }
		public JSONData(int value) { AsInt = value; }
		public JSONData(float value) { AsFloat = value; }
		public JSONData(bool value) { AsBool = value; }

		internal static JSONData Literal(string text) { JSONData d = new JSONData(""); d.SetLiteral(text); return d; }

		/// <summary>Setting it makes the value a string.</summary>
		public override string Value {
			get { return _value; }
			set { _value = value ?? ""; _literal = false; }
		}

		internal override void SetLiteral(string text) { _value = text; _literal = true; }

		public override string ToString() { return _literal ? _value : Quote(_value); }
	}
}
