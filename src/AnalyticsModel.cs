/*
 * Collects one named analytics event and its parameters; AddValue overwrites an existing key
 * instead of adding a duplicate.
 */
using System.Collections.Generic;

public class AnalyticsModel
{
    public string EventName { get; private set; }
    public Dictionary<string, object> Values { get; private set; }

    public AnalyticsModel(string eventName)
    {
        EventName = eventName;

        Values = new Dictionary<string, object>();
    }

    public void AddValue(string key, object value)
    {
        Values[key] = value;
    }
}
