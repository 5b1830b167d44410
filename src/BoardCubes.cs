/*
 * Holds one skin's cube transforms, indexed like Board's table by X * 8 + Y, and serves their
 * world centres and resting positions. Awake records each cube's starting local position and
 * collider, and OnDisable puts every cube back there.
 */
using UnityEngine;

public class BoardCubes : MonoBehaviour
{
    [SerializeField] private Transform[] cubes;

    private BoxCollider[] cubeColliders;
    private Vector3[] startPositions;
    
    public Renderer BoardRenderer { get; private set; }

    private void Awake()
    {
        startPositions = new Vector3[cubes.Length];
        cubeColliders = new BoxCollider[cubes.Length];
        BoardRenderer = GetComponentInChildren<SkinnedMeshRenderer>();

        for (var i = 0; i < cubes.Length; i++)
        {
            // Captured once; lift and lower animations use these as their fixed base.
            startPositions[i] = cubes[i].localPosition;
            cubeColliders[i] = cubes[i].GetComponent<BoxCollider>();
        }
    }

    private void OnDisable()
    {
        for (var i = 0; i < cubes.Length; i++)
        {
            // Any cube left raised by an unfinished animation is reset when the board is disabled.
            cubes[i].localPosition = startPositions[i];
        }
    }

    public Vector3 GetCubeCenter(BoardPoint point)
    {
        var cubeCollider = cubeColliders[PointToIndex(point)];
        // The collider centre is in cube space, so it is transformed to world space and follows a
        // lifted cube.
        return cubeCollider.transform.TransformPoint(cubeCollider.center);
    }

    public Transform GetCube(BoardPoint point)
    {
        return GetCube(PointToIndex(point));
    }

    public Transform GetCube(int index)
    {
        return cubes[index];
    }

    public Vector3 GetStartPosition(BoardPoint point)
    {
        return GetStartPosition(PointToIndex(point));
    }

    public Vector3 GetStartPosition(int index)
    {
        return startPositions[index];
    }

    private int PointToIndex(BoardPoint point)
    {
        return point.X * Board.SIZE + point.Y;
    }
}
