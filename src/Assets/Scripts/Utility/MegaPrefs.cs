/*
 * Keeps preferences as key/value pairs in one shared dictionary, filled from a text file of
 * key=value lines the first time the singleton is reached and written back only when Save runs.
 * Every static getter and setter goes through the lazily created instance. Values read from the
 * file are strings and values from Set keep their own type, so Get converts on the way out.
 * DeleteAll saves at once, but DeleteKey and the setters change memory only.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class MegaPrefs
{
	//
	// Singleton
	//
	protected static MegaPrefs _instance;
	/// <summary>
	/// Holds strings after Load and typed values after Set; Save writes each one through its
	/// ToString.
	/// </summary>
	public Dictionary<string, object> prefs = new Dictionary<string, object>();

	public MegaPrefs()
	{
		// Reading the file here means the first access to instance does the file read.
		Load();
	}

	public static MegaPrefs instance {
		get {
			if (_instance == null) {
				_instance = new MegaPrefs();
			}

			return _instance;
		}
	}

	// Methods 
	//
	protected bool Load()
	{
		try {
			FileStream file = File.Open(GetFilename(), FileMode.Open, FileAccess.ReadWrite);

			if (file == null) {
				Debug.LogWarning("MegaPrefs failed to open a file.");
				return false;
			}

			StreamReader sr = new StreamReader(file);
			if (sr == null) {
				Debug.LogWarning("MegaPrefs failed to create a file stream.");
				return false;
			}

			int lineCounter = 0;
			while (!sr.EndOfStream) {
				lineCounter++;
				string line = sr.ReadLine();
				string[] data = line.Split(new string[]{ "=" }, System.StringSplitOptions.None);

				if (data.Length == 0) {
					Debug.LogWarning("MegaPrefs failed to read line " + lineCounter + ". Reason: cannot parse key: " + line);
					continue;
				} else if (data.Length == 1) {
					Debug.LogWarning("MegaPrefs failed to read line " + lineCounter + ". Reason: cannot parse value: " + line);
					continue;
				} 
				// Pieces after the first '=' are joined back, so "a=b=c" yields key "a" and value
				// "b=c"; a line with no '=' is skipped.
				string key = data[0];
				string val = data[1];
				if (data.Length > 2) {
					for (int di = 2; di < data.Length; di++) {
						val += "=" + data[di];
					}
				}

				// A key that appears twice keeps the value from its later line.
				prefs[key] = val;
			}

			file.Close();

			Debug.Log("MegaPrefs initialized.");
		} catch (FileNotFoundException) {
			Debug.Log("Preferences not found: " + GetFilename() + " doesn't exist.");
			return false;
		} catch (System.Exception ex) {
			Debug.LogError("Got exception while loading the prefs: " + ex.Message);
			return false;
		}

		return true;
	}

	public static bool Save() {
		try {
			// FileMode.Create empties any existing file, so the whole dictionary is rewritten each
			// time.
			FileStream file = File.Open(instance.GetFilename(), FileMode.Create, FileAccess.ReadWrite);
			
			if (file == null) {
				Debug.LogError("Unable to open the file for writing. Prefs not saved.");
				return false;
			}

			StreamWriter sw = new StreamWriter(file);
			
			if (sw == null) {
				Debug.LogError("Unable to create a streamwriter. Prefs not saved.");
				File.Delete(instance.GetFilename());
				return false;
			}

			foreach (string key in instance.prefs.Keys)
			{
				// Empty keys and null values are left out of the file, so after the next load
				// those entries no longer exist.
				if (key == null || key.Equals(string.Empty))
					continue;

				object value = instance.prefs[key];

				if (value == null)
					continue;

				sw.Write(key + "=" + value + "\n");
			}
			
			sw.Flush();
			file.Close();
		} catch (System.Exception ex) {
			Debug.LogError("Got exception while saving the prefs: " + ex.Message);
			return false;
		}

		return true;
	}

	public void Set<T>(string key, T value) {
		prefs[key] = value;
	}

	public T Get<T>(string key) {
		// A missing key yields default(T), so GetInt and GetFloat return 0.
		if (!prefs.ContainsKey(key))
			return default(T);

		try {
			// Turns a loaded string such as "5" into the int 5; if the conversion throws, the
			// error is logged and default(T) is returned.
			return (T)System.Convert.ChangeType(prefs[key], typeof(T));
		} catch (System.Exception ex) {
			Debug.LogError("MegaPrefs failed to convert value to a type.\n" + ex.Message);
		}

		return default(T);
	}

	public string GetFilename() {
		return Utils.GetDataPath() + "Pollen.cfg";
	}

	public static void SetString(string key, string value) {
		MegaPrefs.instance.Set<string>(key, value);
	}

	public static void SetInt(string key, int value) {
		MegaPrefs.instance.Set<int>(key, value);
	}

	public static void SetFloat(string key, float value) {
		MegaPrefs.instance.Set<float>(key, value);
	}

	public static string GetString(string key, string defaultValue = "") {
		if (!HasKey(key))
			return defaultValue;

		return MegaPrefs.instance.Get<string>(key);
	}

	public static float GetFloat(string key) {
		return MegaPrefs.instance.Get<float>(key);
	}

	public static int GetInt(string key) {
		return MegaPrefs.instance.Get<int>(key);
	}

	public static bool HasKey(string key) {
		return MegaPrefs.instance.prefs.ContainsKey(key);
	}

	public static void DeleteAll() {
		MegaPrefs.instance.prefs.Clear();
		MegaPrefs.Save();
	}

	public static void DeleteKey(string key) {
		// This removal stays in memory until Save is called.
		if (MegaPrefs.instance.prefs.ContainsKey(key))
			MegaPrefs.instance.prefs.Remove(key);
	}
}
