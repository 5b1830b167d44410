/*
 * Each static helper builds an AnalyticsModel with a fixed event name and fixed parameter keys,
 * then sends it as a Unity Analytics custom event. For example, ButtonClicked("Play") sends
 * "Button clicked" with button_name set to "Play".
 */
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsService : MonoBehaviour
{
    /// <summary>
    /// These are the exact event names sent; renaming one sends later data under a different event
    /// name.
    /// </summary>
    private const string SWITCH_FLIPPED = "Switch flipped";
    private const string BUTTON_CLICKED = "Button clicked";
    private const string TUTORIAL = "Tutorial";
    private const string NETWORK = "Network";
    private const string MODES = "Modes";
    private const string ERROR = "Error";

    public static void SwitchFlipped(string name, string state)
    {
        AnalyticsModel analyticsModel = new AnalyticsModel(SWITCH_FLIPPED);
        analyticsModel.AddValue("switch_name", name);
        analyticsModel.AddValue("state", state);
        Send(analyticsModel);
    }

    public static void ButtonClicked(string name)
    {
        AnalyticsModel analyticsModel = new AnalyticsModel(BUTTON_CLICKED);
        analyticsModel.AddValue("button_name", name);
        Send(analyticsModel);
    }

    public static void TutorialAction(string action)
    {
        AnalyticsModel analyticsModel = new AnalyticsModel(TUTORIAL);
        analyticsModel.AddValue("tutorial_action", action);
        Send(analyticsModel);
    }

    public static void NetworkAction(string action)
    {
        AnalyticsModel analyticsModel = new AnalyticsModel(NETWORK);
        analyticsModel.AddValue("network_action", action);
        Send(analyticsModel);
    }

    public static void TimeInModes(string mode, float time)
    {
        AnalyticsModel analyticsModel = new AnalyticsModel(MODES);
        analyticsModel.AddValue("mode_name", mode);
        // mode_time is a float count of seconds, as accumulated by ModeTimeCounterAnalytics.
        analyticsModel.AddValue("mode_time", time);
        Send(analyticsModel);

        Debug.Log("<color=#C7EFCFFF>Analytics:</color> Sending " + mode + " time " + time);
    }

    public static void Error(string error)
    {
        AnalyticsModel analyticsModel = new AnalyticsModel(ERROR);
        analyticsModel.AddValue("error", error);
        Send(analyticsModel);
    }

    private static void Send(AnalyticsModel analyticsModel)
    {
        // The Values dictionary is passed directly as the event's parameters.
        Analytics.CustomEvent(analyticsModel.EventName, analyticsModel.Values);
    }
}
