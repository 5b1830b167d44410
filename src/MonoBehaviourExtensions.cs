using UnityEngine;

/// <summary>
/// Stopping a coroutine that may not be running.
/// </summary>
public static class MonoBehaviourExtensions
{
    /// <summary>
    /// Stops the coroutine when it is set and clears the variable that held it.
    /// </summary>
    public static void SafeStopCoroutine(this MonoBehaviour behaviour, ref Coroutine coroutine)
    {
        behaviour.SafeStopCoroutine(coroutine);
        coroutine = null;
    }

    /// <summary>
    /// Stops the coroutine when it is set. The behaviour that runs it may itself be gone already
    /// (null or destroyed); then the coroutine has stopped with it and there is nothing to do.
    /// </summary>
    public static void SafeStopCoroutine(this MonoBehaviour behaviour, Coroutine coroutine)
    {
        if (coroutine != null && behaviour != null)
        {
            behaviour.StopCoroutine(coroutine);
        }
    }
}
