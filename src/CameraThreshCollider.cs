/*
 * Gives sound and vibration feedback when the trigger in front of the camera overlaps a tagged
 * card, grabber or remote phone, but only while the chessboard is tracked as visible. Tags map to
 * feedback in pairs: both grabber tags use the grabber sound and vibration, and both whole-card
 * tags use the card-on-card sound with card vibration. A remote phone uses the chess-on-chess
 * sound and vibration. Every sound is played at medium intensity with a null transform, and each
 * hit also logs a warning.
 */
using UnityEngine;

/// <summary>
/// The collider of the thresh in front of the camera.
/// </summary>
public class CameraThreshCollider : MonoBehaviour
{
	private void OnTriggerEnter(Collider other)
	{
		// Returning early means objects entering the trigger while the board is not visible give
		// no feedback at all.
		if (!ChessboardTrackingHandler.Instance.IsVisible)
		{
			return;
		}

		// Is my card grabber
		if (other.CompareTag("playerCard"))
		{
			Debug.LogWarning("My phone collided with my card grabber");
			Singleton<SoundManager>.Instance.PlaySound(SoundType.PhoneCollidedWithGrabber, null, IntensityLevel.Medium);
			VibrationManager.Vibrate(VibrationTime.PhoneCollidedWithGrabber_15ms);
		}
		// Is my whole card
		else if (other.CompareTag("PlayerWholeCard"))
		{
			Debug.LogWarning("My phone collided with my whole card");
			Singleton<SoundManager>.Instance.PlaySound(SoundType.CardCollidedWithCard, null, IntensityLevel.Medium);
			VibrationManager.Vibrate(VibrationTime.PhoneCollidedWithCard_15ms);
		}
		// Is remote card grabber
		else if (other.CompareTag("RemoteCard"))
		{
			Debug.LogWarning("My phone collided with remote card grabber");
			Singleton<SoundManager>.Instance.PlaySound(SoundType.PhoneCollidedWithGrabber, null, IntensityLevel.Medium);
			VibrationManager.Vibrate(VibrationTime.PhoneCollidedWithGrabber_15ms);
		}
		// Is remote whole card
		else if (other.CompareTag("RemoteWholeCard"))
		{
			Debug.LogWarning("My phone collided with remote whole card");
			Singleton<SoundManager>.Instance.PlaySound(SoundType.CardCollidedWithCard, null, IntensityLevel.Medium);
			VibrationManager.Vibrate(VibrationTime.PhoneCollidedWithCard_15ms);
		}
		else if (other.CompareTag("RemotePhone"))
		{
			Debug.LogWarning("My phone collided with remote phone");
			Singleton<SoundManager>.Instance.PlaySound(SoundType.ChessCollidedWithChess, null, IntensityLevel.Medium);
			VibrationManager.Vibrate(VibrationTime.PhoneCollidedWithChess_15ms);
		}
	}
}
