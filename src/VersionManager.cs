/*
 * Exposes the application version string set in the Unity player settings.
 */
using UnityEngine;

public static class VersionManager
{
    public static string FullVersion => Application.version;
}
