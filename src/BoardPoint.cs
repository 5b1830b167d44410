using UnityEngine;

/// <summary>
/// A square in integer board coordinates: X is the file, Y the rank, (0, 0) to (7, 7) on the board.
/// Points off the board are valid values too (sums of moves, squares beside the board), they are
/// just not real. Two points are equal when their coordinates are.
/// </summary>
public class BoardPoint
{
    /// <summary>
    /// The point of a piece that is not at board height (lifted, dropped below the table).
    /// </summary>
    public static readonly BoardPoint UNREAL_POINT = new BoardPoint(-1, -1);

    public int X { get; private set; }
    public int Y { get; private set; }

    public bool IsReal
    {
        get { return X >= 0 && X < Board.SIZE && Y >= 0 && Y < Board.SIZE; }
    }

    /// <summary>
    /// No piece is registered on this square in Board; points off the board are always empty.
    /// </summary>
    public bool IsEmpty
    {
        get { return Board.GetPieceOnBoard(this) == null; }
    }

    public BoardPoint(int x, int y)
    {
        X = x;
        Y = y;
    }

    /// <summary>
    /// The inverse of ToVector: x and y are rounded to the nearest integers.
    /// </summary>
    public BoardPoint(Vector2 vector)
        : this(Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y))
    {
    }

    public Vector2 ToVector()
    {
        return new Vector2(X, Y);
    }

    /// <summary>
    /// Number of king steps between the two points, so 0..7 for two squares of the board.
    /// </summary>
    public int DistanceTo(BoardPoint other)
    {
        return Mathf.Max(Mathf.Abs(X - other.X), Mathf.Abs(Y - other.Y));
    }

    public static BoardPoint operator +(BoardPoint a, BoardPoint b)
    {
        return new BoardPoint(a.X + b.X, a.Y + b.Y);
    }

    public static BoardPoint operator -(BoardPoint a, BoardPoint b)
    {
        return new BoardPoint(a.X - b.X, a.Y - b.Y);
    }

    public static BoardPoint operator *(BoardPoint point, int multiplier)
    {
        return new BoardPoint(point.X * multiplier, point.Y * multiplier);
    }

    public override bool Equals(object obj)
    {
        BoardPoint other = obj as BoardPoint;
        return other != null && other.X == X && other.Y == Y;
    }

    public override int GetHashCode()
    {
        return X * Board.SIZE + Y;
    }
}
