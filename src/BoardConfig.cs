/*
 * Fixed measures of the board grid in world units.
 */
using UnityEngine;

public static class BoardConfig
{
    /// <summary>
    /// Squares are 0.183 apart in world units. PIVOT is the centre of square (0, 0) seen from the
    /// board's centre, three and a half squares along x and along z (y holds z), so
    /// Board.BoardToWorldPosition places each square's centre and Board.WorldToBoardPoint reads the
    /// same square back from it for all 64 squares.
    /// </summary>
    public static readonly Vector2 PIVOT = new Vector2(-3.5f * 0.183f, -3.5f * 0.183f);
}
