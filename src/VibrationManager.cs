/*
 * Vibrates the phone through Android's vibrator service, asked for once from the current activity
 * and kept.
 */
using UnityEngine;

public static class VibrationManager
{
    /// <summary>
    /// Length of the feedback for picking, placing and pressing, well above the 15 ms contact
    /// buzzes.
    /// </summary>
    private const int LONG_VIBRATION_MS = 50;

    private static AndroidJavaObject vibrator;

    private static AndroidJavaObject Vibrator
    {
        get
        {
            if (vibrator == null)
            {
                using (var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    vibrator = currentActivity.Call<AndroidJavaObject>("getSystemService", "vibrator");
                }
            }

            return vibrator;
        }
    }

    /// <summary>
    /// The feedback for taking or releasing a piece and for pressing a button or a switch.
    /// </summary>
    public static void LongVibrate()
    {
        Vibrate(LONG_VIBRATION_MS);
    }

    public static void Vibrate(int milliseconds)
    {
        Vibrate(milliseconds, false);
    }

    /// <summary>
    /// With cancel the vibration still running is stopped before this one starts.
    /// </summary>
    public static void Vibrate(int milliseconds, bool cancel)
    {
        if (cancel)
            Vibrator.Call("cancel");

        Vibrator.Call("vibrate", (long)milliseconds);
    }

    public static void Vibrate(VibrationTime time)
    {
        Vibrate(GetMilliseconds(time), false);
    }

    private static int GetMilliseconds(VibrationTime time)
    {
        switch (time)
        {
            case VibrationTime.PhoneCollidedWithChess_15ms:
            case VibrationTime.PhoneCollidedWithTable_15ms:
            case VibrationTime.PhoneCollidedWithGrabber_15ms:
            case VibrationTime.PhoneCollidedWithCard_15ms:
                return 15;
            default:
                throw new System.ArgumentOutOfRangeException("time", time, null);
        }
    }
}
