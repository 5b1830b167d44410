/*
 * While enabled, shows a seeking state on its frames and label and listens for a tracked target.
 * On the first find it switches to the found colours and text, then deactivates itself after
 * foundStateDuration seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SeekingPanel : MonoBehaviour
{
    [SerializeField]
    private Image[] frames;
    [SerializeField]
    private Text hintLabel;
    [SerializeField]
    private Color seekingColor;
    [SerializeField]
    private Color foundColor;
    [SerializeField]
    private string seekingText;
    [SerializeField]
    private string foundText;
    [SerializeField]
    private float foundStateDuration;

    public bool isFound;

    private void OnEnable()
    {
        foreach (var frame in frames)
            frame.color = seekingColor;

        hintLabel.color = seekingColor;
        hintLabel.text = seekingText;

        TrackableEventBehaviour.TargetFound += OnTargetFound;
    }

    private void OnDisable()
    {
        TrackableEventBehaviour.TargetFound -= OnTargetFound;
    }

    private void OnTargetFound(TrackableEventBehaviour target)
    {
        isFound = true;
        // Unsubscribing here means only the first found target has any effect. Enabling the object
        // again resubscribes and restores the seeking look in OnEnable.
        TrackableEventBehaviour.TargetFound -= OnTargetFound;

        foreach (var frame in frames)
            frame.color = foundColor;

        hintLabel.color = foundColor;
        hintLabel.text = foundText;

        StartCoroutine(HideSeekingPanel(foundStateDuration));
    }

    private IEnumerator HideSeekingPanel(float delay)
    {
        yield return new WaitForSeconds(delay);
        gameObject.SetActive(false);
    }
}
