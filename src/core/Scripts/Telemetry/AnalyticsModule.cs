using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Analytics;
using UnityEngine;

public class AnalyticsModule
{

    public static void Event(string eventName, IDictionary<string, object> eventData)
    {
        if (Settings.GetBool("pollen_gameplaydata")) // gameplay data enabled
        {
            AnalyticsResult result = Analytics.CustomEvent(eventName, eventData);
            if (result != AnalyticsResult.Ok)
            {
                Debug.Log("Gameplay data could not be collected. Reason: " + result);
            }
        }
    }

    public static void Event(string eventName, string ev, System.Object data)
    {
        // The objective of this method is to free the caller from having to create a dictionary
        // with just one element on it.
        Event(eventName, new Dictionary<string, object>() { { ev, data } });
    }

}
