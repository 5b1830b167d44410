/*
 * Copies the Inspector's debug and spectator switches into static flags on Awake, and shows or
 * hides the listed debug objects to match, so other code can read the flags without a reference to
 * this component.
 */
using System;
using UnityEngine;

public class DebugController : MonoBehaviour
{
    public static readonly TimeSpan TEMP_USAGE_TIME = TimeSpan.FromMinutes(3);

    public static bool DebugEnabled { get; private set; }
    public static bool SpectatorsEnabled { get; private set; }

    [SerializeField] private bool enableDebug;
    [SerializeField] private bool enableSpectators;

    [SerializeField] private GameObject[] debugObjects;

    private void Awake()
    {
        DebugEnabled = enableDebug;
        SpectatorsEnabled = enableSpectators;

        foreach (GameObject obj in debugObjects)
            obj.SetActive(DebugEnabled);
    }
}
