/*
 * A physical 3D button built on UIElement3D's card-contact callbacks. On contact it records the
 * card's offset and claims a static slot, so only one physical button follows a card at a time.
 * While the card stays, the first child mesh follows the card's vertical travel down to
 * MAX_MOTION, and crossing CLICK_MOTION fires one click until the card rises again. A click is
 * gated by the shared clickAllowed flag: OnClickBeforeDelay runs at once, then OnClick and
 * AdditionalOnClick run after delayBeforeAction seconds. Non-physical buttons click on first
 * contact instead.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class UIButton3D : UIElement3D
{
    protected const float CLICK_MOTION        = -0.027f;
    protected const float COMEBACK_SPEED      = 0.06666667f;
    protected const float DEFAULT_MAX_MOTION  = -0.03f;

    /// <summary>
    /// Shared by every UIButton3D subclass, so only one physical button at a time follows a card.
    /// </summary>
    protected static UIButton3D     buttonInTouch      = null;

    [SerializeField]
    protected bool                  isPhysical         = true;

    [SerializeField]
    protected bool                  messageOnlyForPressed;

    [SerializeField]
    protected string                tooltipMessage;

    public UnityEvent               OnClick;
    public Action                   OnClickNotInteractive;
    public Action<UIButton3D>       OnClickBeforeDelay;

    protected Transform             buttonMesh;
    protected bool                  isPressed = false;

    private Vector3                 contactY;

    protected Vector3               defaultPosition;
    protected Vector3               disabledPosition;
    private Vector3                 currentPosition;

    protected float                 delayBeforeAction = 0.5f;

    public event Action<UIButton3D> AdditionalOnClick;

    /// <summary>
    /// Read in Awake to place disabledPosition, so an override changes both how far the button
    /// travels and how deep it rests.
    /// </summary>
    protected virtual float MAX_MOTION
    {
        get
        {
            return DEFAULT_MAX_MOTION;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // The first child is the moving mesh; the root, which carries the required collider, stays
        // in place.
        buttonMesh      = transform.GetChild(0);
        isPressed       = false;
        defaultPosition = buttonMesh.transform.localPosition;
        disabledPosition = defaultPosition;
        // Example: a default y of 0 gives a disabled y of -0.03.
        disabledPosition.y = defaultPosition.y + MAX_MOTION;
    }

    // To reset the button position
    private void OnEnable()
    {
        buttonMesh.transform.localPosition = defaultPosition;
    }

    // A button deactivated mid-contact, e.g. when its click hides it or its panel, gets no trigger
    // exit, so contact is ended by hand here.
    private void OnDisable()
    {
        if (inContact)
        {
            OnTriggerExit(currentCollider);
        }
    }

    protected virtual void Update()
    {
        if (!inContact)
        {
            if (isInteractive)
            {
                // The mesh rises at about 0.33 units per second and sinks at 0.08.
                buttonMesh.transform.localPosition = Vector3.MoveTowards(buttonMesh.transform.localPosition, defaultPosition, COMEBACK_SPEED * 5 * Time.deltaTime);
            }
            else
            {
                buttonMesh.transform.localPosition = Vector3.MoveTowards(buttonMesh.transform.localPosition, disabledPosition, COMEBACK_SPEED * 1.2f * Time.deltaTime);
            }
        }
        else
        {
            // A card disabled, deactivated or destroyed mid-contact sends no trigger exit, so
            // contact is ended by hand here.
            if (!currentCollider || !currentCollider.gameObject.activeInHierarchy || !currentCollider.enabled)
            {
                OnTriggerExit(currentCollider);
            }
        }
    }

    protected override void OnCardContactStart(Collider card)
    {
        // Non-interactive buttons still receive this call from UIElement3D, and here it is only
        // reported.
        if (!isInteractive)
        {
            OnClickNotInteractive.SafeInvoke();
            return;
        }

        if (isPhysical)
        {
            // Another button already follows a card, so this contact never presses; the base class
            // still sets inContact.
            if (buttonInTouch != null)
            {
                return;
            }

            contactY = card.transform.position - transform.position;
            currentPosition = defaultPosition;
            buttonInTouch = this;
        }
        else
        {
            TryClick();
        }
    }

    protected override void OnCardContactStay(Collider card)
    {
        if (!isPhysical || buttonInTouch != this)
        {
            return;
        }

        // Example: a card 0.02 below its contact offset at scale 1 gives -0.02, which is within
        // -0.03 to 0.
        float h = Mathf.Clamp((card.transform.position - transform.position - contactY).y / transform.lossyScale.y, MAX_MOTION, 0);
        float targetY = defaultPosition.y + h;
        targetY = Mathf.Lerp(currentPosition.y, targetY, targetY > currentPosition.y ? 0.1f : 0.8f);

        currentPosition.y = targetY;
        buttonMesh.transform.localPosition = currentPosition;

        // Below -0.027 the click fires once per push; rising back above calls OnCardMovedUp, which
        // clears isPressed so that another push can click.
        if (currentPosition.y - defaultPosition.y < CLICK_MOTION)
        {
            if (!isPressed)
            {
                isPressed = true;
                TryClick();
            }
        }
        else
        {
            OnCardMovedUp();
        }
    }

    protected virtual void OnCardMovedUp()
    {
        isPressed = false;
    }

    protected override void OnCardContactEnd(Collider card)
    {
        if (!isPhysical || buttonInTouch != this)
        {
            return;
        }
        buttonInTouch = null;
    }

    private void TryClick()
    {
        // clickAllowed is static on UIElement3D, so any click or toggle blocks all others for half
        // a second.
        if (!clickAllowed)
        {
            return;
        }

        AnalyticsService.ButtonClicked(gameObject.name);
        // The delayed actions run in a coroutine, and Unity stops it if this object is deactivated
        // before the delay ends.
        StartCoroutine(InvokeWithDelay());
        VibrationManager.LongVibrate();
        GlobalCalls.Instance.CallPlayClickSound(transform.position);
        AllowClicksDelayed();
    }

    protected virtual IEnumerator InvokeWithDelay()
    {
        OnClickBeforeDelay.SafeInvoke(this);
        yield return new WaitForSeconds(delayBeforeAction);
        Debug.Log("<color=#dbe0e0ff>Input:</color> " + name + " pressed");
        OnClick.Invoke();
        AdditionalOnClick.SafeInvoke(this);
    }

    public void SetActive(bool active)
    {
        isInteractive = active;
    }

    public void SetDelayBeforeAction(float value)
    {
        delayBeforeAction = value;
    }

    public bool IsActive()
    {
        return isInteractive;
    }

    public string GetTooltipMessage()
    {
        // isPressed survives the card leaving, so with messageOnlyForPressed set, the message
        // shows after a push once no card holds this button.
        if (messageOnlyForPressed && isPressed && buttonInTouch != this)
        {
            return tooltipMessage;
        }
        if (!messageOnlyForPressed)
        {
            return tooltipMessage;
        }
        return String.Empty;
    }
}
