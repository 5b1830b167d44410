/*
 * A 3D button that is pressed by pushing a collider tagged playerCard down into it. The card's
 * vertical travel since first contact, scaled into local units, moves the button, and passing a
 * set depth fires one click. A static slot lets only one button follow a card at a time, and a new
 * contact is refused while the board or the settings panel is in transition. Update raises an
 * active, untouched button toward defaultPosition and sinks an inactive or pressed one to its
 * starting local position. Active starts false and a click sets isPressed, so ResetButton must run
 * before the button can be pressed again.
 */
using System;
using Scripts.Extensions;
using TMPro;
using UnityEngine;

public class ButtonCube3D : MonoBehaviour
{
    public Action<ButtonCube3D> ButtonClicked = null;

    private float defaultY;

    private TextMeshPro labelMesh;
    private bool isPressed = false;

    private const float MAX_MOTION = -6.4176f;
    private const float CLICK_MOTION = -3.8f;

    private const float COMEBACK_SPEED = 15.0f;

    /// <summary>
    /// Shared by every ButtonCube3D and cleared only by the holder's own trigger exit.
    /// </summary>
    private static ButtonCube3D buttonInTouch = null;

    private Vector3 contactY;

    private Vector3 defaultPosition;
    private Vector3 disabledPosition;
    private Vector3 currentPosition;

    private bool inContact;

    public bool Active { get; set; }

    public bool TextVisibility
    {
        set { labelMesh.gameObject.SetActive(value); }
    }

    public string Text
    {
        get { return labelMesh.text; }
        set { labelMesh.text = value; }
    }

    void Awake()
    {
        disabledPosition = transform.localPosition;
        // The starting local position becomes the sunk rest, and SetY(1) gives the raised one.
        defaultPosition = disabledPosition.SetY(1);
        labelMesh = GetComponentInChildren<TextMeshPro>();
        TextVisibility = false;
    }

    void Update()
    {
        if (Active && !inContact && !isPressed)
        {
            transform.localPosition = Vector3.MoveTowards(transform.localPosition, defaultPosition, COMEBACK_SPEED * Time.deltaTime);
        }
        else if (!Active || isPressed)
        {
            transform.localPosition = Vector3.MoveTowards(transform.localPosition, disabledPosition, 1.2f * COMEBACK_SPEED * Time.deltaTime);
        }
    }

    protected void OnTriggerEnter(Collider other)
    {
        if (!Active || isPressed || buttonInTouch != null || !other.CompareTag("playerCard") || BoardRevealer.InTransition || SettingsPanelRotator.InTransition)
        {
            return;
        }

        if (buttonInTouch != null)
        {
            return;
        }

        inContact = true;
        // Card-to-button offset at first touch, so later travel is measured from there rather than
        // from absolute height.
        contactY = other.transform.position - transform.position;
        currentPosition = defaultPosition;
        buttonInTouch = this;
    }

    protected void OnTriggerStay(Collider other)
    {
        if (!Active || isPressed || buttonInTouch != this || !other.CompareTag("playerCard"))
        {
            return;
        }

        // Example: a card 0.5 world units below its contact offset, with lossyScale.y of 0.1,
        // gives -5, which lies inside the clamp range of -6.4176 to 0.
        float h = Mathf.Clamp((other.transform.position - transform.position - contactY).y / transform.lossyScale.y, MAX_MOTION, 0);
        float targetY = defaultPosition.y + h;
        // Downward moves are followed fast (0.8) and upward ones slowly (0.1); going from a
        // current y of 1 toward -4, the next y is -3.
        targetY = Mathf.Lerp(currentPosition.y, targetY, targetY > currentPosition.y ? 0.1f : 0.8f);
        currentPosition.y = targetY;
        transform.localPosition = currentPosition;

        // The -3 reached above is 4 below the raised y of 1, which is past CLICK_MOTION, so the
        // click fires.
        if (currentPosition.y - defaultPosition.y < CLICK_MOTION)
        {
            isPressed = true;
            TryClick();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("playerCard"))
        {
            return;
        }
        inContact = false;
        // Only the button that holds the shared slot frees it.
        if (buttonInTouch == this)
        {
            buttonInTouch = null;
        }
    }

    private void TryClick()
    {
        Debug.Log("<color=#dbe0e0ff>Input:</color> " + gameObject.name + " pressed");
        AnalyticsService.ButtonClicked(gameObject.name);
        VibrationManager.LongVibrate();
        ButtonClicked.SafeInvoke(this);
        Singleton<SoundManager>.Instance.PlaySound(SoundType.ButtonClicked, transform);
    }

    public void ResetButton()
    {
        isPressed = false;
        Active = true;
        TextVisibility = true;
    }
}
