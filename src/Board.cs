/*
 * Keeps a 64-slot table of which ChessPiece stands on each square and converts between square
 * coordinates, local and world positions and cube centres. Table reads and writes share the index
 * X * 8 + Y and skip points that are not IsReal. Conversions and bounds checks read the
 * ChessPiecesHolder, SkinsController and current skinned board singletons, so those must exist
 * when they run. FindFreeSquareForPiece uses the table and the centred conversion to find a free
 * square near a displaced piece.
 */
using UnityEngine;

/// <summary>
/// Chess board representaion in integer-based board coordinates and modification utilities
/// </summary>
public static class Board
{
    public const int SIZE = 8;
    /// <summary>
    /// Shared by all callers: square (3, 5) lives in slot 3 * 8 + 5 = 29, and null means empty.
    /// </summary>
    private static readonly ChessPiece[] piecesOnBoard = new ChessPiece[64];  // index - (x * 8 + y) - point
    /// <summary>
    /// All four boxes are centred at the origin with a Y size of 10000, so in practice only the
    /// tested point's X and Z decide the result.
    /// </summary>
    private static readonly Bounds DEFAULT_INNER_BOARD_BOUNDS = new Bounds(Vector3.zero, new Vector3(45.5f, 10000f, 45.5f));   
    private static readonly Bounds MEDIEVAL_INNER_BOARD_BOUNDS = new Bounds(Vector3.zero, new Vector3(53.76f, 10000f, 53.76f));   
    private static readonly Bounds DEFAULT_OUTER_BOARD_BOUNDS = new Bounds(Vector3.zero, new Vector3(52f, 10000f, 52f));
    private static readonly Bounds MEDIEVAL_OUTER_BOARD_BOUNDS = new Bounds(Vector3.zero, new Vector3(60f, 10000f, 60f));

    // To find free square: filling the space and comparing a distance of empty spots
    private static readonly BoardPoint[] directions = new[]
    {
        new BoardPoint(-1, 0), new BoardPoint(-1, 1), new BoardPoint(0, 1), new BoardPoint(1, 1),
        new BoardPoint(1, 0), new BoardPoint(1, -1), new BoardPoint(0, -1), new BoardPoint(-1, -1)
    };

    public static Vector3 BoardCenter => Singleton<ChessPiecesHolder>.Instance.transform.position;

    private static Bounds BoardInnerBounds
    {
        get
        {
            // During a skin change the previous skin still decides, and any skin other than
            // Medieval uses the default box.
            Skin currentSkin = Singleton<SkinsController>.Instance.IsSkinChangeEnded
                ? Singleton<SkinsController>.Instance.CurrentSkin
                : Singleton<SkinsController>.Instance.PreviousSkin;
            return currentSkin == Skin.Medieval ? MEDIEVAL_INNER_BOARD_BOUNDS : DEFAULT_INNER_BOARD_BOUNDS;
        }
    }

    private static Bounds BoardOuterBounds
    {
        get
        {
            Skin currentSkin = Singleton<SkinsController>.Instance.IsSkinChangeEnded
                ? Singleton<SkinsController>.Instance.CurrentSkin
                : Singleton<SkinsController>.Instance.PreviousSkin;
            return currentSkin == Skin.Medieval ? MEDIEVAL_OUTER_BOARD_BOUNDS : DEFAULT_OUTER_BOARD_BOUNDS;
        }
    }

    public static ChessPiece GetPieceOnBoard(BoardPoint point)
    {
        bool isOnBoard = point != null && point.IsReal;
        // Null or non-real points return null instead of indexing outside the table.
        return isOnBoard ? piecesOnBoard[point.X * SIZE + point.Y] : null;
    }

    public static ChessColor GetPieceColorOnBoard(BoardPoint point)
    {
        ChessPiece chessPiece = GetPieceOnBoard(point);
        return chessPiece != null ? chessPiece.chessColor : ChessColor.None;
    }

    public static void SetPieceOnBoard(BoardPoint point, ChessPiece piece)
    {
        if (!point.IsReal) return;
        piecesOnBoard[point.X * SIZE + point.Y] = piece;
    }

    public static void RemovePieceOnBoard(BoardPoint point)
    {
        if (!point.IsReal) return;
        piecesOnBoard[point.X * SIZE + point.Y] = null;
    }

    public static BoardPoint LocalToBoardPoint(Vector3 localPosition)
    {
        // Rounds to the nearest square without clamping: local x -19.5 gives 0, and x 0 gives 19.5
        // / 5.55 ≈ 3.51, so 4.
        var chessboardPositionX = Mathf.RoundToInt((localPosition.x + 19.5f) / 5.55f);
        var chessboardPositionY = Mathf.RoundToInt((localPosition.z + 19.5f) / 5.55f);

        return new BoardPoint(chessboardPositionX, chessboardPositionY);
    }
    
