/*
 * Shows the onboarding at start. After it completes, a help button appears if no tracking target
 * (chessboard, settings or manipulator) becomes visible within 10 seconds. The button hides again
 * once any target is seen, and clicking it clears the skip preference and shows the onboarding
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Scripts.Extensions;

public class TutorialManager : MonoBehaviour {
    private const float TUTORIAL_WAIT_TIME = 10.0f;

    [SerializeField]
    private Onboarding onboarding;

    [SerializeField]
    private Button helpButton;

    private Coroutine helpButtonCheckerCoroutine;

    private void Awake() {
        // Subscribes before activating: activation runs Onboarding.OnEnable, which may finish at
        // once and raise TutorialCompleted during this Awake.
        onboarding.TutorialCompleted += OnTutorialCompleted;
        onboarding.gameObject.SetActive(true);
        helpButton.gameObject.SetActive(false);
    }

    private void OnDestroy() {
        onboarding.TutorialCompleted -= OnTutorialCompleted;
    }

    public void OnHelpButtonClick() {
        AnalyticsService.TutorialAction("Help button clicked");
        // Clearing the skip key makes the reactivated Onboarding play instead of finishing
        // immediately.
        Onboarding.ClearTutorialSkip();
        onboarding.gameObject.SetActive(true);
        helpButton.gameObject.SetActive(false);
        this.SafeStopCoroutine(ref helpButtonCheckerCoroutine);
    }

    private void OnTutorialCompleted() {
        onboarding.gameObject.SetActive(false);
        helpButton.gameObject.SetActive(false);
        StartCoroutine(TutorialWaiter());
    }

    private IEnumerator TutorialWaiter() {
        float timer = TUTORIAL_WAIT_TIME;
        // Counts down by frame time. If any target becomes visible first, for example after 3
        // seconds, the coroutine ends and no button is shown.
        while(timer > 0) {
            if((ChessboardTrackingHandler.Instance != null && ChessboardTrackingHandler.Instance.IsVisible) ||
                (SettingsTrackingHandler.Instance != null && SettingsTrackingHandler.Instance.IsVisible) ||
                (ManipulatorTrackingHandler.Instance != null && ManipulatorTrackingHandler.Instance.IsVisible)) {
                yield break;
            }
            timer -= Time.deltaTime;
            yield return null;
        }
        helpButton.gameObject.SetActive(true);
        helpButtonCheckerCoroutine = StartCoroutine(HelpButtonChecker());
    }

    private IEnumerator HelpButtonChecker() {
        // Loops while no target is visible; a missing instance counts as not visible.
        while((ChessboardTrackingHandler.Instance == null || !ChessboardTrackingHandler.Instance.IsVisible) &&
                (SettingsTrackingHandler.Instance == null || !SettingsTrackingHandler.Instance.IsVisible) &&
                (ManipulatorTrackingHandler.Instance == null || !ManipulatorTrackingHandler.Instance.IsVisible)) {
            yield return null;
        }
        helpButton.gameObject.SetActive(false);
        helpButtonCheckerCoroutine = null;
    }
}
