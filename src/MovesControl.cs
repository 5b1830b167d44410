/*
 * Lists the squares a piece of a given type and colour may move to, reading occupancy from Board's
 * table. Offsets are written from White's side and subtracted for Black. Knight and king try fixed
 * offsets, while bishop, rook and queen walk rays that stop at the first occupied square,
 * including it only if its colour differs. All results are appended into one list, so a queen's
 * list is the bishop rays followed by the rook rays.
 */
using System.Collections.Generic;

public static class MovesControl
{
    /// <summary>
    /// Order matters: 0 is one step forward, 1 two steps, 2 and 3 the diagonal captures, as indexed
    /// in the pawn method.
    /// </summary>
    private static readonly BoardPoint[] pawnMoves =
    {
        new BoardPoint(0, 1),
        new BoardPoint(0, 2),
        new BoardPoint(1, 1),
        new BoardPoint(-1, 1),
    };

    private static readonly BoardPoint[] knightMoves =
    {
        new BoardPoint(1, 2),
        new BoardPoint(-1, 2),
        new BoardPoint(1, -2),
        new BoardPoint(-1, -2),
        new BoardPoint(2, 1),
        new BoardPoint(-2, 1),
        new BoardPoint(2, -1),
        new BoardPoint(-2, -1),
    };

    private static readonly BoardPoint[] kingMoves =
    {
        new BoardPoint(0, 1),
        new BoardPoint(1, 1),
        new BoardPoint(1, 0),
        new BoardPoint(1, -1),
        new BoardPoint(0, -1),
        new BoardPoint(-1, -1),
        new BoardPoint(-1, 0),
        new BoardPoint(-1, 1),
    };

    public static List<BoardPoint> GetAvailableMoves(BoardPoint originalPoint, ChessType type, ChessColor color)
    {
        var result = new List<BoardPoint>();
        // An off-board start gives an empty list, but a type outside the six cases gives null.
        if (!originalPoint.IsReal)
        {
            return result;
        }

        switch (type)
        {
            case ChessType.Pawn:
                GetAvailableMovesForPawn(originalPoint, color, result);
                break;
            case ChessType.Knight:
                GetAvailableMovesForKnight(originalPoint, color, result);
                break;
            case ChessType.Bishop:
                GetAvailableMovesForBishop(originalPoint, color, result);
                break;
            case ChessType.Rook:
                GetAvailableMovesForRook(originalPoint, color, result);
                break;
            case ChessType.Queen:
                GetAvailableMovesForQueen(originalPoint, color, result);
                break;
            case ChessType.King:
                GetAvailableMovesForKing(originalPoint, color, result);
                break;
            default:
                return null;
        }

        return result;
    }

    private static void GetAvailableMovesForPawn(BoardPoint originalPoint, ChessColor color,
        List<BoardPoint> result)
    {
        BoardPoint[] points = new BoardPoint[pawnMoves.Length];
        for (var i = 0; i < pawnMoves.Length; ++i)
        {
            if (color == ChessColor.White)
            {
                // Black mirrors White by subtracting: a black pawn at (4, 6) gets (4, 5), (4, 4),
                // (3, 5) and (5, 5).
                points[i] = originalPoint + pawnMoves[i];
            }
            else
            {
                points[i] = originalPoint - pawnMoves[i];
            }
        }

        // The two-step check sits inside this one, so a blocked first square also blocks the
        // second.
        if (points[0].IsReal && points[0].IsEmpty)
        {
            result.Add(points[0]);
            // Y 1 for White and Y 6 for Black count as the starting rows.
            var isPawnAtStartingPoint =
                (color == ChessColor.White && originalPoint.Y == 1) ||
                (color == ChessColor.Black && originalPoint.Y == 6);
            if (isPawnAtStartingPoint && points[1].IsReal && points[1].IsEmpty)
            {
                result.Add(points[1]);
            }
        }

        // Diagonals are added only as captures: the square must hold a piece whose colour is not
        // the pawn's.
        if (points[2].IsReal && !points[2].IsEmpty && Board.GetPieceColorOnBoard(points[2]) != color)
        {
            result.Add(points[2]);
        }

        if (points[3].IsReal && !points[3].IsEmpty && Board.GetPieceColorOnBoard(points[3]) != color)
        {
            result.Add(points[3]);
        }
    }

