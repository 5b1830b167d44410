/*
 * Runs one countdown per enable as a coroutine. It clears the bars and numbers, then waits every
 * frame until the ad has been clicked and the arm is active. It then shows the backgrounds and
 * spends one second per image, either draining it or, with the holographic skin, replaying an
 * animation. The coroutine handle is shared state: OnEnable starts a run only when no handle is
 * held, and StopCountdown and the coroutine's own exits clear it so a later enable can start
 * again. Ad events hide the backgrounds and stop the run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ScreenCountdown : MonoBehaviour
{
    private const string SCREEN_HOLO_TEXT_ANIMATION = "ScreenHoloText";

    [SerializeField] private List<Image> images;
    [SerializeField] private Image[] backgrounds;
    [SerializeField] private Text[] texts;
    [SerializeField] private RoboticArmController handController;

    private Animator animator;
    private Coroutine countdownCoroutine;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        AdsManager.ShowAdvertismentEvent += TurnOffBackgrounds;
        AdsManager.AdvertismentShownEvent += StopCountdown;

        // Prevents a second concurrent run while the handle is still set.
        if (countdownCoroutine == null)
            countdownCoroutine = StartCoroutine(Countdown());
    }

    private void OnDisable()
    {
        // Stopping before unsubscribing clears the handle, so re-enabling starts a fresh
        // countdown.
        StopCountdown();

        AdsManager.ShowAdvertismentEvent -= TurnOffBackgrounds;
        AdsManager.AdvertismentShownEvent -= StopCountdown;
    }

    private void TurnOffBackgrounds()
    {
        foreach (var background in backgrounds)
            background.gameObject.SetActive(false);
    }

    private void StopCountdown()
    {
        if (countdownCoroutine != null)
        {
            StopCoroutine(countdownCoroutine);
            countdownCoroutine = null;
        }
    }

    private IEnumerator Countdown()
    {
        if (!handController.IsActive)
            yield return null;

        foreach (var background in backgrounds)
            background.gameObject.SetActive(false);

        foreach (var image in images)
            image.fillAmount = 0f;

        foreach (var text in texts)
            text.text = string.Empty;

        // With this flag the display stays blank and the handle is released, so no countdown
        // follows.
        if (handController.IsNoSettingsStart)
        {
            countdownCoroutine = null;
            yield break;
        }

        while (Singleton<ShopManager>.Instance.Ads.IsAdvertismentClicked == false || handController.IsActive == false)
            yield return new WaitForEndOfFrame();

        foreach (var background in backgrounds)
            background.gameObject.SetActive(true);

        foreach (var image in images)
            image.fillAmount = 1f;

        foreach (var text in texts)
            text.text = images.Count.ToString();

        var startTime = Time.time;

        for (int i = 0; i < images.Count; i++)
        {
            if (Singleton<SkinsController>.Instance.CurrentSkin != Skin.Holographic)
                while (Time.time - startTime < (i + 1))
                {
                    // Image i drains during second i after the start. For example, at 1.25 s,
                    // image 1 has fill 1 - 0.25 = 0.75, and the clamp holds the fill within 0 to
                    // 1.
                    images[i].fillAmount = 1f - Mathf.Clamp(Time.time - startTime - i, 0f, 1f);

                    yield return new WaitForEndOfFrame();
                }
            else
            {
                animator.Play(SCREEN_HOLO_TEXT_ANIMATION, 0, 0f);

                yield return new WaitForSeconds(1);
            }

            images[i].fillAmount = 0f;

            // Shows the seconds left; with 3 images the texts read 2, then 1, then empty.
            for (int j = 0; j < texts.Length; j++)
                texts[j].text = images.Count - i - 1 == 0 ? string.Empty : (images.Count - i - 1).ToString();
        }

        countdownCoroutine = null;
    }
}
