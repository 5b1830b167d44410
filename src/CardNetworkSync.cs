/*
 * Shows or hides a player card's render objects and the pieces it carries, based on tracking
 * visibility. A local card listens to the manipulator tracker and reports its visibility through
 * the card's logic component rather than rendering directly. A remote card reacts to chessboard
 * tracking and to statuses passed into RemoteCardVisibilityHandler. ChangeStateInternal does all
 * the actual toggling. A remote hide is delayed five seconds and dropped if a visible status
 * arrives first.
 */
using UnityEngine;

public class CardNetworkSync : MonoBehaviour
{
    [SerializeField]
    private GameObject[] renderGameObjects;
    public bool IsVisibleForOwner { get; private set; }
    public bool IsVisibleForLocal { get; private set; }

    private PlayerCard card;
    private bool lastReceivedVisibilityStatus;
    private Coroutine delayedHide;

    /// <summary>
    /// Subscribes only the handlers matching the card's side. OnDestroy removes all four, and
    /// removing a handler that was never added does nothing in C#.
    /// </summary>
    private void Awake()
    {
        card = GetComponent<PlayerCard>();

        // The card starts hidden until the first visibility value is applied.
        ChangeStateInternal(false);

        if (card.IsLocal)
        {
            PlayerCard.PieceDetached += OnPieceDetached;
            PlayerCard.BeatenPieceDetached += OnPieceDetached;
            ManipulatorTrackingHandler.VisibilityChanged += OnPlayerCardVisibilityChanged;
        }
        else
        {
            ChessboardTrackingHandler.VisibilityChanged += OnRemoteVisibilityChanged;
        }
    }

    private void Start()
    {
        // The local card pushes its initial state from the tracker's current value, using the same
        // path as the tracking events.
        if (card.IsLocal)
            CallChangeState(ManipulatorTrackingHandler.Instance.IsVisible);
    }

    private void OnDestroy()
    {
        PlayerCard.PieceDetached -= OnPieceDetached;
        PlayerCard.BeatenPieceDetached -= OnPieceDetached;
        ManipulatorTrackingHandler.VisibilityChanged -= OnPlayerCardVisibilityChanged;
        ChessboardTrackingHandler.VisibilityChanged -= OnRemoteVisibilityChanged;
    }

    private void OnPlayerCardVisibilityChanged(bool isCardVisible)
    {
        CallChangeState(isCardVisible);
    }

    private void OnRemoteVisibilityChanged(bool isChessboardVisible)
    {
        // The event argument is unused. Re-applying the stored owner visibility makes
        // ChangeStateInternal re-read the chessboard tracker, so IsVisibleForLocal follows the new
        // chessboard state.
        ChangeStateInternal(IsVisibleForOwner);
    }

    private void OnApplicationFocus(bool focus)
    {
        // Losing focus always reports hidden. Regaining focus reports whatever the tracker
        // currently sees.
        if (card != null && card.IsLocal)
            CallChangeState(focus && ManipulatorTrackingHandler.Instance.IsVisible);
    }

    private void CallChangeState(bool isVisible)
    {
        // Does not change rendering here; the card's logic component receives the state.
        card.Components.Logic.CallChangeState(isVisible);
    }

    public void ChangeStateInternal(bool isVisible)
    {
        this.IsVisibleForOwner = isVisible;
        // A local card ignores the chessboard. For a remote card, for example, owner visibility
        // true with the chessboard untracked gives false.
        IsVisibleForLocal = card.IsLocal ? isVisible : isVisible && ChessboardTrackingHandler.Instance.IsVisible;
        foreach (GameObject go in renderGameObjects)
        {
            // Objects with this tag keep their current active state whatever the tracking says.
            if (go.CompareTag("IgnoreTrackingState"))
                continue;

            go.SetActive(IsVisibleForLocal);
        }

        // Piece renderers are toggled only while the current piece is parented under this card.
        // The beaten piece is handled inside the same condition.
        if (card != null && card.CurrentPiece != null && card.CurrentPiece.transform.IsChildOf(card.transform))
        {
            foreach (Renderer renderer in card.CurrentPiece.AllRenderers)
            {
                renderer.enabled = IsVisibleForLocal;
            }

            if (card.BeatenPiece != null)
            {
                foreach (Renderer renderer in card.BeatenPiece.AllRenderers)
                {
                    renderer.enabled = IsVisibleForLocal;
                }
            }
        }
    }

    private void OnPieceDetached(bool isLocal, ChessPiece piece)
    {
        foreach (Renderer renderer in piece.AllRenderers)
        {
            // A detached piece follows chessboard visibility, not the card's.
            renderer.enabled = ChessboardTrackingHandler.Instance.IsVisible;
        }
    }

    public void RemoteCardVisibilityHandler(bool isVisible)
    {
        // Stored so HideAfterDelay can check, when its wait ends, whether a visible status arrived
        // meanwhile.
        lastReceivedVisibilityStatus = isVisible;

        if (isVisible) {
            ChangeStateInternal(true);
        }
        else
        {
            // Each new hidden status restarts the five-second wait.
            if (delayedHide != null)
                StopCoroutine(delayedHide);

            // StartCoroutine needs an active object, so no hide is scheduled while the card is
            // inactive.
            if(gameObject.activeInHierarchy)
                delayedHide = StartCoroutine(HideAfterDelay());
        }
    }

    private System.Collections.IEnumerator HideAfterDelay()
    {
        yield return new WaitForSeconds(5);

        // For example, false at t=0 then true at t=2 keeps the card shown when the wait ends at
        // t=5.
        if (!lastReceivedVisibilityStatus) {
            ChangeStateInternal(false);
        }
    }
}
