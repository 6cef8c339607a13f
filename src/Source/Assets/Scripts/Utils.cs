// Game helpers: hierarchy walks and paths, parents, layers, cursor, the data folder, screenshots and cubemaps.
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public static class Utils {

	// The folder that holds Pollen.cfg, Save/ and LUA/: the install folder, parent of the player's data folder.
	public static string GetDataPath() {
		// The ".." segment is left in the string, not resolved, and the result always ends in a
		// slash, so callers such as WritePNG can append a folder name directly.
		return Application.dataPath + "/../";
	}

	// A string's hash that is the same in every run, as the game's runtime gave it (the save IDs rest on it).
	public static int GetStableHashCode(this string text) {
		// Starts at 17, and for each char computes hash * 31 + char code. For example, "A" (65)
		// gives 17 * 31 + 65 = 592, and an empty string gives 17. A null text throws in the
		// foreach.
		int hash = 17;
		// unchecked lets long strings wrap around on overflow instead of throwing in a checked
		// context, so the result stays the same.
		foreach (char c in text) hash = unchecked(hash * 31 + c);
		return hash;
	}

	public static bool IsMainScene() {
		// The match is a case-sensitive substring test, so any active scene whose name merely
		// contains "Main" counts.
		return SceneManager.GetActiveScene().name.Contains("Main");
	}

	public static void LockCursor(bool locked) {
		Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
	}

	public static void ShowCursor(bool visible) {
		Cursor.visible = visible;
	}

	public static void TraverseHierarchy(Transform root, Action<Transform> action) {
		// A null root does nothing. Otherwise the walk is depth-first with the parent first, and
		// children are visited in child-index order. Recursion depth equals hierarchy depth.
		if (root == null) return;
		action(root);
		for (int i = 0; i < root.childCount; i++) {
			TraverseHierarchy(root.GetChild(i), action);
		}
	}

	public static void TraverseAllGameObjects(Action<Transform> action) {
		// FindObjectsOfType returns only active objects, so inactive roots are skipped. Inactive
		// children of an active root are still reached through GetChild.
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>()) {
			// A walk starts only from scene roots, so each reachable transform is visited once.
			if (t.parent == null) TraverseHierarchy(t, action);
		}
	}

	public static List<T> GetAllComponentsFromHierarchy<T>(Transform root) where T : Component {
		List<T> result = new List<T>();
		// Results follow traversal order: the root's components first, then each child subtree.
		TraverseHierarchy(root, t => result.AddRange(t.gameObject.GetComponents<T>()));
		return result;
	}

	public static List<Component> GetAllComponentsFromHierarchy(Transform root, Type type) {
		List<Component> result = new List<Component>();
		TraverseHierarchy(root, t => {
			foreach (Component c in t.gameObject.GetComponents<Component>()) {
				// IsInstanceOfType also accepts subclasses and implementers of an interface type.
				if (type.IsInstanceOfType(c)) result.Add(c);
			}
		});
		return result;
	}

	// The first T on t or on one of its parents.
	public static T GetComponentFromParent<T>(Transform t) where T : Component {
		// The search begins at t itself, not its parent. A null t returns null.
		for (; t != null; t = t.parent) {
			T c = t.GetComponent<T>();
			if (c != null) return c;
		}
		return null;
	}

	public static bool IsParentInHierarchy(Transform t, Transform parent) {
		// The search starts at t's parent, so t never counts as its own parent. A null parent
		// never matches, so the call returns false.
		for (t = t != null ? t.parent : null; t != null; t = t.parent) {
			if (t == parent) return true;
		}
		return false;
	}

	public static GameObject GetRootObject(GameObject go) {
		Transform t = go.transform;
		while (t.parent != null) t = t.parent;
		return t.gameObject;
	}

	public static GameObject FindGameObject(string path) {
		return GameObject.Find(path);
	}

	public static string GetFullPathToObject(this GameObject go, string separator = "/") {
		string path = go.name;
		for (Transform t = go.transform.parent; t != null; t = t.parent) {
			// Names are prepended while climbing, giving a root-first path such as Root/Room/Lamp.
			path = t.name + separator + path;
		}
		return path;
	}

	public static Room GetParentRoomForObject(GameObject go) {
		return GetComponentFromParent<Room>(go.transform);
	}

	public static DimensionItem GetParentDimensionItemForObject(GameObject go) {
		return GetComponentFromParent<DimensionItem>(go.transform);
	}

	public static DimensionManager.Dimension GetParentDimensionForObject(GameObject go) {
		DimensionItem item = GetParentDimensionItemForObject(go);
		// UNDEFINED is returned when no DimensionItem exists on the object or any ancestor.
		return item != null ? item.existsIn : DimensionManager.Dimension.UNDEFINED;
	}

	public static void ChangeLayerForObjectAndChildren(GameObject go, string layer, List<string> excludeLayers = null) {
		ChangeLayerForObjectAndChildren(go, LayerMask.NameToLayer(layer), excludeLayers);
	}

	// Objects on one of excludeLayers keep their layer.
	public static void ChangeLayerForObjectAndChildren(GameObject go, int layer, List<string> excludeLayers = null) {
		TraverseHierarchy(go.transform, t => {
			// The exclusion test uses each object's own current layer. An excluded object keeps
			// its layer, but the walk still descends into its children and may change them.
			if (excludeLayers == null || !excludeLayers.Exists(name => LayerMask.NameToLayer(name) == t.gameObject.layer)) t.gameObject.layer = layer;
		});
	}

	public static void SetParent(GameObject child, GameObject parent, bool resetPosition = true, bool resetRotation = true, bool resetScale = true) {
		// A null parent is passed through, which moves the child to the scene root.
		SetParent(child.transform, parent != null ? parent.transform : null, resetPosition, resetRotation, resetScale);
	}

	public static void SetParent(Transform child, Transform parent, bool resetPosition = true, bool resetRotation = true, bool resetScale = true) {
		// Setting parent keeps the world pose. The optional resets that follow then snap the child
		// to the parent's origin, axes and unit scale.
		child.parent = parent;
		if (resetPosition) child.localPosition = Vector3.zero;
		if (resetRotation) child.localRotation = Quaternion.identity;
		if (resetScale) child.localScale = Vector3.one;
	}

	public static void SetGameObjectsActive(GameObject[] objects, bool active) {
		// A null array, or null entries within it, are skipped.
		if (objects == null) return;
		foreach (GameObject go in objects) {
			if (go != null) go.SetActive(active);
		}
	}

	public static bool IsInFront(Transform t, Transform target) {
		return IsInFront(t, target.position);
	}

	public static bool IsInFront(Transform t, Vector3 point) {
		// The test is a positive dot product with forward, so only direction matters, not
		// distance. A point exactly beside t, or at t's position, gives false.
		return Vector3.Dot(t.forward, point - t.position) > 0;
	}

	// True when a corner or the centre of the collider's bounds falls inside the camera's view.
	public static bool IsSeenByCamera(Camera cam, Collider collider) {
		if (cam == null || collider == null) return false;
		Bounds b = collider.bounds;
		// A camera inside the bounds counts as seeing the collider even when no sampled point is
		// on screen.
		if (b.Contains(cam.transform.position)) return true;
		for (int i = 0; i < 9; i++) {
			// Bits 0, 1 and 2 of i pick the sign of the extents on x, y and z. For example, i = 5
			// (binary 101) gives (+1, -1, +1). i = 8 is the centre.
			Vector3 p = i == 8 ? b.center : b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
			Vector3 v = cam.WorldToViewportPoint(p);
			// Viewport z is the distance in front of the camera, so points behind it or outside
			// the clip range fail. x and y must lie within 0..1.
			if (v.z > cam.nearClipPlane && v.z < cam.farClipPlane && v.x >= 0 && v.x <= 1 && v.y >= 0 && v.y <= 1) return true;
		}
		return false;
	}

	// Runs body(0..count-1), yielding a frame whenever a step has used more than timeBudget seconds.
	public static IEnumerator AsyncLoop(int count, float timeBudget, Action<int> body) {
		// The timer measures the whole batch since the last yield. With a budget of 0.005 and
		// steps of 2 ms, three steps run before a frame is yielded. A count of 0 or less runs
		// nothing. The caller must drive this as a coroutine.
		float start = Time.realtimeSinceStartup;
		for (int i = 0; i < count; i++) {
			body(i);
			if (Time.realtimeSinceStartup - start > timeBudget) {
				yield return null;
				start = Time.realtimeSinceStartup;
			}
		}
	}

	// Renders the main camera (at four times the screen size if superSize) and writes it to Screenshots/ as a PNG.
	public static void TakeScreenshot(bool superSize) {
		Camera cam = Camera.main;
		if (cam == null) return;
		// For example, a 1920x1080 screen gives 7680x4320 when superSize is set.
		int scale = superSize ? 4 : 1;
		int w = Screen.width * scale, h = Screen.height * scale;
		RenderTexture rt = RenderTexture.GetTemporary(w, h, 24, RenderTextureFormat.ARGB32);
		// The camera's own target and the active render texture are kept so both can be restored
		// after the read.
		RenderTexture prevTarget = cam.targetTexture, prevActive = RenderTexture.active;
		cam.targetTexture = rt;
		cam.Render();
		// ReadPixels copies from RenderTexture.active, so rt must be active before the read.
		RenderTexture.active = rt;
		Texture2D tex = new Texture2D(w, h, TextureFormat.ARGB32, false);
		tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
		tex.Apply();
		// Both are restored before the temporary texture is released, so nothing keeps pointing at
		// a released texture.
		cam.targetTexture = prevTarget;
		RenderTexture.active = prevActive;
		RenderTexture.ReleaseTemporary(rt);
		WritePNG(tex, "Screenshot");
		// The texture's native memory is freed explicitly after its bytes are written.
		UnityEngine.Object.Destroy(tex);
	}

	// Renders the six faces around the camera and writes each to Screenshots/ as a PNG.
	public static void CaptureCubemap(Camera cam) {
		if (cam == null) return;
		const int size = 1024;
		Cubemap cubemap = new Cubemap(size, TextureFormat.ARGB32, false);
		// RenderToCubemap returns false when the capture fails. The method then only logs and
		// returns.
		if (!cam.RenderToCubemap(cubemap)) {
			Debug.LogError("Cubemap capture failed.");
			return;
		}
		foreach (CubemapFace face in new[] { CubemapFace.PositiveX, CubemapFace.NegativeX, CubemapFace.PositiveY, CubemapFace.NegativeY, CubemapFace.PositiveZ, CubemapFace.NegativeZ }) {
			Texture2D tex = new Texture2D(size, size, TextureFormat.ARGB32, false);
			// Each face is copied into its own 1024x1024 texture, because only a Texture2D is
			// encoded as a PNG.
			tex.SetPixels(cubemap.GetPixels(face));
			tex.Apply();
			WritePNG(tex, "Cubemap_" + face);
			UnityEngine.Object.Destroy(tex);
		}
		UnityEngine.Object.Destroy(cubemap);
	}

	static void WritePNG(Texture2D tex, string prefix) {
		string dir = GetDataPath() + "Screenshots/";
		// CreateDirectory does nothing when the folder already exists.
		Directory.CreateDirectory(dir);
		// The timestamp includes milliseconds, so captures made within the same second get
		// distinct names.
		string file = dir + prefix + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png";
		File.WriteAllBytes(file, tex.EncodeToPNG());
		Debug.Log("Saved " + file);
	}
}
