/*
 * Holds the starting time per side, the delay in seconds and the delay type for each of the four
 * listed clock types. Only Fischer names a delay type (Before), and Standard has a 20-minute time
 * with no delay.
 */
using System;
using System.Collections.Generic;

public class DefaultClockSettings
{
    /// <summary>
    /// Reading a clock type missing from this table through the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<ClockController.ClockType, ClockController.ClockSettings> defaultSettings = new Dictionary<ClockController.ClockType, ClockController.ClockSettings> 
    {
        {
            ClockController.ClockType.Standard, 
            new ClockController.ClockSettings
            {
                Delay = 0,
                Time = new TimeSpan(0, 20, 0),
                DelayType = ClockController.ClockDelayType.None
            }
        },
        {
            ClockController.ClockType.Bronstein,
            new ClockController.ClockSettings
            {
                Delay = 5,
                Time = new TimeSpan(0, 15, 0),
                DelayType = ClockController.ClockDelayType.None
            }
        },
        {
            ClockController.ClockType.Fischer,
            new ClockController.ClockSettings
            {
                Delay = 5,
                Time = new TimeSpan(0, 14, 0),
                DelayType = ClockController.ClockDelayType.Before
            }
        },
        {
            ClockController.ClockType.Delay,
            new ClockController.ClockSettings
            {
                Delay = 5,
                Time = new TimeSpan(0, 13, 0),
                DelayType = ClockController.ClockDelayType.None
            }
        }
    };
}
