using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// What the phone's screen shows over the camera: the onboarding tutorial with its help button,
    /// and the overlay that seeks a marker.
    /// </summary>
    public partial class Scene
    {
        private GameObject canvas;

        private void BuildScreen()
        {
            canvas = Root("Canvas");

            var onboardingObject = Child(canvas, "Onboarding");
            var onboarding = onboardingObject.AddComponent<Onboarding>();
            var infoPopup = Child(onboardingObject, "InfoPopup");
            ScreenText(infoPopup, "InfoPopupText", "Print the marker, then tap Open");
            var infoPopupButton = ScreenButton(infoPopup, "OpenMarkerButton", "Open");
            infoPopup.SetActive(false);

            var welcome = Child(onboardingObject, "WelcomeStep");
            ScreenText(welcome, "WelcomeText", "Play chess on a printed board: print the markers, or skip if you have them");
            ScreenButton(welcome, "A4MarkerButton", "A4", onboarding.GetA4Marker);
            ScreenButton(welcome, "USLetterMarkerButton", "US Letter", onboarding.GetUSLetterMarker);
            ScreenButton(welcome, "HaveMarkerButton", "I have a marker", onboarding.SkipToLast);
            ScreenButton(welcome, "NextButton", "Next", onboarding.NextStep);

            var card = Child(onboardingObject, "CardStep");
            ScreenText(card, "CardText", "Hold the card in your hand and pick up pieces with its magnet");
            ScreenButton(card, "BackButton", "Back", onboarding.BackStep);
            ScreenButton(card, "NextButton", "Next", onboarding.NextStep);

            var start = Child(onboardingObject, "StartStep");
            ScreenText(start, "StartText", "Point the camera at the board marker");
            ScreenButton(start, "DontShowOnStartupButton", "Don't show on startup", () => onboarding.ShowOnStartup(false));
            ScreenButton(start, "BackButton", "Back", onboarding.BackStep);
            ScreenButton(start, "StartButton", "Start", onboarding.NextStep);
            Set(onboarding, "steps", new System.Collections.Generic.List<GameObject> { welcome, card, start },
                "infoPopup", infoPopup, "infoPopupButton", infoPopupButton);

            var help = ScreenButton(canvas, "HelpButton", "?");
            var tutorial = Add<TutorialManager>(canvas, "onboarding", onboarding, "helpButton", help);
            help.onClick.AddListener(tutorial.OnHelpButtonClick);

            var seeking = Child(canvas, "SeekingPanel");
            var frame = Child(seeking, "Frame").AddComponent<Image>();
            Add<SeekingPanel>(seeking, "frames", new[] { frame }, "hintLabel", ScreenText(seeking, "SeekingHint"),
                "seekingColor", new Color(1f, 1f, 1f), "foundColor", new Color(0f, 1f, 0f),
                "seekingText", "Looking for the marker...", "foundText", "Found!", "foundStateDuration", 1f);
        }

        private static Button ScreenButton(GameObject parent, string name, string text, params UnityAction[] onClick)
        {
            var go = Child(parent, name);
            var button = go.AddComponent<Button>();
            ScreenText(go, name + "Text", text);
            foreach (UnityAction action in onClick)
                button.onClick.AddListener(action);
            return button;
        }
    }
}
