/*
 * Makes the standard chess mode. One shared instance sets every piece controller's mode start
 * position to its default square, marks it active and resets it onto that square.
 */
using UnityEngine;

public class ClassicMode : GameMode
{
    private static GameMode instance;

    /// <summary>
    /// The instance is created lazily on first access and reused after that, so callers always get
    /// the same object.
    /// </summary>
    public static GameMode Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ClassicMode();
            }
            return instance;
        }
    }

    private ClassicMode() : base(GameModeType.Classic)
    {

    }

	public override void Enable()
	{
        base.Enable();

        foreach(var controller in ChessPiecesHolder.Instance.Controllers.Values)
        {
            // The mode position is assigned before ResetPiece because the reset places the piece
            // from this value.
            controller.ModeDefaultPosition = controller.DefaultPosition;
            controller.ActiveInCurrentMode = true;
            controller.ResetPiece();
        }
    }

	public override void Disable()
	{
        base.Disable();
    }
}
