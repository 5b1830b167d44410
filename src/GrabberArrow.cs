/*
 * Every 0.25 s, while the card is visible to the local player, this script picks which grabber
 * visual to show. If the grabber point is over the settings or switch button and nothing is held,
 * it shows the arrow and hides the magnet and magic effects. Otherwise it shows the magnet or the
 * magic effects, depending on the global strategy type. It also asks for the 3D button under the
 * grabber, and if that button has a non-empty tooltip, shows it on the local card for 3 seconds.
 */
using UnityEngine;

public class GrabberArrow : MonoBehaviour
{
    [SerializeField] private PlayerCard playerCard;
    [SerializeField] private GameObject magnet;
    [SerializeField] private GameObject magicEffects;
    [SerializeField] private GameObject arrow;

    private float lastCheckTime;
    private const float CHECK_INTERVAL = .25f;

    void Update()
    {
        // Throttle: after a check at t = 1.00, every frame before t = 1.25 returns here.
        if (Time.time - lastCheckTime < CHECK_INTERVAL)
        {
            return;
        }

        if (!playerCard.Components.CardSync.IsVisibleForLocal)
        {
            return;
        }

        // The timestamp is set only after the visibility test, so while the card is hidden the
        // test repeats every frame and the check runs on the first visible frame.
        lastCheckTime = Time.time;

        bool aboveSettingsOrSwitch = playerCard.IsAboveSettings() || playerCard.IsAboveSwitchButton();
        bool hasNoPiece = playerCard.CurrentPiece == null;

        if (aboveSettingsOrSwitch && hasNoPiece)
        {
            arrow.SetActive(true);
            magnet.SetActive(false);
            magicEffects.SetActive(false);
        }
        else
        {
            arrow.SetActive(false);

            if (Singleton<StrategiesController>.Instance.CurrentStrategyType == StrategyType.Magic)
            {
                magicEffects.SetActive(true);
            }
            else
            {
                magnet.SetActive(true);
            }
        }

        UIButton3D buttonAbove = playerCard.GetButtonAbove();

        if (buttonAbove != null)
        {
            string message = buttonAbove.GetTooltipMessage();

            if (message != string.Empty)
            {
                // The tooltip always goes to PlayerCard.Local, whichever card this component
                // belongs to.
                PlayerCard.Local.Components.Tooltip.ShowCustomTooltip(message, CardTooltip.DEFAULT_FONT_SIZE, 3f);
            }
        }
    }
}
