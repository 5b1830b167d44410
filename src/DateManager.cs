using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Stores the time of each launch and tells how long it was from the previous launch to this one.
/// </summary>
public class DateManager : Singleton<DateManager>
{
    private const string PREFS_LAST_LAUNCH_TIME = "LastLaunchTime";

    private float timeSinceLastLaunch;

    private void Awake()
    {
        if (!initialized)
            Initialize();
    }

    /// <summary>
    /// Reads the previous launch's time, then stores this launch's. Times are UTC ticks.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        DateTime launchTime = DateTime.UtcNow;

        long lastLaunchTicks;
        string lastLaunch = PlayerPrefs.GetString(PREFS_LAST_LAUNCH_TIME, string.Empty);
        if (long.TryParse(lastLaunch, NumberStyles.Integer, CultureInfo.InvariantCulture, out lastLaunchTicks))
        {
            timeSinceLastLaunch = (float)(launchTime - new DateTime(lastLaunchTicks, DateTimeKind.Utc)).TotalMinutes;
        }
        else
        {
            // The first launch has no previous one.
            timeSinceLastLaunch = 0f;
        }

        PlayerPrefs.SetString(PREFS_LAST_LAUNCH_TIME, launchTime.Ticks.ToString(CultureInfo.InvariantCulture));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Minutes from the previous launch to this one; 0 on the first launch, negative if the
    /// device clock went back.
    /// </summary>
    public float GetTimeSinceLastLaunch()
    {
        return timeSinceLastLaunch;
    }
}
