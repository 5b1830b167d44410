/*
 * Pawn-only game mode, reached through a lazily created singleton. Enable keeps pieces that have a
 * PawnMode, takes all others off the board and resets each one. The per-side promotion counters
 * are serialized and restored through GetModeInfo and SetModeInfo.
 */
using System.Collections.Generic;
using UnityEngine;

public class PawnMode : GameMode {
    /// <summary>
    /// Order in which promoted pawns are assigned types; repeated entries let the same type come up
    /// twice.
    /// </summary>
    public static readonly ChessType[] TYPES_ORDER = { ChessType.Queen, ChessType.Bishop, ChessType.Bishop, ChessType.Knight, ChessType.Knight, ChessType.Rook, ChessType.Rook };
    /// <summary>
    /// One counter per side, zeroed on every Enable.
    /// </summary>
    public static readonly int[] nextTransformationTypeIndex = new int[2];

    private static GameMode instance;
    private PawnMode() : base(GameModeType.Pawns) { }

    public static GameMode Instance {
        get {
            if (instance == null)
                instance = new PawnMode();
            return instance;
        }
    }

    public override void Enable() {
        base.Enable();
        nextTransformationTypeIndex[0] = 0;
        nextTransformationTypeIndex[1] = 0;
        foreach (ChessPiece controller in ChessPiecesHolder.Instance.Controllers.Values) {
            controller.ModeDefaultPosition = controller.DefaultPosition;
            if (controller.PawnMode != null)
                controller.ActiveInCurrentMode = true;
            else {
                // The piece leaves its board point before being marked inactive.
                controller.RemoveCurrentPoint();
                controller.ActiveInCurrentMode = false;
            }
            controller.ResetPiece();
        }
    }

    public override void Disable() {
        base.Disable();
    }

    public override byte[] GetModeInfo() {
        return NetworkCalls.NetworkSerialize(nextTransformationTypeIndex);
    }

    public override void SetModeInfo(byte[] info) {
        // Copies into the existing readonly array; an incoming array longer than two elements
        // makes CopyTo throw.
        NetworkCalls.NetworkDeserialize<int[]>(info).CopyTo(nextTransformationTypeIndex, 0);
    }
}
