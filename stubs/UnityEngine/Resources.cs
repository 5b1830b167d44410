// Stand-in for Unity's Resources and TextAsset: loads a text file from the Resources folder next to the program (copied from src/Resources) or an object the host registered under that name.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            m_Bytes = bytes;
        }

        public string text => Encoding.UTF8.GetString(m_Bytes);
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        internal static Object Load(string path, Type type)
        {
            if (EngineHost.s_Registered.TryGetValue(path, out Object registered) && type.IsInstanceOfType(registered))
            {
                return registered;
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = Find(path);
                if (file != null)
                {
                    return new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
                }
            }
            return null;
        }

        // Looks in the Resources folder next to the program (and in src/Resources there, where the build copies it now).
        private static string Find(string path)
        {
            foreach (string folderName in new[] { "Resources", Path.Combine("src", "Resources") })
            {
                string full = Path.Combine(AppContext.BaseDirectory, folderName, path);
                string folder = Path.GetDirectoryName(full);
                if (!Directory.Exists(folder))
                {
                    continue;
                }
                string stem = Path.GetFileName(full);
                foreach (string file in Directory.GetFiles(folder))
                {
                    if (Path.GetFileNameWithoutExtension(file) == stem && !file.EndsWith(".meta", StringComparison.Ordinal))
                    {
                        return file;
                    }
                }
            }
            return null;
        }
    }
}
