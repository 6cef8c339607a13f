/*
 * Exposes scene lookups and reflection to Lua as static functions that ScriptEngine registers as
 * globals. A successful lookup wraps its result in a new ScriptObject, gives it a Guid parsed from
 * a fresh ScriptObjectReference's ID, adds it to the engine's shared registry and returns the
 * reference to Lua. Later calls take that reference back and resolve it through GetScriptObject.
 * Most failed lookups raise the static OnError event, which the engine relays, and return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace LUAScriptEngine
{
    public static class ScriptAPI
    {
        public delegate void OnErrorHandler(string error);
        /// <summary>
        /// Static, so it needs no instance; ScriptEngine subscribes to it and forwards each message
        /// to its own OnError event.
        /// </summary>
        public static event OnErrorHandler OnError;

        /// <summary>
        /// Logs each registry entry's Guid and object type to the Unity console, in the order the
        /// entries were added.
        /// </summary>
        public static void DEBUG_ShowInternalVariables()
        {
            ScriptEngine se = ScriptEngine.GetInstace();

            for (int i = 0; i < se.InternalVariables.Count; i++)
            {
                Debug.Log(string.Format("{0}: {1}", se.InternalVariables[i].GuidObject.ToString(), se.InternalVariables[i].ObjectType.ToString()));
            }
        }

        /// <summary>
        /// Resolves a scene path through Utils.FindGameObject and registers the GameObject with no
        /// member info. On a miss it reports the path through OnError and returns null to Lua.
        /// </summary>
        public static ScriptObjectReference GetGameObject(string path)
        {
            GameObject rep = Utils.FindGameObject(path);

            if (rep == null)
            {
                if (OnError != null)
                {
                    OnError(string.Format("GameObject <{0}> is not found.", path));
                }

                return null;
            }

            ScriptObjectReference son = new ScriptObjectReference();
            ScriptObject so = new ScriptObject(null, rep, typeof(GameObject));
            // The Guid is parsed from the reference's ID string, so the ID that Lua passes back
            // can be matched to this entry by GetScriptObject.
            so.GuidObject = new System.Guid(son.ID);
            ScriptEngine.GetInstace().AddScriptObject(so);

            return son;
        }

        /// <summary>
        /// Returns the first component whose simple type name equals type, compared
        /// case-sensitively. Namespaces are ignored, so "Transform" matches UnityEngine.Transform.
        /// </summary>
        public static ScriptObjectReference GetComponent(ScriptObjectReference sor, string type)
        {
            ScriptObject so = ScriptEngine.GetInstace().GetScriptObject(sor.ID);

            if (so == null && OnError != null)
            {
                OnError(string.Format("ScriptObject with ID <{0}> not found.", sor.ID));

                return null;
            }

            // The reference must point at an entry whose object is a GameObject, such as one from
            // GetGameObject; a component entry fails this cast.
            GameObject go = (GameObject)so.OriginalObject;

            Component[] comps = go.GetComponents<Component>();

            for (int i = 0; i < comps.Length; i++)
            {
                if (comps[i].GetType().Name == type)
                {
                    ScriptObjectReference son = new ScriptObjectReference();
                    ScriptObject so2 = new ScriptObject(null, comps[i], typeof(Component));
                    so2.GuidObject = new System.Guid(son.ID);
                    ScriptEngine.GetInstace().AddScriptObject(so2);

                    return son;
                }
            }

            if (OnError != null)
            {
                OnError(string.Format("Component with type <{0}> is not found.", type));
            }

            return null;
        }

        /// <summary>
        /// Searches public static and instance properties first and then fields, so a property
        /// hides a field with the same name. The match is exact and case-sensitive.
        /// </summary>
        public static ScriptObjectReference GetProperty(ScriptObjectReference sor, string propertyName)
        {
            ScriptObject so = ScriptEngine.GetInstace().GetScriptObject(sor.ID);

            if (so == null && OnError != null)
            {
                OnError(string.Format("ScriptObject with ID {0} not found.", sor.ID));

                return null;
            }

            PropertyInfo[] properties = so.OriginalObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);

            for (int i = 0; i < properties.Length; i++)
            {
                if (properties[i].Name == propertyName)
                {
                    ScriptObjectReference sor2 = new ScriptObjectReference();
                    // The new entry stores the PropertyInfo and the owning object, not a value
                    // read from it, and passes the property's declared type as its type.
                    ScriptObject so2 = new ScriptObject(properties[i], so.OriginalObject, properties[i].PropertyType);
                    so2.GuidObject = new System.Guid(sor2.ID);
                    ScriptEngine.GetInstace().AddScriptObject(so2);

                    return sor2;
                }
            }

            FieldInfo[] fields = so.OriginalObject.GetType().GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);

            for (int i = 0; i < fields.Length; i++)
            {
                if (fields[i].Name == propertyName)
                {
                    ScriptObjectReference sor2 = new ScriptObjectReference();
                    ScriptObject so2 = new ScriptObject(fields[i], so.OriginalObject, fields[i].FieldType);
                    so2.GuidObject = new System.Guid(sor2.ID);
                    ScriptEngine.GetInstace().AddScriptObject(so2);

                    return sor2;
                }
            }

            if (OnError != null)
            {
                OnError(string.Format("Property or field <{0}> is not found from type {1}.", propertyName, so.OriginalObject.GetType()));
            }

            return null;
        }

        /// <summary>
        /// Uses GameObject.Find directly and registers nothing, so it only tests whether the object
        /// exists.
        /// </summary>
        public static bool IsGameObject(string path)
        {
            GameObject rep = GameObject.Find(path);

            if (rep == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes the raw Guid string rather than a reference. It lists only the names of public
        /// static and instance properties; fields are not included.
        /// </summary>
        public static List<string> GetProperties(string guid)
        {
            ScriptObject so = ScriptEngine.GetInstace().GetScriptObject(guid);

            List<string> properties = new List<string>();

            foreach (PropertyInfo property in so.OriginalObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance))
            {
                properties.Add(property.Name);
            }

            return properties;
        }

        /// <summary>
        /// Each entry is "index: TypeName", following the GetComponents order, e.g. "0: Transform"
        /// for the first component. The Guid must belong to a GameObject entry.
        /// </summary>
        public static List<string> GetComponents(string guid)
        {
            ScriptObject so = ScriptEngine.GetInstace().GetScriptObject(guid);

            GameObject rep = (GameObject)so.OriginalObject;

            List<string> components = new List<string>();

            Component[] comps = rep.GetComponents<Component>();

            for (int i = 0; i < comps.Length; i++)
            {
                components.Add(string.Format("{0}: {1}", i, comps[i].GetType().Name));
            }

            return components;
        }

        /// <summary>
        /// Returns an empty string when the player carries nothing, otherwise the name of the
        /// carried object.
        /// </summary>
        public static string GetCurrentObjectName()
        {
            if (!Player.instance.IsCarryingObject())
            {
                return string.Empty;
            }

            return Player.instance.GetCarriedObject().name;
        }

        /// <summary>
        /// Activates or deactivates the referenced GameObject. A component reference would fail the
        /// cast below.
        /// </summary>
        public static void SetActive(ScriptObjectReference sor, bool value)
        {
            ScriptObject so = ScriptEngine.GetInstace().GetScriptObject(sor.ID);

            if (so == null && OnError != null)
            {
                OnError(string.Format("ScriptObject with ID <{0}> not found.", sor.ID));

                return;
            }

            GameObject go = (GameObject)so.OriginalObject;
            go.SetActive(value);
        }

        /// <summary>
        /// Requires a component reference, and only an object whose runtime type is exactly
        /// Transform is walked. An index at or past childCount returns null without raising
        /// OnError.
        /// </summary>
        public static ScriptObjectReference GetChild(ScriptObjectReference sor, int index)
        {
            ScriptObject so = ScriptEngine.GetInstace().GetScriptObject(sor.ID);

            if (so == null && OnError != null)
            {
                OnError(string.Format("ScriptObject with ID <{0}> not found.", sor.ID));

                return null;
            }

            Component component = (Component)so.OriginalObject;

            if (component.GetType() == typeof(Transform))
            {
                Transform goTrans = (Transform)component;

                if (index < goTrans.childCount)
                {
                    Transform newTrans = goTrans.GetChild(index);
                    ScriptObjectReference son = new ScriptObjectReference();
                    // The child is registered as a Component entry, so its reference can be passed
                    // to GetChild again to walk further down the hierarchy.
                    ScriptObject so2 = new ScriptObject(null, newTrans, typeof(Component));
                    so2.GuidObject = new System.Guid(son.ID);
                    ScriptEngine.GetInstace().AddScriptObject(so2);

                    return son;
                }
            }

            return null;
        }
    }
}
