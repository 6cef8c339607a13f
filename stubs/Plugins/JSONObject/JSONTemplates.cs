// Replacement of JSONObject's JSONTemplates: Vector3 and Quaternion to and from JSON objects.
using UnityEngine;

public static class JSONTemplates {
	public static JSONObject FromVector3(Vector3 v) {
		JSONObject o = new JSONObject(JSONObject.Type.OBJECT);
		o.AddField("x", v.x);
		o.AddField("y", v.y);
		o.AddField("z", v.z);
		return o;
	}

	public static Vector3 ToVector3(JSONObject obj) {
		return new Vector3(Get(obj, "x"), Get(obj, "y"), Get(obj, "z"));
	}

	public static JSONObject FromQuaternion(Quaternion q) {
		JSONObject o = new JSONObject(JSONObject.Type.OBJECT);
		o.AddField("w", q.w);
		o.AddField("x", q.x);
		o.AddField("y", q.y);
		o.AddField("z", q.z);
		return o;
	}

	public static Quaternion ToQuaternion(JSONObject obj) {
		return new Quaternion(Get(obj, "x"), Get(obj, "y"), Get(obj, "z"), Get(obj, "w"));
	}

	static float Get(JSONObject obj, string name) {
		float v = 0f;
		if (obj != null) obj.GetField(ref v, name);
		return v;
	}
}
