/*
 * A 3D switch flipped by moving a card across it. Once the card has moved far enough from where
 * contact began, the angle between that motion and the element's up axis decides a flip on (under
 * 45 degrees) or off (over 135 degrees). Toggle is the method that sets IsEnabled, drives the
 * Animator's IsOn bool, recolors two materials under the holographic skin, and raises OnToggle
 * after the current clip's length. When AllowToggle is false, a flip only animates over and back.
 * Each state change in Toggle starts the shared click cooldown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Serializable so that the bool event can be wired up in the Inspector.
/// </summary>
[System.Serializable]
public class ToggleEvent : UnityEvent<bool>
{
    
}

public class UIToggle3D : UIElement3D
{
    /// <summary>
    /// This is 0.045 squared, so the card must move 0.045 units from where contact began.
    /// </summary>
    private const float                 MIN_CONTACT_SQR_DISTANCE        = 0.002025f;

    private const string                ANIMATOR_ISON                   = "IsOn";

    /// <summary>
    /// Material indices tinted under the holographic skin; each renderer needs a material there.
    /// </summary>
    private const int                   TOGGLE_HOLO_MATERIAL_ID         = 1;

    private const int                   BASE_HOLO_MATERIAL_ID           = 2;

    /// <summary>
    /// Duration of the holographic color fade, in seconds.
    /// </summary>
    private const float                 COLOR_SWAP_TIME_SEC = 0.15f;

    [SerializeField]
    protected bool                      toggleOnAwake;

    [SerializeField]
    protected bool                      forbidSaving;

    [SerializeField]
    protected Renderer                  ToggleRenderer;

    [SerializeField]
    protected Renderer                  BaseRenderer;

    public ToggleEvent                  OnToggle;

    private Animator                    animator;

    private Vector3                     contactStartPosition;

    /// <summary>
    /// Makes Awake's setup run only on its first call.
    /// </summary>
    private bool                        initialized;

    private readonly Color              ON_COLOR_TOGGLE                     = new Color(0.0f, 1f, 0.165f);
    private readonly Color              OFF_COLOR_TOGGLE                    = new Color(1f, 0.07f, 0.0f);
    private readonly Color              ON_COLOR_BASE                       = new Color(0.0f, 0.33f, 0.04f);
    private readonly Color              OFF_COLOR_BASE                      = new Color(0.33f, 0.023f, 0.0f);

    private Coroutine colorChangeCoroutine;

    public bool IsEnabled
    {
        get;
        private set;
    }

    public bool AllowToggle
    {
        get;
        set;
    }

    public bool ForbidSaving
    {
        get
        {
            return forbidSaving;
        }
    }

    public bool ToggleOnAwake
    {
        get { return toggleOnAwake; }
    }

    /// <summary>
    /// Editor callback that fills the renderer fields from children named tumbler_base and
    /// tumbler_t.
    /// </summary>
    private void Reset()
    {
        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        foreach (var item in renderers)
        {
            if (item.name.Equals("tumbler_base"))
                BaseRenderer = item;
            if (item.name.Equals("tumbler_t"))
                ToggleRenderer = item;
        }
    }

    protected override void Awake()
    {
        if (!initialized)
        {
            base.Awake();
            initialized = true;
            AllowToggle = true;
            animator = GetComponent<Animator>();

            if (toggleOnAwake)
            {
                // IsEnabled starts false, so this runs a full state change, including OnToggle and
                // a click cooldown.
                Toggle(true);
            }
        }
    }

    protected void OnEnable()
    {
        // Toggle skips the Animator while the object is inactive, so the state and holographic
        // colors are synced again on each enable.
        animator.SetBool(ANIMATOR_ISON, IsEnabled);

        if (Singleton<SkinsController>.Instance.CurrentSkin == Skin.Holographic)
        {
            ToggleRenderer.materials[TOGGLE_HOLO_MATERIAL_ID].color = IsEnabled ? ON_COLOR_TOGGLE : OFF_COLOR_TOGGLE;
            BaseRenderer.materials[BASE_HOLO_MATERIAL_ID].color = IsEnabled ? ON_COLOR_BASE : OFF_COLOR_BASE;
        }
    }

    protected override void OnCardContactStart(Collider card)
    {
        contactStartPosition = card.transform.position;
    }

    protected override void OnCardContactStay(Collider card)
    {
        // Nothing happens during a cooldown, but contactStartPosition keeps its value, so motion
        // made in the meantime still counts afterwards.
        if (!clickAllowed)
        {
            return;
        }
        Vector3 motionVector = card.transform.position - contactStartPosition;
        if (motionVector.sqrMagnitude < MIN_CONTACT_SQR_DISTANCE)
        {
            return;
        }
        // Example: motion along transform.up gives 0 degrees and flips on, motion straight against
        // it gives 180 and flips off, and sideways motion gives 90 and does nothing.
        float angleWithThis = Vector3.Angle(motionVector, transform.up);
        TryToggleIfRightAngle(angleWithThis);
    }

    private void TryToggleIfRightAngle(float angle)
    {
        // Motion toward the state that is already held is ignored.
        if (!IsEnabled && angle < 45.0f)
        {
            TryToggleOn();
        }
        else if (IsEnabled && angle > 135.0f)
        {
            TryToggleOff();
        }
    }

    private void TryToggleOn()
    {
        Debug.Log("<color=#dbe0e0ff>Input:</color> " + name + " toggled on");
        Singleton<SoundManager>.Instance.PlaySound(SoundType.ToggleSwitchedOn, transform);
        VibrationManager.LongVibrate();
        // A flip here only blocks clicks and passes the name and target state to GlobalCalls; this
        // method does not change IsEnabled.
        if (AllowToggle)
        {
            AllowClicksDelayed();
            GlobalCalls.Instance.CallToggleSwitch(name, true);
            AnalyticsService.SwitchFlipped(gameObject.name, "ON");
        }
        else
        {
            // Stops every coroutine on this component, including a pending DelayedCall or color
            // fade, before the bounce starts.
            StopAllCoroutines();
            StartCoroutine(ToggleAndBack());
            AnalyticsService.SwitchFlipped(gameObject.name, "ON&OFF");
        }
    }

    private void TryToggleOff()
    {
        Debug.Log("<color=#dbe0e0ff>Input:</color> " + name + " toggled off");
        Singleton<SoundManager>.Instance.PlaySound(SoundType.ToggleSwitchedOff, transform);
        VibrationManager.LongVibrate();
        
        if (AllowToggle)
        {
            AllowClicksDelayed();
            GlobalCalls.Instance.CallToggleSwitch(name, false);
            AnalyticsService.SwitchFlipped(gameObject.name, "OFF");
        }
        else
        {
            StopAllCoroutines();
            StartCoroutine(ToggleAndBack());
            AnalyticsService.SwitchFlipped(gameObject.name, "ON&OFF");
        }
    }

    private IEnumerator ToggleAndBack()
    {
        // Clicks stay blocked for the 0.4 second bounce and for half a second more through
        // AllowClicksDelayed.
        clickAllowed = false;
        
        // Shows the opposite state and then restores it; IsEnabled never changes and OnToggle is
        // not raised.
        animator.SetBool(ANIMATOR_ISON, !IsEnabled);
        if (Singleton<SkinsController>.Instance.CurrentSkin == Skin.Holographic)
        {
            ChangeHolographicColor(!IsEnabled);
        }

        yield return new WaitForSeconds(0.4f);

        Debug.Log("<color=#dbe0e0ff>Input:</color> " + gameObject.name + " toggled back");
        AllowClicksDelayed();
        // The return sound is always the off sound, whichever way the switch bounced.
        Singleton<SoundManager>.Instance.PlaySound(SoundType.ToggleSwitchedOff, transform);
        animator.SetBool(ANIMATOR_ISON, IsEnabled);
        if (Singleton<SkinsController>.Instance.CurrentSkin == Skin.Holographic)
        {
            ChangeHolographicColor(IsEnabled);
        }
    }

    public virtual void Toggle(bool toEnable)
    {
        if (gameObject.activeInHierarchy)
        {
            animator.SetBool(ANIMATOR_ISON, toEnable);
        }
        // With no state change there is no event or cooldown, but the holographic colors are set
        // at once without a fade.
        if (toEnable == IsEnabled)
        {
            if (Singleton<SkinsController>.Instance.CurrentSkin == Skin.Holographic)
            {
                // Colors are changed only after a skin change has ended, or when the previous skin
                // was holographic.
                if (Singleton<SkinsController>.Instance.IsSkinChangeEnded || Singleton<SkinsController>.Instance.PreviousSkin == Skin.Holographic)
                {
                    ToggleRenderer.materials[TOGGLE_HOLO_MATERIAL_ID].color = toEnable ? ON_COLOR_TOGGLE : OFF_COLOR_TOGGLE;
                    BaseRenderer.materials[BASE_HOLO_MATERIAL_ID].color = toEnable ? ON_COLOR_BASE : OFF_COLOR_BASE;
                }
            }
            return;
        }

        IsEnabled = toEnable;

        if (Singleton<SkinsController>.Instance.CurrentSkin == Skin.Holographic)
        {
            if (Singleton<SkinsController>.Instance.IsSkinChangeEnded || Singleton<SkinsController>.Instance.PreviousSkin == Skin.Holographic)
            {
                ChangeHolographicColor(toEnable);
            }
        }

        // When active, OnToggle waits for the animation; when inactive, it fires now, since a
        // coroutine cannot start on an inactive object.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(DelayedCall(toEnable));
        }
        else
        {
            OnToggle.Invoke(toEnable);
        }
        AllowClicksDelayed();
    }

    private IEnumerator DelayedCall(bool toEnable)
    {
        // Waits for the length of the clip playing on layer 0 at this moment, so a clip must be
        // playing there.
        var currentClipInfo = this.animator.GetCurrentAnimatorClipInfo(0);
        var clipDuration = currentClipInfo[0].clip.length;
        yield return new WaitForSeconds(clipDuration);
        OnToggle.Invoke(toEnable);
    }

    private void ChangeHolographicColor(bool toEnable)
    {
        if (gameObject.activeInHierarchy)
        {
            // Ends any fade still stored in colorChangeCoroutine, so that two fades never write
            // the colors at the same time.
            this.SafeStopCoroutine(ref colorChangeCoroutine);
            colorChangeCoroutine = StartCoroutine(ToggleColorChange(toEnable));
        }
        else
        {
            ToggleRenderer.materials[TOGGLE_HOLO_MATERIAL_ID].color = toEnable ? ON_COLOR_TOGGLE : OFF_COLOR_TOGGLE;
            BaseRenderer.materials[BASE_HOLO_MATERIAL_ID].color = toEnable ? ON_COLOR_BASE : OFF_COLOR_BASE;
        }
    }

    private IEnumerator ToggleColorChange(bool toEnable)
    {
        // Example: at 60 frames per second, t grows by about 0.11 per frame, so the fade takes
        // about nine frames; Color.Lerp clamps t, so the last step lands exactly on the end
        // colors.
        float t = 0.0f;
        Color startColor = ToggleRenderer.materials[TOGGLE_HOLO_MATERIAL_ID].color;
        Color endColor = toEnable ? ON_COLOR_TOGGLE : OFF_COLOR_TOGGLE;
        Color startBaseColor = BaseRenderer.materials[BASE_HOLO_MATERIAL_ID].color;
        Color endBaseColor = toEnable ? ON_COLOR_BASE : OFF_COLOR_BASE;

        while (t < 1.0f)
        {
            t += Time.deltaTime / COLOR_SWAP_TIME_SEC;
            ToggleRenderer.materials[TOGGLE_HOLO_MATERIAL_ID].color = Color.Lerp(startColor, endColor, t);
            BaseRenderer.materials[BASE_HOLO_MATERIAL_ID].color = Color.Lerp(startBaseColor, endBaseColor, t);
            yield return new WaitForEndOfFrame();
        }

        colorChangeCoroutine = null;
    }
}
