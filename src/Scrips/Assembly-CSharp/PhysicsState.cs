/*
 * Snapshots the positions and rotations of the free-moving rigidbodies under the GameObject named
 * "Level" to a text file, and restores them later. SavePhysicsState and ApplyPhysicsState both
 * walk the hierarchy through FindPhysicsObjects with the same IsPhysicsObject filter, so the set
 * of objects written matches the set looked up. Each line of the file holds a path, an instance
 * ID, a position and Euler angles, separated by DELIM. The vectors use the Vector3ToString form
 * that StringToVector3 reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[ExecuteInEditMode]
public class PhysicsState : MonoBehaviour
{
    public static PhysicsState instance;
    private const char DELIM = '|';

    private void Awake()
    {
        // Set each time a component wakes, including in edit mode because of ExecuteInEditMode, so
        // instance refers to whichever woke last.
        PhysicsState.instance = this;
    }

    private string GetGameObjectID(GameObject go)
    {
        return go.GetInstanceID().ToString();
    }

    public void SavePhysicsState(string filename)
    {
        Debug.Log("Saving physics state to file: " + filename);
        string data = string.Empty;
        GameObject level = GameObject.Find("Level");

        List<GameObject> physicsObjects = new List<GameObject>();
        this.FindPhysicsObjects(level, physicsObjects);
        // Sorts by the ID as text rather than as a number, so "-20" can come before "-3"; this
        // keeps the line order repeatable for the same set of IDs.
        physicsObjects.Sort((GameObject go1, GameObject go2) => go1.GetInstanceID().ToString().CompareTo(go2.GetInstanceID().ToString()));
        foreach (GameObject go in physicsObjects)
        {
            string text = data;
            // Writes one line per object, such as "Level.Box|-1234|1 2.5 -3|0 90 0".
            data = text + Utils.GetFullPathToObject(go, ".") + DELIM + this.GetGameObjectID(go) + DELIM + this.Vector3ToString(go.transform.position) + DELIM + this.Vector3ToString(go.transform.eulerAngles) + "\n";
        }

        this.SaveToFile(filename, data);
    }

    public void ApplyPhysicsState(string filename)
    {
        Debug.Log("Applying physics state from file: " + filename);
        GameObject level = GameObject.Find("Level");

        Dictionary<string, GameObject> physicsObjects = new Dictionary<string, GameObject>();
        this.FindPhysicsObjects(level, physicsObjects);
        Dictionary<string, GameObject> physicsObjectsByPath = new Dictionary<string, GameObject>();
        foreach (GameObject go in physicsObjects.Values)
        {
            string path = Utils.GetFullPathToObject(go, ".");
            // A path seen twice maps to null, so the fallback lookup never picks one of several
            // same-named objects by chance.
            physicsObjectsByPath[path] = physicsObjectsByPath.ContainsKey(path) ? null : go;
        }
        string data = string.Empty;
        if (File.Exists(filename))
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open))
            {
                using (StreamReader reader = new StreamReader(fs))
                {
                    data = reader.ReadToEnd();
                    reader.Close();
                    reader.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }
        else
        {
            Debug.LogError("Physics state file not found: " + filename);
            return;
        }

        {
            string[] array = data.Split(new char[] { '\n' });
            for (int i = 0; i < array.Length; i++)
            {
                // Skips the empty string that follows the trailing newline.
                if (array[i].Length != 0)
                {
                    string[] lineData = array[i].Split(new char[] { DELIM });
                    // A line with more or fewer than four fields, as when a path itself contains
                    // DELIM, is logged and skipped.
                    if (lineData.Length != 4)
                    {
                        Debug.LogError("Invalid data in file " + filename + " on line " + (i + 1) + ": " + array[i]);
                    }
                    else
                    {
                        string goId = lineData[1];
                        // A malformed vector throws from StringToVector3, which stops all
                        // remaining lines from being applied.
                        Vector3 goPosition = this.StringToVector3(lineData[2]);
                        Vector3 goRotation = this.StringToVector3(lineData[3]);
                        GameObject target;
                        // Matches by ID first; the path lookup covers objects whose instance ID
                        // differs from the saved one, and a null entry from a duplicate path
                        // leaves the line unapplied.
                        if (!physicsObjects.TryGetValue(goId, out target))
                        {
                            physicsObjectsByPath.TryGetValue(lineData[0], out target);
                        }
                        if (target != null)
                        {
                            target.transform.position = goPosition;
                            target.transform.eulerAngles = goRotation;
                        }
                    }
                }
            }

            Debug.Log("Done.");
        }
    }

    private string Vector3ToString(Vector3 v)
    {
        // Uses default float formatting, so (1, 2.5, -3) becomes "1 2.5 -3", the three
        // space-separated values that StringToVector3 splits and parses.
        return v.x + " " + v.y + " " + v.z;
    }

    private Vector3 StringToVector3(string s)
    {
        string[] parts = s.Split(new char[] { ' ' });
        if (parts.Length != 3)
        {
            throw new Exception("Can't parse Vector3 from string: " + s);
        }

        return new Vector3(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2]));
    }

    /// <summary>
    /// Walks depth-first, adding the parent before its children, starting from and including go.
    /// </summary>
    private void FindPhysicsObjects(GameObject go, List<GameObject> objects)
    {
        if (IsPhysicsObject(go))
        {
            objects.Add(go);
        }

        for (int i = 0; i < go.transform.childCount; i++)
        {
            FindPhysicsObjects(go.transform.GetChild(i).gameObject, objects);
        }
    }

    private void FindPhysicsObjects(GameObject go, Dictionary<string, GameObject> objects)
    {
        if (IsPhysicsObject(go))
        {
            // Uses the same ID string as the key that SavePhysicsState writes into the file.
            objects[GetGameObjectID(go)] = go;
        }

        for (int i = 0; i < go.transform.childCount; i++)
        {
            FindPhysicsObjects(go.transform.GetChild(i).gameObject, objects);
        }
    }

    /// <summary>
    /// Leaves out kinematic bodies, quest items, and anything for which
    /// Utils.GetComponentFromParent finds an UltimateRope.
    /// </summary>
    private bool IsPhysicsObject(GameObject go)
    {
        return go.GetComponent<Rigidbody>() != null 
            && !go.GetComponent<Rigidbody>().isKinematic 
            && go.GetComponent<QuestItem>() == null 
            && Utils.GetComponentFromParent<UltimateRope>(go.transform) == null;
    }

    private void SaveToFile(string filename, string data)
    {
        // Creates any missing folder; FileMode.Create then overwrites an existing file.
        Directory.CreateDirectory(Path.GetDirectoryName(filename));

        using (FileStream fs = new FileStream(filename, FileMode.Create))
        {
            using (StreamWriter writer = new StreamWriter(fs))
            {
                writer.Write(data);
                writer.Close();
                writer.Dispose();
            }
            fs.Close();
            fs.Dispose();
        }

        Debug.Log("Physics state saved.");
    }
}
