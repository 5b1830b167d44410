/// <summary>
/// Side of the board a clock switch place stands on. Bottom places belong to Black and show
/// Black's clock; every other side belongs to White.
/// </summary>
public enum BoardSide { Bottom, Top, Left, Right }
