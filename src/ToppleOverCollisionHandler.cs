/*
 * Plays a topple-over sound when a fallen, moving piece touches the board or a detach trigger.
 */
using UnityEngine;

public class ToppleOverCollisionHandler : MonoBehaviour
{
    ChessPiece piece = null;

    private bool lastSampleFallen = false;
    private bool wasFallen = false;
    private float time = 0;

    private void Awake()
    {
        piece = transform.parent.GetComponent<ChessPiece>();
    }

    /// <summary>
    /// IsFallen is sampled once per second, and wasFallen holds the earlier sample, so the sound
    /// only plays for a piece that was upright until recently.
    /// </summary>
    private void Update()
    {
        time += Time.deltaTime;
        if (time >= 1)
        {
            wasFallen = lastSampleFallen;
            lastSampleFallen = piece.IsFallen;
            time = 0;
        }
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.CompareTag("gameBoard") || collider.CompareTag("enableDetach"))
        {
            if (piece.IsFallen && !wasFallen && piece.SpeedTracker.GetSpeedLevel() != IntensityLevel.None)
            {
                Singleton<SoundManager>.Instance.PlaySound(SoundType.ChessToppleOver, transform, IntensityLevel.Medium);
            }
        }
    }
}
