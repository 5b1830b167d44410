/*
 * Polls connectivity every two seconds by downloading NetworkController.CheckIpLink, and counts
 * the network as available only when the reply parses as an IP address. Results are stored in the
 * static NetworkAvailable and IP and announced through StatusUpdated.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.NetworkInformation;
using UnityEngine;

public class NetworkStatus : MonoBehaviour
{
    private static IPAddress ip;
    public static event Action<bool> StatusUpdated;
    public static event Action NetworkRequiredAction;

    public static bool NetworkAvailable { get; private set; }
    public static IPAddress IP { get { return ip; } }

    readonly float checkInterval = 2.0f;
    private Coroutine checkCoroutine = null;
    /// <summary>
    /// Starting far in the past makes the first Update launch a check at once.
    /// </summary>
    float lastCheckTime = -100f;

    #region Base Voids
    private void Update()
    {
        if (Time.time - lastCheckTime > checkInterval)
        {
            // A check still running when the next one is due is abandoned and reported as no
            // network.
            if (checkCoroutine != null)
            {
                StopCoroutine(checkCoroutine);
                NetworkAvailable = false;
                ip = null;
                StatusUpdated.SafeInvoke(NetworkAvailable);
            }
            checkCoroutine = StartCoroutine(CheckNetwork());
            lastCheckTime = Time.time;
        }
    }
    IEnumerator CheckNetwork()
    {
        WWW www = new WWW(NetworkController.CheckIpLink);
        yield return www;
        Debug.LogWarning("www.text =>  " + NetworkController.CheckIpLink + " => " + www.text);
        // The non-short-circuit & makes TryParse always run, so ip is rewritten on every check.
        NetworkAvailable = string.IsNullOrEmpty(www.error) & !string.IsNullOrEmpty(www.text) & IPAddress.TryParse(www.text, out ip);
        StatusUpdated.SafeInvoke(NetworkAvailable);
        checkCoroutine = null;
    }
    #endregion

    public static void InvokeNoNetwork()
    {
        NetworkRequiredAction.SafeInvoke();
    }
}
