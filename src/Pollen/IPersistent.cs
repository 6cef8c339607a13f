// The save system's interface: an object whose state SaveManager saves and loads by its unique ID.
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// GetUniqueID keys this object's saved string pairs, so no two objects may share one.
/// </summary>
public interface IPersistent {
	MonoBehaviour GetMonoBehaviour();
	Dictionary<string, string> GetSaveData();
	string GetUniqueID();
	void InitPersistent();
	void Load(Dictionary<string, string> data);
}
