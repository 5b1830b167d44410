/*
 * Runs a tutorial that shows one GameObject from steps at a time. On enable, it finishes at once
 * when the skip preference is 1; otherwise it turns tracking off and shows the first step a frame
 * later. Each marker button takes two clicks: the first opens an info popup whose button calls the
 * same method again, and the second opens the marker sheet and advances. Finishing raises
 * TutorialCompleted, deactivates this object and turns tracking back on. ShowOnStartup writes the
 * preference that OnEnable reads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Onboarding : MonoBehaviour {
    /// <summary>
    /// A stored 1 skips the tutorial. A missing key reads as 0 through GetInt, so the tutorial
    /// plays.
    /// </summary>
    private const string PREFS_SKIP_TUTORIAL = "SkipTutorial";

    private const string A4_FORMAT_MARKER_URL = "http://www.markers.example/wp-content/uploads/2018/06/Magic_Chess_Markers_A4_Format.pdf";
    private const string US_LETTER_MARKER_URL = "http://www.markers.example/wp-content/uploads/2018/06/Magic_Chess_Markers_US_Letter.pdf";

    [SerializeField]
    private List<GameObject> steps;

    [SerializeField]
    private GameObject infoPopup;

    [SerializeField]
    private Button infoPopupButton;

    /// <summary>
    /// Index into steps of the step currently shown.
    /// </summary>
    private int currentStep;

    public event System.Action TutorialCompleted;

    private void Awake() {
    }

    private void OnEnable() {
        if(PlayerPrefs.GetInt(PREFS_SKIP_TUTORIAL) == 1) {
            FinishTutorial();
            return;
        }
        AnalyticsService.TutorialAction("Started");
        TrackableEventBehaviour.EnableTracking(false);
        currentStep = 0;
        StartCoroutine(StartTutorialWithDelay());
    }

    public static void ClearTutorialSkip() {
        PlayerPrefs.DeleteKey(PREFS_SKIP_TUTORIAL);
    }

    public void GetA4Marker() {
        // The first click shows the popup and wires its button back to this method. The second
        // click, while the popup is active, removes that listener so the button carries no stale
        // choice, then opens the sheet and advances.
        if(infoPopup.activeSelf) {
            AnalyticsService.TutorialAction("Chosed A4 marker");
            infoPopup.SetActive(false);
            infoPopupButton.onClick.RemoveAllListeners();
            Application.OpenURL(A4_FORMAT_MARKER_URL);
            NextStep();
        } else {
            infoPopup.SetActive(true);
            infoPopupButton.onClick.AddListener(GetA4Marker);
        }
    }

    public void GetUSLetterMarker() {
        if(infoPopup.gameObject.activeSelf) {
            AnalyticsService.TutorialAction("Chosed US Letter marker");
            infoPopup.SetActive(false);
            infoPopupButton.onClick.RemoveAllListeners();
            Application.OpenURL(US_LETTER_MARKER_URL);

            NextStep();
        } else {
            infoPopup.SetActive(true);
            infoPopupButton.onClick.AddListener(GetUSLetterMarker);
        }
    }

    public void BackStep() {
        // Does nothing on the first step.
        if(currentStep - 1 >= 0) {
            steps[currentStep].SetActive(false);
            --currentStep;
            steps[currentStep].SetActive(true);
            AnalyticsService.TutorialAction("Previous step clicked");
        }
    }

    public void NextStep() {
        // On the last step the step is hidden and the tutorial finishes; with 4 steps and
        // currentStep 3, 4 < 4 fails and FinishTutorial runs.
        if(currentStep + 1 < steps.Count) {
            steps[currentStep].SetActive(false);
            ++currentStep;
            steps[currentStep].SetActive(true);
            AnalyticsService.TutorialAction("Next step clicked");
        } else {
            steps[steps.Count - 1].SetActive(false);
            FinishTutorial();
        }
    }

    /// <summary>
    /// Jumps from any step straight to the last one.
    /// </summary>
    public void SkipToLast() {
        steps[currentStep].SetActive(false);
        currentStep = steps.Count - 1;
        steps[currentStep].SetActive(true);
        AnalyticsService.TutorialAction("Already have a marker");
    }

    public void ShowOnStartup(bool isOn) {
        // isOn true stores 0, so the tutorial shows next time; false stores 1, so it is skipped.
        PlayerPrefs.SetInt(PREFS_SKIP_TUTORIAL, isOn ? 0 : 1);
        AnalyticsService.TutorialAction(isOn ? "Turned off" : "Turned on");
    }

    private IEnumerator StartTutorialWithDelay() {
        // currentStep was already reset to 0 in OnEnable; the step objects are reset only after a
        // one-frame wait.
        yield return null;
        foreach(var step in steps) {
            step.SetActive(false);
        }
        steps[0].SetActive(true);
    }

    private void FinishTutorial() {
        // Subscribers such as TutorialManager are notified before this object is deactivated.
        TutorialCompleted.SafeInvoke();
        gameObject.SetActive(false);
        TrackableEventBehaviour.EnableTracking(true);
        AnalyticsService.TutorialAction("Finished");
    }
}
