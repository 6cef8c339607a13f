// Replacement of JSONObject: a JSON tree (objects, arrays, strings, numbers, bools, null); parsing is System.Text.Json's, printing writes valid JSON.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject {
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL, BAKED }

	public Type type = Type.NULL;
	public List<JSONObject> list;
	public List<string> keys;
	public string str;
	public float n;
	public long i;
	public bool useInt;
	public bool b;

	public JSONObject() { }

	public JSONObject(Type t) {
		type = t;
		if (t == Type.OBJECT || t == Type.ARRAY) {
			list = new List<JSONObject>();
			if (t == Type.OBJECT) keys = new List<string>();
		}
	}

	/// <summary>
	/// storeExcessLevels is ignored here, and a document nested deeper than maxDepth (64 when
	/// maxDepth is not positive) fails to parse and leaves a NULL object, where the library's
	/// parser stops at maxDepth and, with storeExcessLevels, keeps the deeper levels as BAKED text.
	/// </summary>
	public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false) {
		if (string.IsNullOrWhiteSpace(str)) return;
		try {
			JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = !strict, CommentHandling = strict ? JsonCommentHandling.Disallow : JsonCommentHandling.Skip, MaxDepth = maxDepth > 0 ? maxDepth : 0 };
			using (JsonDocument doc = JsonDocument.Parse(str, options)) From(doc.RootElement);
		} catch (JsonException) {
			type = Type.NULL;
			list = null;
			keys = null;
		}
	}

	public static implicit operator bool(JSONObject o) {
		return o != null;
	}

	public int Count {
		get { return list == null ? -1 : list.Count; }
	}

	public bool IsNull { get { return type == Type.NULL; } }
	public bool IsNumber { get { return type == Type.NUMBER; } }
	public bool IsString { get { return type == Type.STRING; } }
	public bool IsBool { get { return type == Type.BOOL; } }
	public bool IsObject { get { return type == Type.OBJECT; } }
	public bool IsArray { get { return type == Type.ARRAY; } }

	public JSONObject this[string key] {
		get { return GetField(key); }
	}

	public JSONObject this[int index] {
		get { return list != null && index >= 0 && index < list.Count ? list[index] : null; }
	}

	/// <summary>
	/// A null obj is appended as it is in this stub; the library's Add does nothing for null.
	/// </summary>
	public void Add(JSONObject obj) {
		if (type != Type.ARRAY) {
			type = Type.ARRAY;
			list = list ?? new List<JSONObject>();
		}
		list.Add(obj);
	}

	public void AddField(string name, bool val) { AddField(name, new JSONObject { type = Type.BOOL, b = val }); }
	public void AddField(string name, float val) { AddField(name, new JSONObject { type = Type.NUMBER, n = val, i = (long)val }); }
	public void AddField(string name, int val) { AddField(name, (long)val); }
	public void AddField(string name, long val) { AddField(name, new JSONObject { type = Type.NUMBER, n = val, i = val, useInt = true }); }
	public void AddField(string name, string val) { AddField(name, val == null ? new JSONObject() : new JSONObject { type = Type.STRING, str = val }); }

	/// <summary>
	/// On an ARRAY this stub appends obj and drops the name, where the library turns the array into
	/// an object keyed by the indices ("0", "1", …); a null obj is stored as a NULL object here,
	/// and the library adds nothing for it.
	/// </summary>
	public void AddField(string name, JSONObject obj) {
		if (type != Type.OBJECT) {
			if (type == Type.ARRAY) {
				list.Add(obj);
				return;
			}
			type = Type.OBJECT;
			list = new List<JSONObject>();
			keys = new List<string>();
		}
		keys.Add(name);
		list.Add(obj ?? new JSONObject());
	}

	public void SetField(string name, bool val) { SetField(name, new JSONObject { type = Type.BOOL, b = val }); }

	public void SetField(string name, JSONObject obj) {
		if (HasField(name)) list[keys.IndexOf(name)] = obj ?? new JSONObject();
		else AddField(name, obj);
	}

	public void RemoveField(string name) {
		if (!HasField(name)) return;
		int index = keys.IndexOf(name);
		keys.RemoveAt(index);
		list.RemoveAt(index);
	}

	public bool HasField(string name) {
		return type == Type.OBJECT && keys != null && keys.Contains(name);
	}

	public bool HasFields(string[] names) {
		foreach (string name in names) {
			if (!HasField(name)) return false;
		}
		return true;
	}

	public JSONObject GetField(string name) {
		return HasField(name) ? list[keys.IndexOf(name)] : null;
	}

	public bool GetField(ref bool field, string name) {
		JSONObject o = GetField(name);
		if (o == null || o.type != Type.BOOL) return false;
		field = o.b;
		return true;
	}

	public bool GetField(ref float field, string name) {
		JSONObject o = GetField(name);
		if (o == null || o.type != Type.NUMBER) return false;
		field = o.n;
		return true;
	}

	public bool GetField(ref int field, string name) {
		JSONObject o = GetField(name);
		if (o == null || o.type != Type.NUMBER) return false;
		field = o.useInt ? (int)o.i : (int)o.n;
		return true;
	}

	public bool GetField(ref long field, string name) {
		JSONObject o = GetField(name);
		if (o == null || o.type != Type.NUMBER) return false;
		field = o.useInt ? o.i : (long)o.n;
		return true;
	}

	public bool GetField(ref uint field, string name) {
		JSONObject o = GetField(name);
		if (o == null || o.type != Type.NUMBER) return false;
		field = o.useInt ? (uint)o.i : (uint)o.n;
		return true;
	}

	public bool GetField(ref string field, string name) {
		JSONObject o = GetField(name);
		if (o == null || o.type != Type.STRING) return false;
		field = o.str;
		return true;
	}

	public string Print(bool pretty = false) {
		using (MemoryStream stream = new MemoryStream()) {
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = pretty, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) Write(writer);
			return Encoding.UTF8.GetString(stream.ToArray());
		}
	}

	public override string ToString() {
		return Print();
	}

	void From(JsonElement e) {
		switch (e.ValueKind) {
			case JsonValueKind.Object:
				type = Type.OBJECT;
				list = new List<JSONObject>();
				keys = new List<string>();
				foreach (JsonProperty p in e.EnumerateObject()) {
					JSONObject child = new JSONObject();
					child.From(p.Value);
					keys.Add(p.Name);
					list.Add(child);
				}
				break;
			case JsonValueKind.Array:
				type = Type.ARRAY;
				list = new List<JSONObject>();
				foreach (JsonElement item in e.EnumerateArray()) {
					JSONObject child = new JSONObject();
					child.From(item);
					list.Add(child);
				}
				break;
			case JsonValueKind.String:
				type = Type.STRING;
				str = e.GetString();
				break;
			case JsonValueKind.Number:
				type = Type.NUMBER;
				useInt = e.TryGetInt64(out i);
				n = useInt ? i : (float)e.GetDouble();
				if (!useInt) i = (long)n;
				break;
			case JsonValueKind.True:
			case JsonValueKind.False:
				type = Type.BOOL;
				b = e.GetBoolean();
				break;
		}
	}

	void Write(Utf8JsonWriter w) {
		switch (type) {
			case Type.OBJECT:
				w.WriteStartObject();
				for (int k = 0; k < list.Count; k++) {
					w.WritePropertyName(keys[k]);
					list[k].Write(w);
				}
				w.WriteEndObject();
				break;
			case Type.ARRAY:
				w.WriteStartArray();
				foreach (JSONObject item in list) item.Write(w);
				w.WriteEndArray();
				break;
			case Type.STRING:
			case Type.BAKED:
				if (type == Type.BAKED) w.WriteRawValue(str);
				else w.WriteStringValue(str);
				break;
			case Type.NUMBER:
				if (useInt) w.WriteNumberValue(i);
				else if (float.IsNaN(n) || float.IsInfinity(n)) w.WriteNullValue();
				else w.WriteRawValue(n.ToString("R", CultureInfo.InvariantCulture));
				break;
			case Type.BOOL:
				w.WriteBooleanValue(b);
				break;
			default:
				w.WriteNullValue();
				break;
		}
	}
}
