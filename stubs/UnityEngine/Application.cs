// Stand-in for Unity's Application, SystemInfo and Screen: paths, the device id and the phone's language from settings (GAME_DATA_PATH, GAME_DEVICE_ID, GAME_LANGUAGE), values the host sets, and prints for what a phone would do.
using System;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Chinese = 6,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Faroese = 12,
        Finnish = 13,
        French = 14,
        German = 15,
        Greek = 16,
        Hebrew = 17,
        Hungarian = 18,
        Icelandic = 19,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Latvian = 24,
        Lithuanian = 25,
        Norwegian = 26,
        Polish = 27,
        Portuguese = 28,
        Romanian = 29,
        Russian = 30,
        SerboCroatian = 31,
        Slovak = 32,
        Slovenian = 33,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Ukrainian = 38,
        Vietnamese = 39,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string s_PersistentDataPath;

        public static event LogCallback logMessageReceived;

        // Set by the host (from BuildConfig.VERSION).
        public static string version { get; set; } = "0";

        public static string persistentDataPath
        {
            get
            {
                // Unity gives a fixed folder per platform; here the folder is created on first
                // read and cached until ResetSettings.
                if (s_PersistentDataPath == null)
                {
                    string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                    if (string.IsNullOrEmpty(path))
                    {
                        path = Path.Combine(Path.GetTempPath(), "game-data");
                    }
                    Directory.CreateDirectory(path);
                    s_PersistentDataPath = path;
                }
                return s_PersistentDataPath;
            }
        }

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        // The phone's language, named by the setting GAME_LANGUAGE; English when it names none.
        public static SystemLanguage systemLanguage => Enum.TryParse(Environment.GetEnvironmentVariable("GAME_LANGUAGE"), out SystemLanguage language) ? language : SystemLanguage.English;

        // Set by the host with the phone's network: the local area network while the check-ip service runs.
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.NotReachable;

        public static void OpenURL(string url)
        {
            // Only prints the address, where Unity would open it in the browser.
            Console.WriteLine("OpenURL " + url);
        }

        public static void Quit()
        {
            // Unity ends the player; here only a flag for the host is set and the call returns.
            EngineHost.QuitRequested = true;
            Console.WriteLine("Application.Quit");
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static void ResetSettings()
        {
            s_PersistentDataPath = null;
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = Environment.GetEnvironmentVariable("GAME_DEVICE_ID");
                // Without GAME_DEVICE_ID every run reports the same fixed id, unlike Unity's
                // per-device value.
                return string.IsNullOrEmpty(id) ? "device-0000" : id;
            }
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static bool autorotateToLandscapeLeft { get; set; } = true;

        public static bool autorotateToLandscapeRight { get; set; } = true;
    }
}
