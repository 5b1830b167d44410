// Stand-in for Photon Voice's PhotonVoiceRecorder: the microphone behind it is a device, so it prints what it is told to do.
using UnityEngine;

public class PhotonVoiceRecorder : MonoBehaviour
{
    private bool transmit;
    private bool detect;

    /// <summary>Whether the microphone's sound goes to the room.</summary>
    public bool Transmit
    {
        get { return transmit; }
        set
        {
            transmit = value;
            Debug.Log("Voice: transmit " + (value ? "on" : "off"));
        }
    }

    /// <summary>Whether sound is sent only while a voice is heard.</summary>
    public bool Detect
    {
        get { return detect; }
        set
        {
            detect = value;
            Debug.Log("Voice: voice detection " + (value ? "on" : "off"));
        }
    }
}
