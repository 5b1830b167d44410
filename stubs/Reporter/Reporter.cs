// Stand-in for the log viewer plug-in (Reporter): keeps the recent log lines and prints them when shown.
using System.Collections.Generic;
using UnityEngine;

public class Reporter : MonoBehaviour
{
    private const int KeptLines = 100;

    /// <summary>Whether the viewer is open.</summary>
    public bool show;

    private readonly Queue<string> lines = new Queue<string>();
    private bool printing;

    private void Awake()
    {
        Application.logMessageReceived += Keep;
    }

    private void OnDestroy()
    {
        Application.logMessageReceived -= Keep;
    }

    /// <summary>Opens the viewer: prints the recent log lines, oldest first.</summary>
    public void doShow()
    {
        show = true;
        printing = true;
        try
        {
            Debug.Log("Reporter: the last " + lines.Count + " log lines\n" + string.Join("\n", lines));
        }
        finally
        {
            printing = false;
        }
    }

    private void Keep(string condition, string stackTrace, LogType type)
    {
        if (printing)
            return;

        lines.Enqueue(type + ": " + condition);
        while (lines.Count > KeptLines)
            lines.Dequeue();
    }
}