    public static BoardPoint WorldToBoardPoint(Vector3 worldPosition)
    {
        // Measured from the holder's position: each 0.183 units along X or Z is one square,
        // shifted by PIVOT and then by 4, so the holder's own position with a zero PIVOT maps to
        // square 4.
        worldPosition -= BoardCenter;
        var chessboardPositionX =
            4 + Mathf.RoundToInt(BoardConfig.PIVOT.x + worldPosition.x / 0.183f);
        var chessboardPositionY =
            4 + Mathf.RoundToInt(BoardConfig.PIVOT.y + worldPosition.z / 0.183f);

        return new BoardPoint(chessboardPositionX, chessboardPositionY);
    }
    
    public static Vector3 BoardToWorldPosition(BoardPoint boardPosition)
    {
        var worldPositionX = BoardConfig.PIVOT.x + boardPosition.X * 0.183f;
        var worldPositionZ = BoardConfig.PIVOT.y + boardPosition.Y * 0.183f;
        return new Vector3(worldPositionX, 0f, worldPositionZ) + BoardCenter;
    }

    public static Vector3 BoardToWorldPositionCentered(BoardPoint boardPosition)
    {
        // Real squares use the collider centre of the matching cube on the current skin, so a
        // lifted cube moves the result; off-board points fall back to the grid formula.
        return boardPosition.IsReal
            ? SkinnableBoard.Instance.GetCurrentBoard().GetCubeCenter(boardPosition)
            : BoardToWorldPosition(boardPosition);
    }

    public static Vector3 BoardToLocalPositionCentered(BoardPoint boardPosition)
    {
        return Singleton<ChessPiecesHolder>.Instance.transform.InverseTransformPoint(
            SkinnableBoard.Instance.GetCurrentBoard().GetCubeCenter(boardPosition));
    }

    public static bool IsInsideInnerBoard(Vector3 point)
    {
        return BoardInnerBounds.Contains(point);
    }

    public static bool IsInsideOuterBoard(Vector3 point)
    {
        return BoardOuterBounds.Contains(point);
    }

    /// <summary>
    /// Returns the current point if the table already holds this piece there; otherwise it probes
    /// eight directions at growing distance and picks the free point nearest the piece's transform.
    /// </summary>
    public static BoardPoint FindFreeSquareForPiece(ChessPiece piece)
    {
        if (piece.CurrentPoint == null)
        {
            Debug.LogWarning("Piece current point = null");
            return null;
        }

        if (GetPieceOnBoard(piece.CurrentPoint) == piece) return piece.CurrentPoint;

        var point = piece.CurrentPoint;
        var distancesToProjectedPoint = new float[directions.Length];

        // Step i probes direction i % 8 at distance ceil((i + 1) / 8): steps 0-7 probe distance 1,
        // steps 8-15 distance 2, and so on for 25 rings.
        for (var i = 0; i < 200; i++)
        {
            var dir = i % SIZE;
            // At the start of each new ring the previous ring's scores are compared; the first
            // ring with any finite score wins, and the winner is rebuilt at that ring's distance,
            // e.g. i = 8 uses ceil(7 / 8) = 1.
            if (i > 0 && dir == 0)
            {
                //find min distance
                var min = float.MaxValue;
                var selectedDir = -1;

                for (var k = 0; k < distancesToProjectedPoint.Length; k++)
                {
                    if (distancesToProjectedPoint[k] < min)
                    {
                        min = distancesToProjectedPoint[k];
                        selectedDir = k;
                    }
                }

                if (selectedDir >= 0)
                {
                    point = piece.CurrentPoint + directions[selectedDir] * Mathf.CeilToInt((i - 1) / (float)SIZE);
                    return point;
                }
            }

            point = piece.CurrentPoint + directions[dir] * Mathf.CeilToInt((i + 1) / 8f);
            // A probe scores its squared distance to the piece only if the point is empty and
            // either on the board or the piece itself is off the board; otherwise it scores
            // MaxValue and cannot be chosen.
            distancesToProjectedPoint[dir] = point.IsEmpty && (point.IsReal || !piece.CurrentPoint.IsReal)
                ? (piece.transform.position - BoardToWorldPositionCentered(point)).sqrMagnitude
                : float.MaxValue;
        }

        // No compared ring gave a candidate, so the piece keeps its current point.
        Debug.LogWarning($"Couldn't find free square for piece {piece.name}");
        return piece.CurrentPoint;
    }
}
