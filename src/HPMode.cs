/*
 * Makes a mode that puts only some pieces on the board. Its lazily created single instance walks
 * every piece controller and looks up that piece's square in a fixed table. Pieces with a square
 * become active with that square as their start position. Pieces without one lose their current
 * point and become inactive. Every piece is then reset.
 */
using Scripts.Extensions;
using UnityEngine;

public class HPMode : GameMode
{
    private static GameMode instance;

    /// <summary>
    /// The table is indexed by chessUID and has 32 entries, and a null entry takes that piece out
    /// of the mode. For example, UID 2 maps to square (0, 2), while UID 1 has no square.
    /// </summary>
    private readonly BoardPoint[] piecesPositions = new BoardPoint[] {
        new BoardPoint(7, 7), null, new BoardPoint(0, 2), new BoardPoint(2, 5),
        new BoardPoint(0, 4),new BoardPoint(6, 4), new BoardPoint(2, 4),
        new BoardPoint(5, 7), new BoardPoint(6, 6), new BoardPoint(7, 6), new BoardPoint(1, 6),
        new BoardPoint(3, 2), null, null, null, null, new BoardPoint(6, 0),
        new BoardPoint(3, 0), null, null, new BoardPoint(7, 3), new BoardPoint(2, 6),
        new BoardPoint(1, 0), new BoardPoint(4, 6), new BoardPoint(7, 1), new BoardPoint(1, 5),
        new BoardPoint(4, 4), null, null, null, null, null
    };

    public static GameMode Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new HPMode();
            }
            return instance;
        }
    }
    
    private HPMode() : base(GameModeType.HP)
    {

    }

	public override void Enable()
	{
        base.Enable();

        foreach (var controller in ChessPiecesHolder.Instance.Controllers.Values)
        {
            // Each chessUID must be between 0 and 31, or this lookup throws.
            if (piecesPositions[controller.chessUID] == null)
            {
                //Recomended call
                controller.RemoveCurrentPoint();
                controller.ActiveInCurrentMode = false;
            }
            else
            {
                controller.ActiveInCurrentMode = true;
                // The square's centred world position keeps the piece's current height and is then
                // converted into the holder's local space.
                controller.ModeDefaultPosition = 
                    ChessPiecesHolder.Instance.transform.InverseTransformPoint(
                        Board.BoardToWorldPositionCentered(piecesPositions[controller.chessUID]).SetY(controller.transform.position.y));
            }

            //Recomended call
            controller.ResetPiece();
        }
    }

	public override void Disable()
	{
        base.Disable();
    }
}
