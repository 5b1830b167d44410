/*
 * Looks up the public Downloads directory through Android's Environment Java class and caches the
 * path after the first access. The lookup goes through the Android Java bridge, so it needs the
 * Android runtime.
 */
using UnityEngine;

public static class FoldersLocator
{
    private static string downloadsFolderPath;
    public static string DownloadsFolderPath
    {
        get
        {
            if (downloadsFolderPath == null)
                downloadsFolderPath = GetDownloadsPath();
            return downloadsFolderPath;
        }
    }

    private static string GetDownloadsPath()
    {
        return GetAndroidDownloadsPath();
    }

    private static string GetAndroidDownloadsPath()
    {
        // Reads Environment.DIRECTORY_DOWNLOADS, passes it to getExternalStoragePublicDirectory
        // and returns that File's absolute path; the using blocks dispose both Java objects.
        using (AndroidJavaObject environment = new AndroidJavaObject("android.os.Environment"))
        {
            string directoryDownloads = environment.GetStatic<string>("DIRECTORY_DOWNLOADS");

            using (AndroidJavaObject downloadsDirectory = environment.CallStatic<AndroidJavaObject>("getExternalStoragePublicDirectory", directoryDownloads))
            {
                return downloadsDirectory.Call<string>("getAbsolutePath");
            }
        }
    }

    private static string GetDefaultDownloadsPath()
    {
        return Application.persistentDataPath;
    }
}
