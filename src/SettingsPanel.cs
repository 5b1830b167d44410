/*
 * Shows the clock button only when the current theme is purchased or the default skin is active,
 * rechecking when the panel opens, when the skin changes and after each successful purchase. A tap
 * on the button while it is not interactive shows a five-second tooltip about buying a theme.
 */
using UnityEngine;

public class SettingsPanel : CustomPanel
{
    [SerializeField]
    private UIButton3D clockButton;

    private void Awake()
    {
        SkinsController.SkinChanged += UpdateClockButtonAvailability;
        Purchaser.SuccessfullPurchase += OnSuccessfulPurchase;
        clockButton.OnClickNotInteractive += ShowTooltipClockNotAvailable;
    }

    private void OnDestroy()
    {
        // The static-event handlers are removed here so a destroyed panel is not called back.
        SkinsController.SkinChanged -= UpdateClockButtonAvailability;
        Purchaser.SuccessfullPurchase -= OnSuccessfulPurchase;
    }

    public override void AfterOpen()
    {
        base.AfterOpen();
        UpdateClockButtonAvailability(false);
    }

    public void UpdateClockButtonAvailability(bool immediately)
    {
        clockButton.SetActive(IsClockAvailable());
    }

    private void OnSuccessfulPurchase(int id, bool alreadyOwned)
    {
        clockButton.SetActive(IsClockAvailable());
    }

    private void ShowTooltipClockNotAvailable()
    {
        PlayerCard.Local.Components.Tooltip.ShowCustomTooltip("Purchase theme to remove ads and enable clock!", CardTooltip.DEFAULT_FONT_SIZE, 5f);
    }

    private bool IsClockAvailable()
    {
        // The default skin makes the clock available with no purchase at all.
        return ShopPanel.Instance.IsCurrentThemePurchased() || (Singleton<SkinsController>.Instance.CurrentSkin == Skin.Default);
    }
}
