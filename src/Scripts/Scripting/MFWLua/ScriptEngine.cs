/*
 * Owns the single MoonSharp Script that runs the game's Lua, plus the registry of ScriptObjects
 * that ScriptAPI fills and reads by Guid string. The first GetInstace call builds the instance: it
 * binds ScriptAPI functions to Lua globals, runs a startup Lua file and spawns the script console.
 * Scripts run from strings or from .lua files under the data path, and Lua print output is
 * captured for each run and returned as text. GetObjectByID and GetTypeByID search the scene for a
 * Unity instance ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MoonSharp.Interpreter;
using System.IO;

namespace LUAScriptEngine
{
    public class ScriptEngine
    {
        public delegate void OnErrorHandler(string error);
        /// <summary>
        /// Receives the errors relayed from ScriptAPI.OnError.
        /// </summary>
        public event OnErrorHandler OnError;

        private static ScriptEngine m_instance;
        private Script m_script;
        /// <summary>
        /// Registry shared with ScriptAPI. Lookups scan it linearly by Guid, so each lookup takes
        /// longer as more references are registered.
        /// </summary>
        private List<ScriptObject> m_variables;

        private ScriptEngine()
        {
            m_script = new Script(CoreModules.GlobalConsts | CoreModules.TableIterators | CoreModules.Metatables | CoreModules.String | CoreModules.LoadMethods | CoreModules.Table | CoreModules.Basic | CoreModules.ErrorHandling | CoreModules.Math | CoreModules.Coroutine | CoreModules.Bit32 | CoreModules.OS_Time | CoreModules.OS_System | CoreModules.IO | CoreModules.Debug | CoreModules.Dynamic);
            m_variables = new List<ScriptObject>();

            // The engine is a singleton created once through GetInstace, so this subscription, and
            // with it each relayed error, happens once.
            ScriptAPI.OnError += ScriptAPI_OnError;

            // Each global binds a Lua name to a ScriptAPI method through an explicit delegate
            // cast, which gives MoonSharp the parameter types it needs to convert Lua arguments.
            // The Lua name DEBUG_ShowInternalVars differs from the C# method name.
            m_script.Globals["IsGameObject"] = (Func<string, bool>)ScriptAPI.IsGameObject;
            m_script.Globals["GetProperties"] = (Func<string, List<string>>)ScriptAPI.GetProperties;
            m_script.Globals["GetComponents"] = (Func<string, List<string>>)ScriptAPI.GetComponents;
            m_script.Globals["GetGameObject"] = (Func<string, ScriptObjectReference>)ScriptAPI.GetGameObject;
            m_script.Globals["GetComponent"] = (Func<ScriptObjectReference, string, ScriptObjectReference>)ScriptAPI.GetComponent;
            m_script.Globals["GetProperty"] = (Func<ScriptObjectReference, string, ScriptObjectReference>)ScriptAPI.GetProperty;
            m_script.Globals["GetCurrentObjectName"] = (Func<string>)ScriptAPI.GetCurrentObjectName;
            m_script.Globals["SetActive"] = (Action<ScriptObjectReference, bool>)ScriptAPI.SetActive;
            m_script.Globals["GetChild"] = (Func<ScriptObjectReference, int, ScriptObjectReference>)ScriptAPI.GetChild;
            m_script.Globals["DEBUG_ShowInternalVars"] = (Action)ScriptAPI.DEBUG_ShowInternalVariables;

            // Registering this type lets Lua hold the returned references as userdata and pass
            // them back to the API functions.
            UserData.RegisterType<ScriptObjectReference>();

            // Runs after the globals and the userdata type are registered, so they are in place
            // for the startup file. RunScriptFromFile swallows a missing file or a Lua error.
            RunScriptFromFile("mfg__functions");

            // Loads the console prefab from Resources and instantiates it once, when the engine is
            // created.
            GameObject sConsole = Resources.Load<GameObject>("Prefabs/GUI/ScriptConsole");
            GameObject.Instantiate(sConsole);
        }

        void ScriptAPI_OnError(string error)
        {
            if (OnError != null)
            {
                OnError(error);
            }
        }

        /// <summary>
        /// Creates the instance on the first call; every later call returns the same instance.
        /// </summary>
        public static ScriptEngine GetInstace()
        {
            if (m_instance == null)
            {
                m_instance = new ScriptEngine();
            }

            return m_instance;
        }

        /// <summary>
        /// If an entry with the same Guid already exists, only its MemberInfoData is replaced with
        /// the new one's and the passed object is dropped. Otherwise the object is appended and
        /// logged.
        /// </summary>
        public void AddScriptObject(ScriptObject so)
        {
            ScriptObject o = so;

            for (int i = 0; i < m_variables.Count; i++)
            {
                ScriptObject refObject = m_variables[i];

                if (refObject.GuidObject.Equals(so.GuidObject))
                {
                    o = refObject;
                    o.MemberInfoData = so.MemberInfoData;
                    return;
                }
            }

            m_variables.Add(o);

            Debug.Log(string.Format("New reference added {0}", o.GuidObject.ToString()));
        }

        /// <summary>
        /// Scans the active GameObjects that FindObjectsOfType returns, together with their
        /// components. Returns the first GameObject or component whose instance ID equals id, or
        /// null if none matches.
        /// </summary>
        public UnityEngine.Object GetObjectByID(int id)
        {
            GameObject[] goes = GameObject.FindObjectsOfType<GameObject>();

            for (int i = 0; i < goes.Length; i++)
            {
                if (goes[i].GetInstanceID() == id)
                {
                    return goes[i];
                }
                else
                {
                    Component[] comps = goes[i].GetComponents<Component>();

                    for (int j = 0; j < comps.Length; j++)
                    {
                        if (comps[j].GetInstanceID() == id)
                        {
                            return comps[j];
                        }
                    }
                }
            }


            return null;
        }

        /// <summary>
        /// Uses the same scan as GetObjectByID but returns the runtime type of the matched object.
        /// </summary>
        public System.Type GetTypeByID(int id)
        {
            GameObject[] goes = GameObject.FindObjectsOfType<GameObject>();

            for (int i = 0; i < goes.Length; i++)
            {
                if (goes[i].GetInstanceID() == id)
                {
                    return goes[i].GetType();
                }
                else
                {
                    Component[] comps = goes[i].GetComponents<Component>();

                    for (int j = 0; j < comps.Length; j++)
                    {
                        if (comps[j].GetInstanceID() == id)
                        {
                            return comps[j].GetType();
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Compares each entry's Guid, in its default string form, with guid, so the argument must
        /// use that same format. Returns null when nothing matches.
        /// </summary>
        public ScriptObject GetScriptObject(string guid)
        {
            // see if already exist
            for (int i = 0; i < m_variables.Count; i++)
            {
                ScriptObject refObject = m_variables[i];

                if (refObject.GuidObject.ToString() == guid)
                {
                    return refObject;
                }
            }

            return null;
        }

        public List<ScriptObject> InternalVariables
        {
            get
            {
                return m_variables;
            }
        }

        public string RunScriptFromString(string scriptString, bool resultsOnly)
        {
            string res = string.Empty;

            // DebugPrint is replaced on every run, and this closure overwrites res on each Lua
            // print, so only the last printed line is kept; e.g. print(1) print(2) yields "2".
            m_script.Options.DebugPrint = (string s) =>
            {
                res = s;
                // result
                Debug.Log(res);
            };

            // Exceptions from DoString are not caught here, so Lua errors reach the caller.
            m_script.DoString(scriptString);

            // With resultsOnly the captured output is returned alone; otherwise it is preceded by
            // " > ", the script text and a newline.
            if (resultsOnly)
            {
                res = string.Format("{0}", res);
            }
            else
            {
                res = string.Format(" > {0}\n{1}", scriptString, res);
            }        

            return res;
        }

        /// <summary>
        /// Builds the data path, then "LUA/", then filename plus ".lua". The filename is given
        /// without an extension, and the data path must end with a separator for this join to form
        /// a valid path.
        /// </summary>
        private string GetScriptFile(string filename)
        {
            string luadir = string.Format("{0}LUA/", Utils.GetDataPath());
            return string.Format("{0}{1}.lua", luadir, filename);
        }

        public bool ScriptFileExists(string filename)
        {
            FileInfo fi = new FileInfo(GetScriptFile(filename));

            return fi.Exists;
        }

        /// <summary>
        /// Reads the whole file, then runs it and formats the result as RunScriptFromString does
        /// without resultsOnly. Any exception, whether from opening the file or from the Lua code,
        /// returns an empty string instead.
        /// </summary>
        public string RunScriptFromFile(string filename)
        {
            string filepath = GetScriptFile(filename);       
            string content = string.Empty;

            // open script
            try
            {
                FileStream finput = File.Open(filepath, FileMode.Open);
                StreamReader r = new StreamReader(finput);

                content = r.ReadToEnd();

                r.Close();
                r.Dispose();

                finput.Close();
                finput.Dispose();

                string scriptString = content;
                string res = string.Empty;

                m_script.Options.DebugPrint = (string s) =>
                {
                    res = s;
                    // result
                    Debug.Log(res);
                };

                m_script.DoString(scriptString);
                res = string.Format(" > {0}\n{1}", scriptString, res);

                return res;
            }
            catch(Exception e)
            {
                return string.Empty;
            }
        }
    }
}
