/*
 * Reveals the pieces that stand beside the board, outside the board's own appear animation. A
 * piece is hidden by shrinking it to nothing and revealed by growing it back, with a mark on the
 * table under it, while it stands under the board revealer's parent so the board's animation does
 * not carry it. BoardRevealer waits for ChessRevealEnded before it puts pieces back under their
 * default parents after a full reveal; a reveal that ends later puts its piece back itself.
 */
using System.Collections;
using System.Collections.Generic;
using Scripts.Extensions;
using UnityEngine;

public class ChessPiecesRevealController : Singleton<ChessPiecesRevealController>
{
    [SerializeField] private float revealDuration = 0.5f;

    /// <summary>
    /// Shown on the table under a piece while it is revealed, when its hiding asked for a mark.
    /// </summary>
    [SerializeField] private GameObject revealMark;

    private class PieceReveal
    {
        public ChessPiece piece;
        public Transform parent;
        public Vector3 homeScale;
        public GameObject mark;
        public Coroutine coroutine;
    }

    /// <summary>
    /// Hidden pieces with their scale under their default parent and whether a mark is shown when
    /// they are revealed.
    /// </summary>
    private readonly Dictionary<ChessPiece, Vector3> hiddenScales = new Dictionary<ChessPiece, Vector3>();
    private readonly Dictionary<ChessPiece, bool> hiddenMarks = new Dictionary<ChessPiece, bool>();
    private readonly Dictionary<ChessPiece, PieceReveal> reveals = new Dictionary<ChessPiece, PieceReveal>();

    private static int runningReveals;

    /// <summary>
    /// True whenever no piece reveal is running.
    /// </summary>
    public static bool ChessRevealEnded
    {
        get { return runningReveals == 0; }
    }

    private void Awake()
    {
        if (!initialized)
            Initialize();
    }

    public override void Initialize()
    {
        base.Initialize();

        BoardRevealer.RevealEnded += OnBoardRevealEnded;
    }

    /// <summary>
    /// Coroutines stop with this object, so running reveals are completed at once.
    /// </summary>
    private void OnDisable()
    {
        foreach (PieceReveal reveal in new List<PieceReveal>(reveals.Values))
            EndReveal(reveal);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        BoardRevealer.RevealEnded -= OnBoardRevealEnded;
    }

    #region Public

    /// <summary>
    /// Hides the piece until ShowPieceDefaultReveal, or until the board's reveal ends.
    /// </summary>
    public void HidePiece(ChessPiece piece, bool showMarkWhenRevealed)
    {
        PieceReveal reveal;
        if (reveals.TryGetValue(piece, out reveal))
            EndReveal(reveal);

        if (!hiddenScales.ContainsKey(piece))
            hiddenScales.Add(piece, piece.transform.localScale);

        hiddenMarks[piece] = showMarkWhenRevealed;
        piece.transform.localScale = Vector3.zero;
    }

    /// <summary>
    /// Grows the piece from nothing where it stands. A piece already being revealed is left to its
    /// reveal.
    /// </summary>
    public void ShowPieceDefaultReveal(ChessPiece piece)
    {
        if (reveals.ContainsKey(piece))
            return;

        bool showMark = true;
        Vector3 homeScale = piece.transform.localScale;
        if (hiddenScales.ContainsKey(piece))
        {
            homeScale = hiddenScales[piece];
            showMark = hiddenMarks[piece];
            hiddenScales.Remove(piece);
            hiddenMarks.Remove(piece);
        }

        PieceReveal reveal = new PieceReveal
        {
            piece = piece,
            parent = BoardRevealer.Instance.transform.parent,
            homeScale = homeScale
        };
        reveals.Add(piece, reveal);
        runningReveals++;

        // The full size is set first so the change of parent keeps it.
        piece.transform.localScale = homeScale;
        piece.transform.SetParent(reveal.parent, true);

        if (showMark && revealMark != null)
            reveal.mark = Instantiate(revealMark, piece.transform.position, reveal.parent.rotation, reveal.parent);

        reveal.coroutine = StartCoroutine(Reveal(reveal));
    }

    /// <summary>
    /// Moves the piece, keeping its height, to the centre of the free square nearest to it, so a
    /// restored piece does not stand in another's place. With registerPoint the piece is also
    /// registered on that square; otherwise its point is left to the caller.
    /// </summary>
    public void FindSomePlace(Transform piece, bool registerPoint)
    {
        ChessPiece controller = piece.GetComponent<ChessPiece>();
        BoardPoint place = null;
        float minSqrDistance = float.MaxValue;

        for (int x = 0; x < Board.SIZE; x++)
        {
            for (int y = 0; y < Board.SIZE; y++)
            {
                BoardPoint point = new BoardPoint(x, y);
                ChessPiece pieceOnPoint = Board.GetPieceOnBoard(point);
                if (pieceOnPoint != null && pieceOnPoint != controller)
                    continue;

                float sqrDistance = (Board.BoardToWorldPositionCentered(point) - piece.position).SetY(0).sqrMagnitude;
                if (sqrDistance < minSqrDistance)
                {
                    minSqrDistance = sqrDistance;
                    place = point;
                }
            }
        }

        if (place == null)
        {
            Debug.LogWarning("Couldn't find a place for piece " + piece.name);
            return;
        }

        piece.position = Board.BoardToWorldPositionCentered(place).SetY(piece.position.y);

        if (registerPoint)
            controller.SetCustomCurrentPoint(place);
    }

    #endregion

    #region Private

    private IEnumerator Reveal(PieceReveal reveal)
    {
        Transform pieceTransform = reveal.piece.transform;
        Vector3 fullScale = pieceTransform.localScale;

        float time = 0f;
        while (time < revealDuration)
        {
            pieceTransform.localScale = Vector3.Lerp(Vector3.zero, fullScale, time / revealDuration);
            yield return null;
            time += Time.deltaTime;
        }

        pieceTransform.localScale = fullScale;

        if (reveal.mark != null)
            Destroy(reveal.mark);

        // The board may still be moving; the piece joins it again once it stands still.
        while (BoardRevealer.InTransition)
            yield return null;

        reveal.coroutine = null;
        EndReveal(reveal);
    }

    /// <summary>
    /// Puts the piece back at full size under its default parent, unless something else has taken
    /// it meanwhile, and counts the reveal as ended.
    /// </summary>
    private void EndReveal(PieceReveal reveal)
    {
        if (reveal.coroutine != null)
            StopCoroutine(reveal.coroutine);

        if (reveal.mark != null)
            Destroy(reveal.mark);

        // The piece may be gone already when the scene is torn down.
        if (reveal.piece != null)
        {
            Transform pieceTransform = reveal.piece.transform;
            if (pieceTransform.parent == reveal.parent)
            {
                pieceTransform.SetParent(reveal.piece.DefaultParent, true);
                pieceTransform.localScale = reveal.homeScale;
            }
        }

        reveals.Remove(reveal.piece);
        runningReveals--;
    }

    /// <summary>
    /// Pieces hidden for a reveal that did not show them (dead pieces under the Magic skin) get
    /// their size back once the board has appeared.
    /// </summary>
    private void OnBoardRevealEnded()
    {
        foreach (KeyValuePair<ChessPiece, Vector3> hidden in hiddenScales)
            hidden.Key.transform.localScale = hidden.Value;

        hiddenScales.Clear();
        hiddenMarks.Clear();
    }

    #endregion
}
