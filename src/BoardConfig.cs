/*
 * Fixed measures of the board grid in world units.
 */
using UnityEngine;

public static class BoardConfig
{
    /// <summary>
    /// Squares are 0.183 apart in world units. Board.WorldToBoardPoint adds PIVOT in square units,
    /// half a square on each axis (y holds z), so each square reads back from anywhere between its
    /// borders, measured from the board's centre.
    /// </summary>
    public static readonly Vector2 PIVOT = new Vector2(-0.5f, -0.5f);
}
