/*
 * Coroutine that copies two Vuforia dataset files from streaming assets into
 * persistentDataPath/Vuforia, then raises ExctractCompleted. A file that already exists at the
 * destination is skipped, and one that cannot be read is not written, so a later run tries it
 * again. The event is raised even when no file was copied. It must be run through StartCoroutine,
 * because the reads are awaited by yielding the WWW request.
 */
using System;
using System.Collections;
using System.IO;

using UnityEngine;

public class ObbExtractor
{
    public event Action ExctractCompleted;

    public IEnumerator ExtractObbDatasets()
    {
        var filesInOBB = new string[] { "Magic_Chess.dat", "Magic_Chess.xml" };

        foreach (var filename in filesInOBB)
        {
            var outputFilePath = Application.persistentDataPath + "/Vuforia/" + filename;
            if (File.Exists(outputFilePath))
                continue;

            if (!Directory.Exists(Path.GetDirectoryName(outputFilePath)))
                Directory.CreateDirectory(Path.GetDirectoryName(outputFilePath));

            var www = new WWW(Application.streamingAssetsPath + "/Vuforia/" + filename);
            // The coroutine resumes only after the request has finished downloading.
            yield return www;

            Save(www, outputFilePath);

            // Waits a frame before the next file, so each copy happens in its own frame.
            yield return new WaitForEndOfFrame();
        }

        ExctractCompleted.SafeInvoke();
    }

    private void Save(WWW www, string outputPath)
    {
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("Failure!! - File could not be read for: " + outputPath + " (" + www.error + ")");
            return;
        }

        File.WriteAllBytes(outputPath, www.bytes);
        if (File.Exists(outputPath))
            Debug.Log("File successfully saved at: " + outputPath);
        else
            Debug.Log("Failure!! - File does not exist at: " + outputPath);
    }
}
