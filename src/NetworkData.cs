/*
 * Reads the current Wi-Fi network's SSID and BSSID on Android through the WifiManager system
 * service, and derives a short MAC prefix from the BSSID. Both Android getters share one cached
 * WifiManager but read fresh connection info on every call, so their values follow the current
 * connection. Two further helpers take the first non-empty address or name from the
 * System.Net.NetworkInformation interfaces instead.
 */
using System;
using System.Net.NetworkInformation;
using UnityEngine;

public static class NetworkData
{
    private static AndroidJavaObject wifiManager;

    public static string SSID
    {
        get { return GetAndroidSSID(); }
    }
    public static string MacAddress
    {
        get
        {
            // Keeps the first six hex characters of the colon-free BSSID, so "a1:b2:c3:d4:e5:f6"
            // becomes "a1b2c3d4e5f6" and then "a1b2c3"; a null BSSID stays null.
            string bssid = BSSID;
            return bssid == null ? null : bssid.Substring(0, 6);
        }
    }
    public static string BSSID
    {
        get { return GetAndroidBSSID(); }
    }

    private static string GetAndroidBSSID()
    {
        // The WifiManager is fetched once from the current activity and cached for both getters;
        // the using blocks dispose every Java reference but that one, the connection info included.
        if(wifiManager == null)
        {
            using (var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var wifiService = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                wifiManager = wifiService.Call<AndroidJavaObject>("getSystemService", "wifi");
            }
        }

        string line;
        using (var connectionInfo = wifiManager.Call<AndroidJavaObject>("getConnectionInfo"))
        {
            line = connectionInfo.Call<string>("getBSSID");
        }
        // A null reading or the one fixed value checked here gives null; any other address is
        // returned with its colons removed.
        return line == "02:00:00:00:00:00" || line == null ? null : line.Replace(":", string.Empty);
    }
    private static string GetAndroidSSID()
    {
        if (wifiManager == null)
        {
            using (var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var wifiService = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                wifiManager = wifiService.Call<AndroidJavaObject>("getSystemService", "wifi");
            }
        }

        string line;
        using (var connectionInfo = wifiManager.Call<AndroidJavaObject>("getConnectionInfo"))
        {
            line = connectionInfo.Call<string>("getSSID");
        }
        // Only the literal "<unknown ssid>" maps to null; any other text, null included, is
        // returned as read.
        return line == "<unknown ssid>" ? null : line;
    }
    private static string GetDefaultBSSID()
    {
        // Interfaces are checked in enumeration order, and the first with a non-empty address
        // wins; with none, the result is null.
        foreach (NetworkInterface netif in NetworkInterface.GetAllNetworkInterfaces())
        {
            PhysicalAddress physicalAddress = netif.GetPhysicalAddress();
            if (physicalAddress.ToString() != string.Empty)
            {
                return physicalAddress.ToString().Replace(":", string.Empty);
            }
        }
        return null;
    }
    private static string GetDefaultSSID()
    {
        foreach (NetworkInterface netif in NetworkInterface.GetAllNetworkInterfaces())
        {
            string name = netif.Name;
            if (name != string.Empty)
            {
                return name;
            }
        }
        return null;
    }
}
