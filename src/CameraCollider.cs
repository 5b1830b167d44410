/*
 * Gives the camera a physics body that measures its own speed each frame and reacts to contacts.
 * Hitting a ChessPiece-tagged collider plays a collision sound scaled by the speed level and
 * vibrates; entering a gameBoard trigger only vibrates. The object is activated and deactivated
 * with chessboard visibility, subscribed in Awake and released in OnDestroy.
 */
using UnityEngine;

public class CameraCollider : MonoBehaviour
{
	public SpeedTracker speedTracker { get; private set; }

	private void Awake()
	{
		this.speedTracker = new SpeedTracker(this.transform, 0.03f);

		ChessboardTrackingHandler.VisibilityChanged += OnVisibilityChanged;
	}

	private void OnDestroy()
	{
		ChessboardTrackingHandler.VisibilityChanged -= OnVisibilityChanged;
	}

	private void OnVisibilityChanged(bool isVisible)
	{
		// Deactivating stops Update and collisions while the board is hidden; the handler stays
		// subscribed, so it can reactivate the object.
		this.gameObject.SetActive(isVisible);
	}

	private void Update()
	{
		speedTracker.TrackSpeed(Time.deltaTime);
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (collision.collider.CompareTag("ChessPiece"))
		{
			// Play the sound that the phone hit the chess piece
			Singleton<SoundManager>.Instance.PlaySound(
				SoundType.ChessCollidedWithChess,
				collision.collider.transform,
				speedTracker.GetSpeedLevel());

			// Vibrate
			VibrationManager.Vibrate(VibrationTime.PhoneCollidedWithChess_15ms);
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("gameBoard"))
		{
			// Vibrate
			VibrationManager.Vibrate(VibrationTime.PhoneCollidedWithTable_15ms);
		}
	}
}
