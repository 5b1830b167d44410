/*
 * Builds the screen canvas and everything drawn over the camera. The onboarding steps go to
 * Onboarding as an ordered list; its Next and Back buttons move through that list. TutorialManager
 * ties the help button to the onboarding. The hint, the printable image and the info popup start
 * inactive. The printable image is given the hint, and the seeking panel's button opens the
 * printable image. The canvas field is kept for BuildDebug, which adds its tools to the same
 * canvas, so BuildScreen has to come first.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// What the phone's screen shows over the camera: the onboarding tutorial with its help button,
    /// the overlay that seeks a marker with its button for the printable marker, the printable
    /// marker itself and the hint that tells where it was saved.
    /// </summary>
    public partial class Scene
    {
        private GameObject canvas;

        private void BuildScreen()
        {
            canvas = Root("Canvas");

            // Inactive until TutorialManager's Awake activates it, so the tutorial's end is heard
            // even when the tutorial is skipped at once.
            var onboardingObject = Child(canvas, "Onboarding");
            onboardingObject.SetActive(false);
            var onboarding = onboardingObject.AddComponent<Onboarding>();
            var infoPopup = Child(onboardingObject, "InfoPopup");
            ScreenText(infoPopup, "InfoPopupText", "Print the marker, then tap Open");
            var infoPopupButton = ScreenButton(infoPopup, "OpenMarkerButton", "Open");
            // The popup with its Open button starts hidden inside the onboarding.
            infoPopup.SetActive(false);

            var welcome = Child(onboardingObject, "WelcomeStep");
            ScreenText(welcome, "WelcomeText", "Play chess on a printed board: print the markers, or skip if you have them");
            ScreenButton(welcome, "A4MarkerButton", "A4", onboarding.GetA4Marker);
            ScreenButton(welcome, "USLetterMarkerButton", "US Letter", onboarding.GetUSLetterMarker);
            ScreenButton(welcome, "HaveMarkerButton", "I have a marker", onboarding.SkipToLast);
            ScreenButton(welcome, "NextButton", "Next", onboarding.NextStep);

            var card = Child(onboardingObject, "CardStep");
            Localized(ScreenText(card, "CardText"), StringKey.MANIPULATOR_TUTORIAL_TEXT);
            // The button gets empty text, and LocalizableText fills in the BACK string.
            Localized(ScreenButton(card, "BackButton", "", onboarding.BackStep).GetComponentInChildren<Text>(true), StringKey.BACK);
            ScreenButton(card, "NextButton", "Next", onboarding.NextStep);

            var start = Child(onboardingObject, "StartStep");
            ScreenText(start, "StartText", "Point the camera at the board marker");
            // This button passes false to ShowOnStartup through a lambda, because the onClick
            // actions take no arguments.
            ScreenButton(start, "DontShowOnStartupButton", "Don't show on startup", () => onboarding.ShowOnStartup(false));
            Localized(ScreenButton(start, "BackButton", "", onboarding.BackStep).GetComponentInChildren<Text>(true), StringKey.BACK);
            ScreenButton(start, "StartButton", "Start", onboarding.NextStep);
            // The list order (welcome, card, start) is the order NextStep and BackStep walk
            // through.
            Set(onboarding, "steps", new System.Collections.Generic.List<GameObject> { welcome, card, start },
                "infoPopup", infoPopup, "infoPopupButton", infoPopupButton);

            var help = ScreenButton(canvas, "HelpButton", "?");
            var tutorial = Add<TutorialManager>(canvas, "onboarding", onboarding, "helpButton", help);
            // The listener is added after TutorialManager exists, because the button is created
            // before the manager that handles it.
            help.onClick.AddListener(tutorial.OnHelpButtonClick);

            var hint = Child(canvas, "Hint");
            var hintComponent = Add<Hint>(hint, "hintLabel", ScreenText(hint, "HintText"), "showDuration", 3f);
            // The hint starts hidden, with a showDuration of three seconds.
            hint.SetActive(false);

            var printable = Child(canvas, "PrintableImage");
            printable.SetActive(false);
            var texture = new Texture2D();
            texture.name = "printable-image";
            printable.AddComponent<Image>().sprite = new Sprite { texture = texture };
            // PrintableImage gets the hint component and is inactive until ShowImage is called.
            var printableImage = Add<PrintableImage>(printable, "hint", hintComponent);
            ScreenButton(printable, "ClosePrintableImageButton", "Close", printableImage.HideImage);

            var seeking = Child(canvas, "SeekingPanel");
            var frame = Child(seeking, "Frame").AddComponent<Image>();
            Localized(ScreenText(seeking, "SeekingImageText"), StringKey.SEEKING_IMAGE);
            // The frame is white while seeking and turns green on a find. It stays in the found
            // state for one second with the text "Found!".
            Add<SeekingPanel>(seeking, "frames", new[] { frame }, "hintLabel", ScreenText(seeking, "SeekingHint"),
                "seekingColor", new Color(1f, 1f, 1f), "foundColor", new Color(0f, 1f, 0f),
                "seekingText", "Point the camera at the board marker", "foundText", "Found!", "foundStateDuration", 1f);
            // The seeking panel's button opens the printable marker, and its label comes from
            // GET_PRINTABLE_IMAGE.
            Localized(ScreenButton(seeking, "GetPrintableImageButton", "", printableImage.ShowImage).GetComponentInChildren<Text>(true),
                StringKey.GET_PRINTABLE_IMAGE);
        }

        /// <summary>
        /// Makes a UI Button with a text child named after it, and adds each given action as a
        /// click listener, in order. With no actions the button only shows its text, and the caller
        /// wires it later, as is done for the help and Open buttons.
        /// </summary>
        private static Button ScreenButton(GameObject parent, string name, string text, params UnityAction[] onClick)
        {
            var go = Child(parent, name);
            var button = go.AddComponent<Button>();
            ScreenText(go, name + "Text", text);
            foreach (UnityAction action in onClick)
                button.onClick.AddListener(action);
            return button;
        }

        /// <summary>
        /// The on-screen text takes its words from the localization table.
        /// </summary>
        private static void Localized(Text text, StringKey key)
        {
            // The component is set to the TextUI type and the given key on the text's own object.
            Add<LocalizableText>(text.gameObject, "type", LocalizableTextType.TextUI, "key", key);
        }
    }
}
