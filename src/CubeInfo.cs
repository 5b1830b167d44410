using UnityEngine;

/// <summary>
/// One board cube to be raised or lowered: its transform, its resting local position and the piece
/// standing on it (null when the square is empty).
/// </summary>
public class CubeInfo
{
    public Transform transform;
    public Vector3 startPosition;
    public ChessPiece piece;

    public CubeInfo(Transform cube, Vector3 startPosition, ChessPiece piece)
    {
        this.transform = cube;
        this.startPosition = startPosition;
        this.piece = piece;
    }
}
