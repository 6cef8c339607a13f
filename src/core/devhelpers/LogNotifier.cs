/*
 * Shows Unity log messages one at a time in a draggable on-screen window. While enabled,
 * LogCallback receives every log message, keeps only the types whose process flag is set, and
 * queues each one with a timestamp. The Process coroutine takes one message at a time from the
 * queue and sets showMessage, and OnGUI draws activeMessage only while that flag is set. The
 * static ignoreMessages switch makes the coroutine throw the queue away instead of showing it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LogNotifier : MonoBehaviour
{
    private const float MSG_DURATION = 5f;

    /// <summary>
    /// Starts true, so nothing is shown until other code clears it; while it is set, every message
    /// queued since the last frame is discarded.
    /// </summary>
    public static bool ignoreMessages = true;

    /// <summary>
    /// All five flags default to false, so no log type is queued until at least one is switched on.
    /// </summary>
    public bool processError;
    public bool processAssert;
    public bool processWarning;
    public bool processLog;
    public bool processException;

    public struct Message
    {
        public string message;
        public string stackTrace;
        public LogType type;
        public float time;
    }

    private Queue<Message> msgQueue = new Queue<Message>();
    private Message activeMessage;
    private bool showMessage;
    private GUIStyle style;

    public Rect startRect = new Rect(10, 10, 800, 250);
    
    YieldInstruction waitShort = new WaitForSeconds(0.25f);
    YieldInstruction waitLong = new WaitForSeconds(MSG_DURATION);

    void OnEnable()
    {
        Application.logMessageReceived += LogCallback;

        StartCoroutine(Process());
    }

    void OnDisable()
    {
        Application.logMessageReceived -= LogCallback;

        StopAllCoroutines();
    }

    IEnumerator Process()
    {
        while (true)
        {
            if (ignoreMessages)
            {
                if (msgQueue.Count > 0)
                    msgQueue.Clear();
            }
            else
            {
                if (msgQueue.Count > 0)
                {
                    activeMessage = msgQueue.Dequeue();
                    showMessage = true;
                    // While more messages are waiting, each is shown for only 0.25 s to drain the
                    // backlog; the last one stays for 5 s.
                    YieldInstruction waitDuration = msgQueue.Count > 0 ? waitShort : waitLong;
                    yield return waitDuration;
                }
            }
            // Hides the window for at least one frame after each shown message, and on every idle
            // frame.
            showMessage = false;
            yield return null;
        }
    }

    void LogCallback(string logString, string stackTrace, LogType type)
    {
        if (!Process(type))
            return;

        QueueMessage(logString, stackTrace, type);
    }

    /// <summary>
    /// An overload of the coroutine's name, told apart only by its parameter; log types not listed,
    /// if any, are rejected.
    /// </summary>
    bool Process(LogType type)
    {
        switch (type)
        {
            case LogType.Error:     return processError;
            case LogType.Assert:    return processAssert;
            case LogType.Warning:   return processWarning;
            case LogType.Log:       return processLog;
            case LogType.Exception: return processException;
            default:                return false;
        }
    }

    void QueueMessage(string message, string stackTrace, LogType type)
    {
        // Uses real time since startup, so the stamp ignores Time.timeScale; the window shows it
        // as raw seconds.
        Message m = new Message()
        {
            message = message,
            stackTrace = stackTrace,
            type = type,
            time = Time.realtimeSinceStartup
        };
        msgQueue.Enqueue(m);
    }

    void OnGUI()
    {
        if (!showMessage)
            return;

        // Copy the default label skin, change the color and the alignement
        if (style == null)
        {
            style = new GUIStyle(GUI.skin.label);
            style.normal.textColor = Color.white;
            style.alignment = TextAnchor.UpperLeft;
        }

        // Update the label text each frame's OnGUI loop
        GUI.color = new Color(1,1,1,0.75f);
        GUI.backgroundColor = new Color(0,0,0, 0.65f);

        startRect = GUI.Window(0, startRect, DoMyWindow, "");
    }

    void DoMyWindow(int windowID)
    {
        GUI.Label(new Rect(0, 0, startRect.width, startRect.height), activeMessage.message + "\n" + activeMessage.stackTrace + "\n" + activeMessage.type.ToString() + " time:" + (activeMessage.time), style);

        // Make the window draggable
        GUI.DragWindow(new Rect(0f, 0f, Screen.width, Screen.height));
    }
}
