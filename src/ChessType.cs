/// <summary>
/// Piece colors and piece types. None is fixed at 5, not 2, so integer casts skip 2 to 4.
/// </summary>
public enum ChessColor {White, Black, None = 5}

public enum ChessType { King, Queen, Rook, Bishop, Knight, Pawn}
