// Stand-in for Unity Analytics (UnityEngine.Analytics.Analytics): an event is printed with its values instead of being sent.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            StringBuilder line = new StringBuilder("Analytics: ").Append(customEventName);
            if (eventData != null)
            {
                string separator = " ";
                foreach (KeyValuePair<string, object> value in eventData)
                {
                    line.Append(separator).Append(value.Key).Append('=').Append(value.Value);
                    separator = ", ";
                }
            }
            Debug.Log(line.ToString());
        }
    }
}
