/*
 * Runs console commands through the ScriptEngine singleton when Return is released while the input
 * field has focus. Text starting with '#' is parsed as a query by QueryLanguage.CreateExpression,
 * and ConvertQueryToCode turns it into script statements that run one at a time; any other text
 * runs as is. Each result is appended to m_output, and engine errors are appended by the handler
 * that Start subscribes. After each command, updateScroll makes the next LateUpdate reset the
 * scrollbar to 0.
 */
using UnityEngine;
using MFQueryLanguage;
using System.Collections.Generic;
using LUAScriptEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Console : MonoBehaviour 
{
    private ScriptEngine m_scriptEngine;
    public InputField m_scriptInput;
    public Text m_output;
    public Scrollbar m_scrollbar;

    /// <summary>
    /// Starts true, so the first LateUpdate also resets the scrollbar before any command is run.
    /// </summary>
    private bool updateScroll = true;

    void Start()
    {
        m_scriptEngine = ScriptEngine.GetInstace();
        // Update uses m_scriptEngine, so it depends on this assignment having run in Start.
        m_scriptEngine.OnError += m_scriptEngine_OnError;
    }

    void m_scriptEngine_OnError(string error)
    {
        m_output.text = string.Format("{0}\n{1}", m_output.text, error);
    }

    public void SetFocus()
    {
        if (m_scriptInput != null)
        {
            EventSystem.current.SetSelectedGameObject(m_scriptInput.gameObject, null);
            // Selecting the object alone does not open it for typing; the synthetic click
            // activates the field so isFocused turns true and Update can see Return.
            m_scriptInput.OnPointerClick(new PointerEventData(EventSystem.current));
        }
    }

    void LateUpdate()
    {
        if (updateScroll)
        {
            m_scrollbar.value = 0.0f;
            updateScroll = false;
        }
    }

    void Update() 
    {
        if (m_scriptInput.isFocused)
        {
            if (Input.GetKeyUp(KeyCode.Return))
            {
                // Every '|' becomes '/', so "#a|b" is parsed as "a/b".
                string querystring = string.Format("{0}", m_scriptInput.text.Replace("|", "/"));
                // The text must start with '#'; Substring(1) removes the '#' before parsing.
                if (querystring.IndexOf("#") == 0)
                {
                    Query query = QueryLanguage.CreateExpression(querystring.Substring(1));

                    List<string> codelist = ConvertQueryToCode(query);

                    for (int i = 0; i < codelist.Count; i++)
                    {
                        Debug.Log(codelist[i]);
                    }

                    for (int i = 0; i < codelist.Count; i++)
                    {
                        // Each statement assigns or reads c, so the sequence relies on the engine
                        // keeping c from one call to the next.
                        string res = m_scriptEngine.RunScriptFromString(codelist[i], true);
                        // Only the last statement's result is shown; for a Get query that is the
                        // output of print(c.Value).
                        if (i == codelist.Count - 1)
                            m_output.text = string.Format("{0}\n{1}", m_output.text, res);
                    }
                }
                else
                {
                    string res = m_scriptEngine.RunScriptFromString(querystring, false);
                    m_output.text = string.Format("{0}\n{1}", m_output.text, res);
                }

                updateScroll = true;
            }
        }
    }

    /// <summary>
    /// For a Get query with path GameObject "Player", Component "Transform", Property "position",
    /// this yields c = GetGameObject("Player"), c = GetComponent(c, "Transform"), c =
    /// GetProperty(c, "position"), print(c.Value). Value items add a statement only for Put; print
    /// is added only for Get.
    /// </summary>
    private List<string> ConvertQueryToCode(Query q)
    {
        List<string> lst = new List<string>();

        for (int i = 0; i < q.Path.Count; i++)
        {
            PathItem item = q.Path[i];

            if (item.ItemType == PathItemType.GameObject)
            {
                lst.Add(string.Format("c = GetGameObject(\"{0}\")", item.Value));
            }

            if (item.ItemType == PathItemType.Component)
            {
                lst.Add(string.Format("c = GetComponent(c, \"{0}\")", item.Value));
            }

            if (item.ItemType == PathItemType.Property)
            {
                lst.Add(string.Format("c = GetProperty(c, \"{0}\")", item.Value));

                if (q.Action == QueryAction.Get)
                {
                    lst.Add(string.Format("print(c.Value)"));
                }
            }

            if (item.ItemType == PathItemType.Value && q.Action == QueryAction.Put)
            {
                lst.Add(string.Format("c.SetAnyValue(\"{0}\")", item.Value));
            }
        }

        return lst;
    }

    /// <summary>
    /// Builds a readable form such as "/Player[Transform].position = 1,2,3" and replaces all of the
    /// output text with it, not appending.
    /// </summary>
    private void WriteCommand(Query q)
    {
        string command = string.Empty;

        for (int i = 0; i < q.Path.Count; i++)
        {
            PathItem item = q.Path[i];

            if (item.ItemType == PathItemType.GameObject)
            {
                command = string.Format("{0}/{1}", command, item.Value);
            }

            if (item.ItemType == PathItemType.Component)
            {
                command = string.Format("{0}[{1}]", command, item.Value);
            }

            if (item.ItemType == PathItemType.Property)
            {
                command = string.Format("{0}.{1}", command, item.Value);            
            }

            if (item.ItemType == PathItemType.Value)
            {
                command = string.Format("{0} = {1}", command, item.Value);
            }
        }

        m_output.text = command;        
    }
}
