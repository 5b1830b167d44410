/*
 * Base class that turns trigger events into card-contact callbacks for 3D UI elements. A collider
 * counts only if it is tagged playerCard, or if it is the local card's current chess piece, and
 * only while the element is interactive and the settings panel is not rotating. Enter records the
 * collider as currentCollider, and Exit ends contact only for that collider. Stay also stops the
 * local card from interacting on each physics step.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public abstract class UIElement3D : MonoBehaviour
{
    /// <summary>
    /// Static, so one element's click cooldown blocks every UIElement3D.
    /// </summary>
    protected static bool clickAllowed = true;

    protected const float CLICKS_DELAY        = 0.5f;

    protected TextMeshPro label;

    [SerializeField]
    protected bool isInteractive;

    protected bool inContact;

    protected Collider currentCollider;

    protected virtual void Awake()
    {
    }

    protected virtual void OnCardContactStart(Collider card)
    {
        
    }

    protected virtual void OnCardContactStay(Collider card)
    {
        
    }

    protected virtual void OnCardContactEnd(Collider card)
    {
        
    }

    protected void AllowClicksDelayed()
    {
        clickAllowed = false;
        // Restores clickAllowed after CLICKS_DELAY by calling the method named AllowClicks.
        Invoke("AllowClicks", CLICKS_DELAY);
    }

    private void AllowClicks()
    {
        clickAllowed = true;
    }

    protected void OnTriggerEnter(Collider other)
    {
        if (!CanContact(other))
        {
            // A rejected contact on a non-interactive element still reaches OnCardContactStart,
            // but inContact is not set.
            if (!isInteractive)
            {
                OnCardContactStart(other);
            }
            return;
        }
        inContact = true;
        currentCollider = other;
        OnCardContactStart(other);
    }

    protected void OnTriggerStay(Collider other)
    {
        if (!CanContact(other))
        {
            return;
        }
        // CanContact has already checked that PlayerCard.Local is not null.
        PlayerCard.Local.CanInteract = false;
        OnCardContactStay(other);
    }

    protected void OnTriggerExit(Collider other)
    {
        if (other != currentCollider)
        {
            return;
        }
        inContact = false;
        currentCollider = null;
        OnCardContactEnd(other);
    }

    private bool CanContact(Collider other)
    {
        bool canContact = PlayerCard.Local != null &&
                          (
                                  other.gameObject.CompareTag("playerCard") ||
                                  (
                                    other.gameObject.CompareTag("ChessPiece") &&
                                    PlayerCard.Local.CurrentPiece != null &&
                                    PlayerCard.Local.CurrentPiece.gameObject == other.gameObject
                                  )
                            );
        return isInteractive && canContact && !SettingsPanelRotator.InTransition;
    }

    public void SetLabel(string text)
    {
        if (label == null)
        {
            // The search includes inactive children, and the result is cached.
            label = GetComponentInChildren<TextMeshPro>(true);
        }
        label.text = text;
    }

    public string GetLabel()
    {
        if (label == null)
        {
            label = GetComponentInChildren<TextMeshPro>(true);
        }
        return label.text;
    }
}