    private static void GetAvailableMovesForKnight(BoardPoint originalPoint, ChessColor color,
        List<BoardPoint> result)
    {
        for (var i = 0; i < knightMoves.Length; ++i)
        {
            var newPoint = originalPoint + knightMoves[i];
            if (newPoint.IsReal)
            {
                // Empty squares and squares holding another colour are both allowed; off-board
                // offsets drop out, so a knight at (0, 0) keeps only (1, 2) and (2, 1).
                if (newPoint.IsEmpty || Board.GetPieceColorOnBoard(newPoint) != color)
                {
                    result.Add(newPoint);
                }
            }
        }
    }

    private static void GetAvailableMovesForBishop(BoardPoint originalPoint, ChessColor color,
        List<BoardPoint> result)
    {
        GetDiagonalMoves(originalPoint, color, true, true, result);
        GetDiagonalMoves(originalPoint, color, true, false, result);
        GetDiagonalMoves(originalPoint, color, false, true, result);
        GetDiagonalMoves(originalPoint, color, false, false, result);
    }

    private static void GetAvailableMovesForRook(BoardPoint originalPoint, ChessColor color,
        List<BoardPoint> result)
    {
        GetVerticalMoves(originalPoint, color, true, result);
        GetVerticalMoves(originalPoint, color, false, result);
        GetHorizontalMoves(originalPoint, color, true, result);
        GetHorizontalMoves(originalPoint, color, false, result);
    }

    private static void GetAvailableMovesForQueen(BoardPoint originalPoint, ChessColor color,
        List<BoardPoint> result)
    {
        // Diagonal rays change both coordinates and straight rays only one, so the two sets never
        // share a square.
        GetAvailableMovesForBishop(originalPoint, color, result);
        GetAvailableMovesForRook(originalPoint, color, result);
    }

    private static void GetAvailableMovesForKing(BoardPoint originalPoint, ChessColor color,
        List<BoardPoint> result)
    {
        for (var i = 0; i < kingMoves.Length; ++i)
        {
            var newPoint = originalPoint + kingMoves[i];
            if (newPoint.IsReal)
            {
                if (newPoint.IsEmpty || Board.GetPieceColorOnBoard(newPoint) != color)
                {
                    result.Add(newPoint);
                }
            }
        }
    }

    private static void GetVerticalMoves(BoardPoint originalPoint, ChessColor color, bool up,
        List<BoardPoint> result)
    {
        // Walks outward from the next row to the edge; on an empty board a rook at (0, 0) gets 7
        // squares up plus 7 to the right, 14 in all.
        for (var i = up ? originalPoint.Y + 1 : originalPoint.Y - 1;
            i >= 0 && i < Board.SIZE;
            i = up ? i + 1 : i - 1)
        {
            var nextPoint = new BoardPoint(originalPoint.X, i);

            // The first occupied square ends the ray and is listed only when its colour differs,
            // so a friendly piece blocks without being listed.
            if (!nextPoint.IsEmpty)
            {
                if (Board.GetPieceColorOnBoard(nextPoint) != color)
                {
                    result.Add(nextPoint);
                }

                break;
            }

            result.Add(nextPoint);
        }
    }

    private static void GetHorizontalMoves(BoardPoint originalPoint, ChessColor color, bool right,
        List<BoardPoint> result)
    {
        for (var i = right ? originalPoint.X + 1 : originalPoint.X - 1;
            i >= 0 && i < Board.SIZE;
            i = right ? i + 1 : i - 1)
        {
            var nextPoint = new BoardPoint(i, originalPoint.Y);
            if (!nextPoint.IsEmpty)
            {
                if (Board.GetPieceColorOnBoard(nextPoint) != color)
                {
                    result.Add(nextPoint);
                }

                break;
            }

            result.Add(nextPoint);
        }
    }

    private static void GetDiagonalMoves(BoardPoint originalPoint, ChessColor color, bool up,
        bool right, List<BoardPoint> result)
    {
        // X and Y both step each round and the condition checks both, so the ray stops at
        // whichever edge comes first; from (2, 5) up-right it yields (3, 6) and (4, 7), then Y = 8
        // stops it.
        var x = right ? originalPoint.X + 1 : originalPoint.X - 1;
        for (var y = up ? originalPoint.Y + 1 : originalPoint.Y - 1;
            x >= 0 && x < Board.SIZE && y >= 0 && y < Board.SIZE;
            y = up ? y + 1 : y - 1)
        {
            var nextPoint = new BoardPoint(x, y);

            if (!nextPoint.IsEmpty)
            {
                if (Board.GetPieceColorOnBoard(nextPoint) != color)
                {
                    result.Add(nextPoint);
                }

                break;
            }

            result.Add(nextPoint);

            // X advances only after an empty square, since an occupied one leaves the loop through
            // break.
            x = right ? x + 1 : x - 1;
        }
    }
}
