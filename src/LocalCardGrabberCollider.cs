/*
 * While the chessboard is tracked, a trigger contact on the local grabber logs, calls Vibrate(15)
 * and plays the grabber collision sound. It does this both for a remote card grabber and for a
 * remote whole card.
 */
using UnityEngine;

public class LocalCardGrabberCollider : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        // Gives no feedback at all while the board is not visible.
        if (!ChessboardTrackingHandler.Instance.IsVisible)
        {
            return;
        }

        if (other.CompareTag("RemoteCard"))
        {
            Debug.LogWarning("My card grabber collided with remote card grabber");
            Singleton<SoundManager>.Instance.PlaySound(SoundType.PhoneCollidedWithGrabber, intensity: IntensityLevel.Medium);
            VibrationManager.Vibrate(15);
            return;
        }

        if (other.CompareTag("RemoteWholeCard"))
        {
            Debug.LogWarning("My card grabber collided with remote whole card");
            Singleton<SoundManager>.Instance.PlaySound(SoundType.PhoneCollidedWithGrabber, intensity: IntensityLevel.Medium);
            VibrationManager.Vibrate(15);
        }
    }
}
