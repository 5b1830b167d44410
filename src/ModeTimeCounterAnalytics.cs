/*
 * Adds up the seconds spent in singleplayer and multiplayer using per-frame coroutines, and sends
 * both totals once, when this object is destroyed. Starting one counter stops the other, so time
 * is never counted in both modes at once. The totals are never reset, so they cover the object's
 * whole lifetime.
 */
using System.Collections;
using UnityEngine;

public class ModeTimeCounterAnalytics : MonoBehaviour
{
    public static ModeTimeCounterAnalytics Instance;

    private Coroutine singleplayerCoroutine;
    private float singleplayerCounter;

    private Coroutine multiplayerCoroutine;
    private float multiplayerCounter;

    private void Awake()
    {
        // Instance points at the most recently awakened counter.
        Instance = this;
    }

    private void OnDestroy()
    {
        AnalyticsService.TimeInModes("singleplayer", singleplayerCounter);
        AnalyticsService.TimeInModes("multiplayer", multiplayerCounter);
    }

    public void StartSingleplayerCounter()
    {
        StopMultiplayerCounter();

        // The null check makes repeated Start calls harmless; after a stop, restarting keeps
        // adding to the same total.
        if (singleplayerCoroutine == null)
            singleplayerCoroutine = StartCoroutine(SingleplayerCounter());
    }

    public void StopSingleplayerCounter()
    {
        if (singleplayerCoroutine != null)
        {
            StopCoroutine(singleplayerCoroutine);
            singleplayerCoroutine = null;
        }
    }

    public void StartMultiplayerCounter()
    {
        StopSingleplayerCounter();

        if (multiplayerCoroutine == null)
            multiplayerCoroutine = StartCoroutine(MultiplayerCounter());
    }

    public void StopMultiplayerCounter()
    {
        if (multiplayerCoroutine != null)
        {
            StopCoroutine(multiplayerCoroutine);
            multiplayerCoroutine = null;
        }
    }

    private IEnumerator SingleplayerCounter()
    {
        while (true)
        {
            // Time.deltaTime is scaled time, so time frozen by a zero timeScale is not counted.
            singleplayerCounter += Time.deltaTime;
            yield return null;
        }
    }

    private IEnumerator MultiplayerCounter()
    {
        while (true)
        {
            multiplayerCounter += Time.deltaTime;
            yield return null;
        }
    }
}
