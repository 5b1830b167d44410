/*
 * Moves its object toward a point 0.7 units in front of a target, reading the target again each
 * frame, with exponential ease-in. When the move is flagged as the player's, it then vibrates,
 * shows an overlay and shows an ad. The overlay is hidden when the ad-shown event fires.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScreenToCameraMovement : MonoBehaviour
{
    [SerializeField]
    private GameObject overlayImage;
    [SerializeField]
    float timeToMoveSec = 0.8f;

    private Coroutine activeCoroutine;

    private void OnEnable()
    {
        AdsManager.AdvertismentShownEvent += OnAdvertisementShown;
    }

    private void OnDisable()
    {
        AdsManager.AdvertismentShownEvent -= OnAdvertisementShown;
    }

    private void OnAdvertisementShown()
    {
        overlayImage.gameObject.SetActive(false);
    }

    public void StartScreenToCameraMovement(Transform target, bool isPlayer, float time = 0f)
    {
        activeCoroutine = StartCoroutine(Movement(target, isPlayer, time));
    }

    public void StopScreenToCameraMovement()
    {
        this.SafeStopCoroutine(activeCoroutine);
    }

    private IEnumerator Movement(Transform target, bool isPlayer, float time)
    {
        // A time whose magnitude is under 0.01, such as the default 0, falls back to
        // timeToMoveSec, giving 0.8 s by default.
        float totalTime = System.Math.Abs(time) < 0.01f ? timeToMoveSec : time;
        Vector3 pos = transform.localPosition;

        float k = 0f;
        while (k <= 1f)
        {
            k += Time.deltaTime / totalTime;
            Vector3 targetPosition = target.position + target.forward * 0.7f;
            // The target is converted into the parent's space because the lerp writes
            // localPosition.
            transform.localPosition = Vector3.Lerp(pos, transform.parent.InverseTransformPoint(targetPosition), Exponential.In(k));
            yield return null;
        }

        if (isPlayer)
        {
            VibrationManager.LongVibrate();
            overlayImage.SetActive(true);
            Singleton<ShopManager>.Instance.Ads.ShowAd();
        }
    }
}
