/*
 * Vibrates the local card's device briefly when its trigger enters other colliders. Per-layer
 * overlap counters let only the first board or settings-button overlap vibrate, and Update clears
 * them while a piece is held. A cooldown also filters repeated touches of one object.
 */
using UnityEngine;

public class PlayerCardVibrations : MonoBehaviour
{
    private const int BoardLayer = 15;
    private const int SettingsButtonLayer = 16;
    private const int VibrationLength = 15;
    private const float VibrationCooldown = 0.3f;

    private PlayerCard playerCard;
    
    private GameObject lastCollision;
    private float lastCollisionAllowedTime;

    private int settingsTouches = 0;
    private int boardTouches = 0;

    private void Awake()
    {
        playerCard = GetComponentInParent<PlayerCard>();

        if (!playerCard.IsLocal)
            Debug.LogError("Vibration object on remote card!");
    }

    private void Update()
    {
        if (playerCard.CurrentPiece != null)
        {
            boardTouches = 0;
            settingsTouches = 0;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Counters change before the skip check, so overlaps are counted even when no vibration
        // follows.
        switch (other.gameObject.layer)
        {
            case BoardLayer:
                boardTouches++;
                break;
            case SettingsButtonLayer:
                settingsTouches++;
                break;
        }

        if (ShouldSkipVibration(other))
            return;

        VibrationManager.Vibrate(VibrationLength, false);

        lastCollision = other.gameObject;
        lastCollisionAllowedTime = Time.time + VibrationCooldown;
    }

    private bool ShouldSkipVibration(Collider other)
    {
        if (SettingsPanelRotator.InTransition)
            return true;

        // A second overlapping collider on the same layer stays silent. For example, entering two
        // board colliders gives boardTouches 2, so the second does not vibrate.
        if (boardTouches > 1 || settingsTouches > 1)
            return true;

        if (lastCollision == null || lastCollisionAllowedTime <= Time.time)
            return false;

        // Within the 0.3 s cooldown, the same object or one with the same name is skipped. For
        // example, after touching X at t=1, a new touch of X at 1.2 is skipped, but at 1.3 it
        // vibrates.
        if (lastCollision == other.gameObject || (lastCollision.name == other.gameObject.name))
            return true;

        return false;
    }

    private void OnTriggerExit(Collider other)
    {
        switch (other.gameObject.layer)
        {
            case BoardLayer:
                boardTouches--;
                break;
            case SettingsButtonLayer:
                settingsTouches--;
                break;
        }
    }
}
