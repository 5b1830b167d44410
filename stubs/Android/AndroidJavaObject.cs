// Stand-in for Unity's Java bridge (AndroidJavaObject): answers from this machine the Java calls the game makes, as a phone would.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// A Java object (or class) by its class name. The calls the game relies on are answered: the public Downloads
    /// folder lies under the storage root (env GAME_STORAGE_ROOT, else a folder in the system temp dir), the Wi-Fi
    /// manager answers as a phone with no Wi-Fi information, getSystemService gives the service asked for. Any other
    /// call prints what was asked ("Android: vibrate(15)") and answers with a new object for an object, else nothing.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        private const string FileClass = "java.io.File";
        // The answer to a call not modelled: a new object when an object is wanted, else the type's default.
        private static readonly object Unknown = new object();

        private readonly string className;
        // The path of a java.io.File.
        private readonly string path;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            if (className == FileClass && args != null && args.Length > 0)
                path = args[0] as string;
        }

        /// <summary>The phone's shared storage: env GAME_STORAGE_ROOT, else a folder in the system temp dir.</summary>
        public static string StorageRoot
        {
            get
            {
                string root = System.Environment.GetEnvironmentVariable("GAME_STORAGE_ROOT");
                return string.IsNullOrEmpty(root) ? Path.Combine(Path.GetTempPath(), "game-storage") : root;
            }
        }

        public void Call(string methodName, params object[] args)
        {
            Answer(methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return As<T>(Answer(methodName, args));
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Answer(methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return As<T>(Answer(methodName, args));
        }

        public T Get<T>(string fieldName)
        {
            return As<T>(Field(fieldName));
        }

        public T GetStatic<T>(string fieldName)
        {
            return As<T>(Field(fieldName));
        }

        public void Dispose()
        {
        }

        public override string ToString()
        {
            return path ?? className;
        }

        private object Field(string fieldName)
        {
            switch (className + "." + fieldName)
            {
                case "android.os.Environment.DIRECTORY_DOWNLOADS":
                    return "Download";
                case "com.unity3d.player.UnityPlayer.currentActivity":
                    return new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
            }

            Debug.Log("Android: " + className + "." + fieldName);
            return Unknown;
        }

        private object Answer(string methodName, object[] args)
        {
            args = args ?? new object[0];
            switch (methodName)
            {
                case "getExternalStoragePublicDirectory":
                    if (className == "android.os.Environment")
                    {
                        // A phone's public folders exist.
                        string folder = Path.Combine(StorageRoot, Convert.ToString(args[0]));
                        Directory.CreateDirectory(folder);
                        return new AndroidJavaObject(FileClass, folder);
                    }
                    break;
                case "getAbsolutePath":
                case "getPath":
                    if (className == FileClass)
                        return path;
                    break;
                case "getSystemService":
                    return new AndroidJavaObject(ServiceClass(Convert.ToString(args[0])));
                case "getConnectionInfo":
                    if (className == "android.net.wifi.WifiManager")
                        return new AndroidJavaObject("android.net.wifi.WifiInfo");
                    break;
                case "getBSSID":
                    // What Android gives when it shares no Wi-Fi information.
                    if (className == "android.net.wifi.WifiInfo")
                        return "02:00:00:00:00:00";
                    break;
                case "getSSID":
                    if (className == "android.net.wifi.WifiInfo")
                        return "<unknown ssid>";
                    break;
                case "hasVibrator":
                    if (className == "android.os.Vibrator")
                        return true;
                    break;
            }

            Debug.Log("Android: " + methodName + "(" + string.Join(", ", args) + ")");
            return Unknown;
        }

        private static string ServiceClass(string service)
        {
            switch (service)
            {
                case "wifi":
                    return "android.net.wifi.WifiManager";
                case "vibrator":
                    return "android.os.Vibrator";
                default:
                    return "java.lang.Object";
            }
        }

        private static T As<T>(object answer)
        {
            if (answer == Unknown)
            {
                if (typeof(T) == typeof(AndroidJavaObject))
                    return (T)(object)new AndroidJavaObject("java.lang.Object");
                return default(T);
            }

            return answer == null ? default(T) : (T)answer;
        }
    }
}
