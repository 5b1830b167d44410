/*
 * Reacts to this object's trigger touching tagged colliders, but only while the chessboard is
 * tracked. Each match vibrates the device and returns, so only the first matching tag acts, and
 * untagged colliders do nothing.
 */
using UnityEngine;

public class RemotePhoneCollider : MonoBehaviour
{
    private const int VibrationLength = 15;

    private void OnTriggerEnter(Collider other)
    {
        if (!ChessboardTrackingHandler.Instance.IsVisible)
            return;

        // The board only vibrates and plays no sound.
        if (other.CompareTag("gameBoard"))
        {
            Debug.LogWarning("Remote phone collided with board");
            VibrationManager.Vibrate(VibrationLength, false);
            return;
        }
         
        // Both grabber tags, remote and own, play the phone-grabber sound; both whole-card tags
        // play the card-card sound.
        if (other.CompareTag("RemoteCard"))
        {
            Debug.LogWarning("Remote phone collided with remote card grabber");
            SoundManager.Instance.PlaySound(SoundType.PhoneCollidedWithGrabber);
            VibrationManager.Vibrate(VibrationLength, false);
            return;
        }

        if (other.CompareTag("RemoteWholeCard"))
        {
            Debug.LogWarning("Remote phone collided with remote whole card");
            SoundManager.Instance.PlaySound(SoundType.CardCollidedWithCard);
            VibrationManager.Vibrate(VibrationLength, false);
            return;
        }

        if (other.CompareTag("playerCard"))
        {
            Debug.LogWarning("Remote phone collided with my card grabber");
            SoundManager.Instance.PlaySound(SoundType.PhoneCollidedWithGrabber);
            VibrationManager.Vibrate(VibrationLength, false);
            return;
        }

        if (other.CompareTag("PlayerWholeCard"))
        {
            Debug.LogWarning("Remote phone collided with my whole card");
            SoundManager.Instance.PlaySound(SoundType.CardCollidedWithCard);
            VibrationManager.Vibrate(VibrationLength, false);
            return;
        }
    }
}
