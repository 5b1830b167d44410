using UnityEngine;

/// <summary>
/// A player's phone in the room (the "PhoneSync" object each player instantiates on joining). The copy this client
/// owns is the local phone, and its voice recorder carries this player's voice.
/// </summary>
public class PhoneNetworkSync : Photon.MonoBehaviour
{
    public static PhoneNetworkSync LocalPhone { get; private set; }

    public PhotonVoiceRecorder VoiceRecorder { get; private set; }

    private void Awake()
    {
        VoiceRecorder = GetComponent<PhotonVoiceRecorder>();

        if (photonView.isMine)
            LocalPhone = this;
    }

    private void OnDestroy()
    {
        if (LocalPhone == this)
            LocalPhone = null;
    }
}
