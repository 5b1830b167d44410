/*
 * Button handlers for an in-game debug panel. They toggle the panel's visibility and the ads flag,
 * wipe saved data, report an ad as finished, advance shop timers, open the log viewer and rescale
 * the AR board.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class DebugUI : Singleton<DebugUI>
{
    public static bool debugAdsEnabled = true;

    [SerializeField] private Text adsButtonText;
    [SerializeField] private Reporter reporter;

    public GameObject debugAd;

    private void Awake()
    {
        // Sets the singleton instance directly in Awake.
        _instance = this;
    }

    public void OnSwitchUIVisibilityClick()
    {
        gameObject.SetActive(!gameObject.activeSelf);
    }

    public void OnClearDataClick()
    {
        // Clears saved files and all PlayerPrefs, then calls DebugReset on each shop item, so
        // in-memory item state is updated too.
        DataSaver.ClearAll();
        PlayerPrefs.DeleteAll();
        foreach (ShopItem item in ShopPanel.ShopItems.Values)
            item.DebugReset();
    }

    public void OnChangeAdsClick()
    {
        if (debugAdsEnabled)
        {
            debugAdsEnabled = false;
            adsButtonText.text = "Enable Ads";
        }
        else
        {
            debugAdsEnabled = true;
            adsButtonText.text = "Disable Ads";
        }
    }

    public void OnAdCloseClick()
    {
        // Reports a Finished result to the ads handler, as if an ad had been watched to the end.
        ShopManager.Instance.Ads.AdvertismentShown(ShowResult.Finished);
    }

    public void OnSkipTimerClick()
    {
        foreach (ShopItem item in ShopPanel.ShopItems.Values)
        {
            // Free items are passed over; every other item's TimerHandler.Skip runs once per
            // click.
            if (item.IsFree)
                continue;

            item.TimerHandler.Skip();
        }
    }

    public void OnShowLogsClick()
    {
        if (!reporter.show)
            reporter.doShow();
    }

    public void MakeSize150()
    {
        // Sets the AR content root to 150% scale here and to 40% in MakeSize40.
        ChessboardTrackingHandler.Instance.ARHolder.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
    }

    public void MakeSize40()
    {
        ChessboardTrackingHandler.Instance.ARHolder.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
    }
}
