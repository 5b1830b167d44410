/*
 * Extends the base Update with a Photon room check that runs at most once per CHECK_INTERVAL
 * seconds.
 */
using UnityEngine;

public class UIConnectButton3D : UIButton3D
{
    private const string CONNECT_TEXT = "ENTER ROOM";
    private const string DISCONNECT_TEXT = "LEFT ROOM";
    private const float CHECK_INTERVAL = 1.0f;

    private float lastCheckTime;

    protected override void Update()
    {
        base.Update();

        // lastCheckTime starts at 0, so the first check waits until one second of game time has
        // passed.
        if (Time.time - lastCheckTime < CHECK_INTERVAL)
        {
            return;
        }
        lastCheckTime = Time.time;

        if (!PhotonNetwork.inRoom || PhotonNetwork.playerList.Length <= 1)
        {
            return;
        }
    }
}
