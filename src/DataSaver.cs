/*
 * Stores BinaryFormatter-serialized objects as files in a Sessions folder under Unity's persistent
 * data path, named by the caller. Save writes on a new background thread, with saves serialized by
 * a shared lock. Load, Delete and ClearAll run synchronously on the caller's thread; Load waits
 * on the same lock, so it never opens a file while a save is writing it.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using UnityEngine;

public static class DataSaver
{
    private static readonly string DATA_FOLDER = Application.persistentDataPath + "/Sessions/";
    private static readonly object locker = new object();

    public static void Save(string path, object data)
    {
        // Null data is dropped without touching any existing file.
        if (data == null)
            return;

        // Save returns before the write finishes, so a Load right after it may still read the
        // previous file.
        Thread thread = new Thread(() => SaveOnOtherThread(path, data));
        thread.Start();
    }

    private static void SaveOnOtherThread(string path, object data)
    {
        lock (locker)
        {
            BinaryFormatter binaryFormatter = new BinaryFormatter();

            if (!Directory.Exists(DATA_FOLDER))
                Directory.CreateDirectory(DATA_FOLDER);

            path = DATA_FOLDER + path;

            // FileMode.Create truncates an existing file; if serialization throws, the exception
            // is only logged.
            using (FileStream file = File.Open(path, FileMode.Create))
            {
                try
                {
                    binaryFormatter.Serialize(file, data);
                }
                catch (System.Exception ex)
                {
                    Debug.LogWarningFormat("<color=#f4ee42ff>Saver:</color> Exception during serialization: {0} {1} {2}", ex, ex.Message, ex.StackTrace);
                }
            }
        }
    }

    public static T Load<T>(string path) where T : class
    {
        path = DATA_FOLDER + path;

        if (!File.Exists(path))
            return null;

        BinaryFormatter binaryFormatter = new BinaryFormatter();
        T data = null;

        lock (locker)
        using (FileStream file = File.Open(path, FileMode.Open))
        {
            try
            {
                // A file holding another type yields null through the as cast, and unreadable data
                // is logged and also returns null.
                data = binaryFormatter.Deserialize(file) as T;
            }
            catch (System.Exception ex)
            {
                Debug.LogWarningFormat("<color=#f4ee42ff>Sessions:</color> Exception during deserialization: {0} {1} {2}", ex, ex.Message, ex.StackTrace);
            }
        }

        return data;
    }

    public static void Delete(string path)
    {
        path = DATA_FOLDER + path;

        if (File.Exists(path))
            File.Delete(path);
    }

    public static void ClearAll()
    {
        // Removes the whole folder recursively; the next Save recreates it.
        if (Directory.Exists(DATA_FOLDER))
            Directory.Delete(DATA_FOLDER, true);
    }
}
