using System;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Runs one advert at a time. A prepare (asked on this phone or by the partner) raises the robotic
/// arm with its screen; when the screen reaches the camera ShowAd plays the ad, and its end hides
/// the arm and reports the result to whoever asked on this phone.
/// </summary>
public class AdsManager
{
    private const string PLACEMENT_ID = "video";

    /// <summary>
    /// An advert was asked for: the arm rises with the ad screen.
    /// </summary>
    public static event Action PrepareAdvertismentEvent;
    /// <summary>
    /// The ad starts playing.
    /// </summary>
    public static event Action ShowAdvertismentEvent;
    /// <summary>
    /// The ad has ended, whatever its result.
    /// </summary>
    public static event Action AdvertismentShownEvent;

    private Action<ShowResult> onAdShown;
    private bool isAdShowing;

    /// <summary>
    /// True from the request of an advert until it has been shown.
    /// </summary>
    public bool IsAdvertismentClicked { get; private set; }

    /// <summary>
    /// True while an advert is under way on this phone, until it has been shown or the flag is
    /// reset.
    /// </summary>
    public bool IsAdvertismentActivated { get; private set; }

    /// <summary>
    /// Set by the asker when only a finished ad counts.
    /// </summary>
    public bool IsResultImportant { get; set; }

    /// <summary>
    /// A player on this phone asked for an advert; onShown gets its result. A request made while
    /// an advert is under way gets that advert's result.
    /// </summary>
    public void LocalAdPrepare(Action<ShowResult> onShown = null)
    {
        onAdShown += onShown;

        Prepare();
    }

    /// <summary>
    /// The partner asked for an advert, which plays on this phone too.
    /// </summary>
    public void NetworkAdPrepare()
    {
        Prepare();
    }

    private void Prepare()
    {
        if (IsAdvertismentClicked)
        {
            return;
        }

        IsAdvertismentClicked = true;
        IsAdvertismentActivated = true;

        PrepareAdvertismentEvent.SafeInvoke();
    }

    /// <summary>
    /// The screen has reached the camera: the ad plays, once.
    /// </summary>
    public void ShowAd()
    {
        if (isAdShowing)
        {
            return;
        }

        isAdShowing = true;
        ShowAdvertismentEvent.SafeInvoke();

        if (Advertisement.IsReady(PLACEMENT_ID))
        {
            Advertisement.Show(PLACEMENT_ID, new ShowOptions { resultCallback = AdvertismentShown });
        }
        else
        {
            Debug.LogWarning("Advertisement is not ready: " + PLACEMENT_ID);
            AdvertismentShown(ShowResult.Failed);
        }
    }

    /// <summary>
    /// The ad's end: clears the advert's flags, hides the arm and hands the result to the askers.
    /// </summary>
    public void AdvertismentShown(ShowResult result)
    {
        Debug.Log("Advertisment shown: " + result);

        isAdShowing = false;
        IsAdvertismentClicked = false;
        IsAdvertismentActivated = false;

        Action<ShowResult> callback = onAdShown;
        onAdShown = null;

        AdvertismentShownEvent.SafeInvoke();
        callback.SafeInvoke(result);
    }

    public void ResetAdActivatedFlag()
    {
        IsAdvertismentActivated = false;
    }
}
