/*
 * Refreshes a UI Text about once per second with semicolon-separated diagnostics. Inspector flags
 * choose which items appear: version, network, master/client role, connection state and room
 * summary.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugLabel : MonoBehaviour
{
    [SerializeField]
    private bool showVersion;
    [SerializeField]
    private bool showNetworkStatus;
    [SerializeField]
    private bool showIfIsServer;
    [SerializeField]
    private bool showConnectionState;
    [SerializeField]
    private bool showConnectionVersion;

    private float lastUpdateTime;
    private Text label;

    private void Awake()
    {
        label = GetComponent<Text>();
    }

    private void Update()
    {
        // The text is rebuilt at most once per second, not every frame.
        if (Time.time - lastUpdateTime > 1)
        {
            UpdateLabel();
            lastUpdateTime = Time.time;
        }
    }

    private void UpdateLabel()
    {
        label.text = string.Empty;

        if (showVersion)
            label.text += VersionManager.FullVersion + "; ";

        if (showNetworkStatus)
            label.text += NetworkStatus.NetworkAvailable ? "Network available; " : "No network; ";

        if (showIfIsServer)
            label.text += PhotonNetwork.isMasterClient ? "Server; " : "Client; ";

        if (showConnectionState)
            label.text += PhotonNetwork.connectionState + "; ";

        if (showConnectionVersion)
        {
            string roomCodeText = "; ";
            string multiplayerText = "; Singlepl";

            if (PhotonNetwork.room != null) {
                // Takes up to six characters of the room name. For example, "ABCDEFGH" becomes
                // "ABCDEF", and shorter names are kept whole.
                roomCodeText += PhotonNetwork.room.Name.Substring(0, PhotonNetwork.room.Name.Length > 6 ? 6 : PhotonNetwork.room.Name.Length);

                // A room allowing more than one player shows as multiplayer. Without a room it
                // shows "Singlepl".
                if (PhotonNetwork.room.MaxPlayers > 1)
                    multiplayerText = "; Multipl";
            }

            // Gives, for example, "<gameVersion>; ABCDEF; Multipl".
            label.text += PhotonNetwork.gameVersion + roomCodeText + multiplayerText;
        }
    }
}
