/*
 * Writes a texture as a PNG file into a given directory and returns the full path. Encoded bytes
 * are cached by texture name for the life of the process.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class TextureSaver
{
    /// <summary>
    /// Never cleared. A texture whose name was already seen is written with the bytes cached for
    /// that name.
    /// </summary>
    private static readonly Dictionary<string, byte[]> texturesBuffer = new Dictionary<string, byte[]>();

    public static string SaveTexture(Texture2D texture, string name, string path)
    {
        if (!CheckPath(path))
        {
            Debug.Log("Image cannot be saved. Wrong path: " + path);
            // Gives back a marker string instead of throwing, so callers must check the result.
            return "#wrong_path#";
        }

        var finalPath = CombinePath(path, name);
        var bytes = GetTextureByteArray(texture);

        File.WriteAllBytes(finalPath, bytes);

        Debug.Log("Image saved to " + finalPath);
        return finalPath;
    }

    public static bool CheckPath(string path)
    {
        return !string.IsNullOrEmpty(path);
    }

    /// <summary>
    /// CheckPath has already rejected an empty path, so reading the last character is in range. For
    /// example, "dir" and "a.png" give "dir/a.png".
    /// </summary>
    private static string CombinePath(string path, string name)
    {
        var tempPath = path;
        if (tempPath[tempPath.Length - 1] != '/')
        {
            tempPath += '/';
        }

        tempPath += name;
        return tempPath;
    }

    private static byte[] GetTextureByteArray(Texture2D texture)
    {
        if (texturesBuffer.ContainsKey(texture.name))
        {
            return texturesBuffer[texture.name];
        }

        var bytes = texture.EncodeToPNG();
        texturesBuffer[texture.name] = bytes;

        return bytes;
    }
}
