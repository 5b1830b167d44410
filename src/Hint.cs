using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a text label for showDuration seconds, then deactivates itself.
/// </summary>
public class Hint : MonoBehaviour
{
    [SerializeField]
    private Text hintLabel;
    [SerializeField]
    private float showDuration;

    public void Show(string text)
    {
        hintLabel.text = text;
        gameObject.SetActive(true);
        // Each call stops the earlier timer, so it can't hide a newer hint early.
        StopAllCoroutines();
        StartCoroutine(HideHintWithDelay(showDuration));
    }

    private IEnumerator HideHintWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        gameObject.SetActive(false);
    }
}
