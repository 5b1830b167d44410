/*
 * Chessboard handler for a book-shaped marker. The AR holder is placed at a fixed pose on the
 * book, and BoardRevealer switches to a BookRevealer driven by the book's animator. The book's
 * renderers are added to the list that shows and hides with tracking.
 */
using Scripts.Extensions;

using UnityEngine;

public class BookTrackingHandler : ChessboardTrackingHandler
{
    [SerializeField] private RuntimeAnimatorController bookAnimator = null;
    [SerializeField] private Transform bookHolder = null;
    [SerializeField] private Transform[] shadowReceivers = null;

    protected override void Awake()
    {
        base.Awake();

        // These lines run after base.Awake has zeroed the local position, so they replace that
        // placement.
        ARHolder.transform.localPosition = new(-0.024f, 0.03f, 0.132f);
        ARHolder.transform.localRotation = Quaternion.Euler(0, 90, 0);
        ARHolder.transform.localScale = new(0.69f, 0.69f, 0.69f);
    }

    protected override void Start()
    {
        base.Start();

        BoardRevealer.Instance.ReplaceRevealer<BookRevealer>().Init(bookAnimator, bookHolder);

        // These renderers are toggled by the base ChangeRenderState only while they sit under this
        // marker's transform.
        renderers.AddRange(bookHolder.GetComponentsInChildren<Renderer>(true));
        foreach (var item in shadowReceivers)
            item.localPosition = item.localPosition.SetY(0);
        // shadowReceivers needs at least two entries, or this index throws.
        shadowReceivers[1].localPosition = shadowReceivers[1].localPosition.SetX(337.5f);
    }
}
