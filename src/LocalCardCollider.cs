/*
 * While the chessboard is tracked, a trigger contact plays a sound and calls Vibrate(15). A remote
 * card's grabber and a remote whole card each get their own sound.
 */
using UnityEngine;

public class LocalCardCollider : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (!ChessboardTrackingHandler.Instance.IsVisible)
        {
            return;
        }

        // The grabber tag is checked first and returns early, so one contact gives only one
        // reaction.
        if (other.CompareTag("RemoteCard"))
        {
            Debug.LogWarning("My card сollided with remote card grabber");
            Singleton<SoundManager>.Instance.PlaySound(SoundType.PhoneCollidedWithGrabber, intensity: IntensityLevel.Medium);
            VibrationManager.Vibrate(15);
            return;
        }

        if (other.CompareTag("RemoteWholeCard"))
        {
            Debug.LogWarning("My card сollided with remote whole card");
            Singleton<SoundManager>.Instance.PlaySound(SoundType.CardCollidedWithCard, intensity: IntensityLevel.Medium);
            VibrationManager.Vibrate(15);
        }
    }
}
