/*
 * Animates the settings box and flips panels between a top pose and a bottom pose, with positions
 * chosen per skin. RotateToPanel starts a flip through SetPanelSettings. A time-based coroutine
 * then raises RevealOnMiddle and RevealOnEnded, and SetPanelAfterRotation commits
 * rotationTargetPanel as CurrentPanel. The transition flag, open flag and current panel are
 * static, so every instance shares them. A skin change is bracketed by StartSkinChange, which
 * saves the panel and rotates to None, and FinishSkinChange, which rotates back to the saved
 * panel. The first time tracking becomes visible, the panel is either revealed or restored without
 * animation.
 */
using Scripts.Extensions;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class SettingsPanelRotator : MonoBehaviour {
    #region Constants

    /// <summary>
    /// Animator state for the flip; it is played at normalized time 0 to start the flip and at 1 to
    /// jump to its end pose.
    /// </summary>
    private const string ROTATE_TO_TOP = "RotateToTop";
    /// <summary>
    /// Seconds the reveal coroutine runs before committing; this is independent of the Animator
    /// clip length.
    /// </summary>
    private const float ANIMATION_DURATION = 1.0f;

    #endregion Constants

    #region EditorFields

    [SerializeField]
    private GameObject underbox;

    [SerializeField]
    private Transform topTransform;

    [SerializeField]
    private Transform bottomTransform;

    [SerializeField]
    private GameObject underBoxImage;

    [SerializeField]
    private GameObject underBoxImageDepthMask;

    [SerializeField]
    private GameObject holographicMasks;

    /// <summary>
    /// Underbox image offsets: Default and Magic use classicOffset, Holographic uses
    /// holographicOffset, and any other skin uses medievalOffset.
    /// </summary>
    [SerializeField]
    private Vector3 classicOffset;

    [SerializeField]
    private Vector3 holographicOffset;

    [SerializeField]
    private Vector3 medievalOffset;

    /// <summary>
    /// Top poses for Medieval and Holographic; their bottom pose is the negated vector, while other
    /// skins use topTransform and bottomTransform.
    /// </summary>
    [SerializeField]
    private Vector3 holographicTopPosition;

    [SerializeField]
    private Vector3 medievalTopPosition;

    #endregion EditorFields

    #region Properties

    /// <summary>
    /// Last non-None panel type; rotations to None never overwrite it, so it can be restored later.
    /// </summary>
    public PanelType CurrentPanelType { get; private set; }

    /// <summary>
    /// Set by ShouldOpenFromLeft and read by OpenSettingsBox to pick the side.
    /// </summary>
    public bool OpenFromLeft { get; set; }

    #endregion

    public static event System.Action RevealOnMiddle;

    public static event System.Action RevealOnEnded;

    #region Private Fields


    private Animator animator;
    /// <summary>
    /// Makes ShowOnTrackingFound act only on the first visibility gain of this instance.
    /// </summary>
    private bool animationShown = false;


    /// <summary>
    /// Whether the current panel sits at the top pose; AdjustPanels chooses the top or bottom
    /// position from it.
    /// </summary>
    private bool isTop;

    /// <summary>
    /// Includes PanelType.None mapped to null, so rotating to None leaves no panel shown.
    /// </summary>
    private Dictionary<PanelType, CustomPanel> panels;

    private static bool isOpen;
    private static bool inTransition;

    private static CustomPanel currentPanel;

    /// <summary>
    /// Panel being rotated in; SetPanelAfterRotation commits it as CurrentPanel and then clears it.
    /// </summary>
    private CustomPanel rotationTargetPanel;

    /// <summary>
    /// Panel that FinishSkinChange rotates back to.
    /// </summary>
    private CustomPanel savedPanel;

    private Coroutine waitingForTransitionEndCoroutine;

    /// <summary>
    /// Copy made when rotating to the panel already shown; it is destroyed when the flip ends or is
    /// interrupted.
    /// </summary>
    private GameObject rotatingCopy;

    #endregion Private Fields

    #region PublicProperties

    public static bool InTransition {
        get {
            return inTransition;
        }
        set {
            inTransition = value;
        }
    }

    public static bool IsOpen {
        get {
            return isOpen;
        }
        private set {
            isOpen = value;
        }
    }

    public static CustomPanel CurrentPanel {
        get {
            return currentPanel;
        }
        private set {
            currentPanel = value;
        }
    }

    #endregion PublicProperties

    #region PrivateMethods

    #region MonoBehaviour
    private void Awake() {
        isTop = false;

        animator = GetComponent<Animator>();

        CustomPanel[] panelsInChildren = GetComponentsInChildren<CustomPanel>(true);
        panels = new Dictionary<PanelType, CustomPanel>();
        foreach (var panel in panelsInChildren) {
            // Add throws if two child panels share a Type or if a child uses None, which is added
            // next.
            panels.Add(panel.Type, panel);
        }
        panels.Add(PanelType.None, null);

        // Removed again in OnDestroy.
        SettingsTrackingHandler.VisibilityChanged += OnVisibilityChanged;
    }

    private void OnDestroy() {
        SettingsTrackingHandler.VisibilityChanged -= OnVisibilityChanged;
    }
    #endregion

    public bool ShouldOpenFromLeft() {
        // Angle in degrees between the parent's forward (after SetY(0)) and the chessboard's
        // forward. Below 20 the box opens from the left, above 160 from the right, and in between
        // the camera decides. For example, an angle of 45 with the parent's right 60 degrees from
        // the camera's forward gives left.
        float angle = Vector3.Angle(transform.parent.forward.SetY(0), ChessboardTrackingHandler.Instance.transform.forward);
        if(angle < 20) {
            OpenFromLeft = true;
            return OpenFromLeft;
        }
        if(angle > 160) {
            OpenFromLeft = false;
            return OpenFromLeft;
        }

        angle = Vector3.Angle(transform.parent.right.SetY(0), Camera.main.transform.forward.SetY(0));
        OpenFromLeft = angle < 90;
        return OpenFromLeft;
    }

    public float OpenSettingsBox() {
        // Both underbox children get X 0 for left or 180 for right, so they face the opening side.
        Quaternion quaternion = Quaternion.Euler(OpenFromLeft ? 0 : 180, 270, -90);
        underbox.transform.GetChild(0).localRotation = quaternion;
        underbox.transform.GetChild(1).localRotation = quaternion;
        animator.SetBool(OpenFromLeft ? "OpenPanelLeft" : "OpenPanelRight", true);
        inTransition = true;
        isOpen = true;
        underbox.SetActive(true);
        Singleton<SoundManager>.Instance.PlaySound(SoundType.OpenPanel, transform, IntensityLevel.Medium);
        // Returns the length in seconds of the layer-0 state that is current at this moment.
        return animator.GetCurrentAnimatorStateInfo(0).length;
    }

    public void CloseSettingsBox() {
        // Clears both open flags whatever side was used; the transition and open flags are left
        // for OpenAnimationStarted or SetPanelAfterRotation.
        animator.SetBool("OpenPanelLeft", false);
        animator.SetBool("OpenPanelRight", false);
        Singleton<SoundManager>.Instance.PlaySound(SoundType.ClosePanel, transform, IntensityLevel.Medium);
    }

    #region SettingsChangeStuff

    #region StartChange
    public void StartSkinChange() {
        // While nothing is shown, for example during a rotation to None, the panel for
        // CurrentPanelType is used instead.
        savedPanel = CurrentPanel == null ? panels[CurrentPanelType] : CurrentPanel;
        RotateToPanel(PanelType.None);
    }

    #endregion StartChange

    #region EndChange
    public void FinishSkinChange() {
        // savedPanel must have been set by StartSkinChange or SetSavedPanel.
        RotateToPanel(savedPanel.Type);
        Singleton<SoundManager>.Instance.PlaySound(SoundType.SettingsAppear, transform, IntensityLevel.Medium);
    }

    #endregion EndChange

    #endregion SettingsChangeStuff

    #region PanelChange

    public void SetPanelImmediately(PanelType type) {
        if(CurrentPanel == panels[type]) {
            return;
        }
        // Restarting the wait means only the latest requested type is applied.
        this.SafeStopCoroutine(ref waitingForTransitionEndCoroutine);
        waitingForTransitionEndCoroutine = StartCoroutine(WaitForTransitionEndAndSetPanel(type));
    }

    private IEnumerator WaitForTransitionEndAndSetPanel(PanelType type) {
        // Polls once per frame until a running flip has committed.
        while(InTransition) {
            yield return new WaitForEndOfFrame();
        }
        if(CurrentPanel != null) {
            CurrentPanel.gameObject.SetActive(false);
        }
        panels[type].gameObject.SetActive(true);
        // Normalized time 1 puts the flip at its finished pose without animating.
        animator.Play(ROTATE_TO_TOP, 0, 1.0f);
        Skin skin = Singleton<SkinsController>.Instance.CurrentSkin;
        Vector3 localPosition = skin == Skin.Medieval ? medievalTopPosition : skin == Skin.Holographic ? holographicTopPosition : topTransform.localPosition;
        panels[type].transform.localPosition = localPosition;
        panels[type].transform.localRotation = topTransform.localRotation;
        // None leaves CurrentPanelType unchanged, so later restores still know the last real
        // panel.
        if(type != PanelType.None) {
            CurrentPanelType = type;
        }
        CurrentPanel = panels[type];
        isTop = true;
        CurrentPanel.AfterOpen();
    }

    private void OpenAnimationStarted() {
        // At normal speed this does nothing. At any other speed it jumps RotateToTop to its end
        // and clears the transition and open flags.
        if(animator.GetCurrentAnimatorStateInfo(0).speed == 1.0f) {
            return;
        }
        animator.Play(ROTATE_TO_TOP, 0, 1.0f);
        InTransition = false;
        IsOpen = false;
    }

    private void OnVisibilityChanged(bool isVisible) {
        if(isVisible) {
            ShowOnTrackingFound();
        }
    }

    /// <summary>
    /// If the panel was shown before, or the handler is the attached kind, the box and current
    /// panel are restored without animation; otherwise the settings panel is revealed with a flip.
    /// </summary>
    private void ShowOnTrackingFound() {
        if(animationShown) {
            return;
        }

        animationShown = true;

        if(Singleton<SettingsController>.Instance.SettingsPanelShown || SettingsTrackingHandler.Instance is AttachedSettingsTrackingHandler) {
            underbox.SetActive(IsOpen);
            SetPanelImmediately(CurrentPanelType);
            return;
        }

        RotateToPanel(PanelType.Settings);
    }

    private void AdjustUnderboxImage(bool top) {
        Skin skin = Singleton<SkinsController>.Instance.CurrentSkin;
        Vector3 offset = skin == Skin.Default || skin == Skin.Magic ? classicOffset : (skin == Skin.Holographic ? holographicOffset : medievalOffset);
        // At the top, the image is turned 180 degrees about Y and placed at the offset. At the
        // bottom, it is flipped 180 degrees about X with Y negated, so an offset of (0, 0.1, 0)
        // becomes (0, -0.1, 0).
        if(top) {
            underBoxImage.transform.localRotation = Quaternion.Euler(0, 180, 0);

            underBoxImage.transform.localPosition = offset;
        } else {
            underBoxImage.transform.localRotation = Quaternion.Euler(180, 0, 0);
            underBoxImage.transform.localPosition = new Vector3(offset.x, -offset.y, offset.z);
        }
    }

    public void AdjustPanels() {
        // Skips when the type maps to no panel, as None does.
        if(panels[CurrentPanelType] == null) {
            return;
        }
        Skin controllerSkin = Singleton<SkinsController>.Instance.CurrentSkin;
        // Re-places the panel after a skin change, using the same top and bottom rules as a
        // rotation.
        if(isTop) {
            panels[CurrentPanelType].transform.localPosition = controllerSkin == Skin.Medieval ? medievalTopPosition : controllerSkin == Skin.Holographic ? holographicTopPosition : topTransform.localPosition;
        } else {
            panels[CurrentPanelType].transform.localPosition = controllerSkin == Skin.Medieval ? -medievalTopPosition : controllerSkin == Skin.Holographic ? -holographicTopPosition : bottomTransform.localPosition;
        }
    }

    public void RotateToPanel(PanelType type) {
        // An interrupted rotation is cut short: coroutines stop, a copy being rotated away is
        // destroyed, toggling the Animator resets it, and the pending target is committed at once.
        if(InTransition) {
            StopAllCoroutines();
            if(rotatingCopy) {
                Destroy(rotatingCopy);
            }
            animator.enabled = false;
            animator.enabled = true;
            isTop = false;
            SetPanelAfterRotation();
        }

        // Rotating to the panel already shown rotates a stripped copy away while the real panel
        // rotates in again; the copy is destroyed when the rotation ends or is cut short.
        if(CurrentPanel != null && CurrentPanel == panels[type]) {
            CurrentPanel.gameObject.SetActive(false);
            // The original is inactive while it is copied, so the copy is created inactive and its
            // scripts do not run before they are stripped.
            GameObject duplicate = Instantiate(CurrentPanel.gameObject, CurrentPanel.transform.parent);
            rotatingCopy = duplicate;
            CurrentPanel.gameObject.SetActive(true);
            duplicate.transform.position = CurrentPanel.transform.position;
            // Only the copy's local Z rotation is reset.
            duplicate.transform.localEulerAngles = duplicate.transform.localEulerAngles.SetZ(0);
            DeactivateCopiedPanelComponents(type, duplicate);
            return;
        }
        SetPanelSettings(type);
    }

    private void SetPanelSettings(PanelType type, GameObject copiedPanel = null) {
        // Masks are turned on only for Holographic; SetPanelAfterRotation turns them off.
        if(Singleton<SkinsController>.Instance.CurrentSkin == Skin.Holographic) {
            holographicMasks.SetActive(true);
        }
        Skin skin = Singleton<SkinsController>.Instance.CurrentSkin;
        // The outgoing panel moves to the bottom pose and the target takes the top pose, with the
        // Animator flip carrying them between.
        Vector3 position = skin == Skin.Medieval ? -medievalTopPosition : skin == Skin.Holographic ? -holographicTopPosition : bottomTransform.localPosition;
        if(CurrentPanel != null) {
            CurrentPanel.transform.localPosition = position;
            CurrentPanel.transform.localRotation = bottomTransform.localRotation;
        }
        rotationTargetPanel = panels[type];
        if(type != PanelType.None) {
            CurrentPanelType = type;
        }
        underbox.SetActive(true);
        InTransition = true;
        animator.Play(ROTATE_TO_TOP, 0, 0);
        position = skin == Skin.Medieval ? medievalTopPosition : skin == Skin.Holographic ? holographicTopPosition : topTransform.localPosition;
        if(rotationTargetPanel != null) {
            rotationTargetPanel.transform.localPosition = position;
            rotationTargetPanel.transform.localRotation = topTransform.localRotation;
            rotationTargetPanel.gameObject.SetActive(true);
            rotationTargetPanel.AfterOpen();
        }

        // Started here without being kept, so an interrupting RotateToPanel stops it through
        // StopAllCoroutines.
        StartCoroutine(SetPanelDelayed(copiedPanel));

        Singleton<SoundManager>.Instance.PlaySound(SoundType.SettingsAppear, transform, IntensityLevel.Medium);
    }

    private IEnumerator SetPanelDelayed(GameObject copiedPanel) {
        // When revealing from nothing, the depth mask is hidden. Whenever either side of the flip
        // is empty, the underbox image fills that face, placed at the top when nothing is shown
        // yet.
        if(CurrentPanel == null && (rotationTargetPanel != null)) {
            underBoxImageDepthMask.SetActive(false);
        }
        if(CurrentPanel == null || rotationTargetPanel == null) {
            underBoxImage.SetActive(true);
            AdjustUnderboxImage(CurrentPanel == null);
        }
        float timeFromStart = 0;
        bool revealOnMiddleRaised = false;
        while(timeFromStart < ANIMATION_DURATION) {
            timeFromStart += Time.deltaTime;
            // RevealOnMiddle fires once after 35% of the duration, that is after 0.35 s of frame
            // time with a 1.0 s duration; RevealOnEnded fires after the loop.
            if(timeFromStart > ANIMATION_DURATION * 0.35f && !revealOnMiddleRaised) {
                RevealOnMiddle.SafeInvoke();
                revealOnMiddleRaised = true;
            }
            yield return null;
        }
        RevealOnEnded.SafeInvoke();
        SetPanelAfterRotation();
        if(copiedPanel) {
            Destroy(copiedPanel);
        }
    }

    private void DeactivateCopiedPanelComponents(PanelType type, GameObject copiedPanel) {
        // Only MonoBehaviour scripts on the copy's root are removed; built-in components such as
        // renderers and transforms stay.
        Component[] components = copiedPanel.GetComponents(typeof(Component));
        foreach(var component in components) {
            if(component as MonoBehaviour) {
                // Immediate destruction ensures the scripts are gone before the copy is activated
                // below.
                DestroyImmediate(component);
            }
        }
        TraverseHierarchy(copiedPanel.transform);
        copiedPanel.SetActive(true);
        SetPanelSettings(type, copiedPanel);
    }

    private void TraverseHierarchy(Transform root) {
        // Iterating a Transform visits its direct children; the recursive call below covers deeper
        // levels.
        foreach(Transform child in root) {
            Component[] components = child.GetComponents(typeof(Component));
            foreach(var component in components) {
                // TextMeshPro derives from MonoBehaviour, so it must be skipped before the
                // MonoBehaviour check, which keeps the copy's text visible.
                if(component is TextMeshPro) {
                    continue;
                }
                if(component as Animator) {
                    (component as Animator).enabled = false;
                    continue;
                }
                if(component as MonoBehaviour) {
                    DestroyImmediate(component);
                }
            }
            TraverseHierarchy(child);
        }
    }

    private void SetPanelAfterRotation() {
        InTransition = false;
        IsOpen = false;
        // ShowOnTrackingFound reads this to choose the restore without animation.
        Singleton<SettingsController>.Instance.SettingsPanelShown = true;
        underbox.SetActive(false);
        holographicMasks.SetActive(false);
        // The outgoing panel is hidden unless it is also the target. With no outgoing panel, or
        // the same panel, the depth mask is turned back on instead.
        if(CurrentPanel != null && CurrentPanel != rotationTargetPanel) {
            CurrentPanel.gameObject.SetActive(false);
        } else {
            underBoxImageDepthMask.SetActive(true);
        }
        if(rotationTargetPanel != null) {
            underBoxImage.SetActive(false);
        }
        CurrentPanel = rotationTargetPanel;
        rotationTargetPanel = null;
    }
    #endregion
    #endregion PrivateMethods

    #region PublicMethods

    public void SetSavedPanel(PanelType type) {
        // Lets callers choose the panel that FinishSkinChange returns to.
        savedPanel = panels[type];
    }

    #endregion PublicMethods

}
