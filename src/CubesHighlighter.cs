/*
 * Animates board cubes to show where a held piece can go: target squares are grouped by distance
 * from the starting square and raised ring by ring, the starting square last and slowest, then
 * lowered when the piece is released. Each active highlight is stored per piece GameObject with
 * the coroutines it started, so ending it stops its lifts. A square shared with another piece's
 * highlight is not raised or lowered again by this one. With ZeroGravity on, pieces on moving
 * cubes get default force while the cube moves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A struct, but copies share the same points array and coroutine list, so coroutines added through
/// a copy show up in the entry stored in the list.
/// </summary>
public struct ActiveHighlight
{
    public GameObject piece;
    public BoardPoint[][] points;
    public List<Coroutine> relatedCoroutines;

    public ActiveHighlight(GameObject chessPiece, BoardPoint[][] boardPoints)
    {
        this.piece = chessPiece;
        this.points = boardPoints;
        this.relatedCoroutines = new List<Coroutine>();
    }
}

public class CubesHighlighter : MonoBehaviour
{
    [SerializeField] private float defaultUpDuration;
    [SerializeField] private float defaultDownDuration;

    [SerializeField] private Vector3 defaultOffset;

    private List<ActiveHighlight> activeHighlights;

    private void Awake()
    {
        activeHighlights = new List<ActiveHighlight>();
    }

    public void StartNewHighlighting(GameObject piece, BoardPoint lastPoint, BoardPoint[] availablePoints)
    {
        // Bucket 0 holds lastPoint itself, which LiftCubes raises last.
        BoardPoint[][] sorted = SortByDistanceToTarget(availablePoints, lastPoint, true);

        var newHighlight = new ActiveHighlight(piece, sorted);
        activeHighlights.Add(newHighlight);
        newHighlight.relatedCoroutines.Add(StartCoroutine(LiftCubes(newHighlight, sorted)));
    }

    public void EndHighlighting(GameObject piece)
    {
        int index = activeHighlights.FindIndex(x => x.piece == piece);
        if (index >= 0)
        {
            // Lowering starts from each cube's current position, so a cube stopped halfway goes
            // down from there; this entry is still listed during the call but is skipped by the
            // piece match.
            StartCoroutine(LowerCubes(activeHighlights[index], activeHighlights[index].points));
            foreach (var coroutine in activeHighlights[index].relatedCoroutines)
                this.SafeStopCoroutine(coroutine);
            activeHighlights.RemoveAt(index);
        }

        if (Singleton<GameModesController>.Instance.featureStatuses[GameFeature.ZeroGravity])
        {
            StartCoroutine(PushPieceToBoard(piece));
        }
    }

    /// <summary>
    /// Only a piece touching the board is pushed: it gets default force for half a second, then
    /// zero force again unless ZeroGravity was switched off meanwhile.
    /// </summary>
    private IEnumerator PushPieceToBoard(GameObject piece)
    {
        var controller = piece.GetComponent<ChessPiece>();
        if (!controller.InContactWithBoard)
            yield break;
        
        controller.GravityForce.force = ParentRelativeForce.DEFAULT_FORCE;
        yield return new WaitForSeconds(.5f);
        if (Singleton<GameModesController>.Instance.featureStatuses[GameFeature.ZeroGravity])
        {
            controller.GravityForce.force = ParentRelativeForce.ZERO_FORCE;
        }
    }

    /// <summary>
    /// Buckets by DistanceTo, so every distance must be 0..7 or indexing fails; e.g. the target
    /// goes to bucket 0 and a point at distance 2 to bucket 2, and the result always has 8 arrays,
    /// some possibly empty.
    /// </summary>
    private BoardPoint[][] SortByDistanceToTarget(BoardPoint[] source, BoardPoint target, bool includeTarget)
    {
        var sorted = new List<BoardPoint>[Board.SIZE];
        for (var i = 0; i < sorted.Length; ++i)
        {
            sorted[i] = new List<BoardPoint>();
        }

        if (includeTarget)
        {
            sorted[0].Add(target);
        }

        for (var i = 0; i < source.Length; ++i)
        {
            var distance = source[i].DistanceTo(target);
            sorted[distance].Add(source[i]);
        }

        var result = new BoardPoint[Board.SIZE][];
        for (var i = 0; i < result.Length; ++i)
        {
            result[i] = sorted[i].ToArray();
        }

        return result;
    }

    private IEnumerator LiftCubes(ActiveHighlight highlight, BoardPoint[][] points)
    {
        var cubes = GetCurrentCubes();

        // Starts at ring 1, each ring half an up-duration after the last so the rise spreads
        // outward; i and j line up with cubesInfo because GetCubeInfoFromPoints keeps order.
        for (var i = 1; i < points.Length; ++i)
        {
            CubeInfo[] cubesInfo = GetCubeInfoFromPoints(points[i], cubes);
            if (cubesInfo.Length == 0) continue;
            for (var j = 0; j < cubesInfo.Length; j++)
            {
                // Squares claimed by another piece's highlight are left alone so they are not
                // raised twice.
                if(OtherHighlightsContains(highlight, points[i][j]))
                    continue;
                highlight.relatedCoroutines.Add(LiftCube(cubesInfo[j]));
                StartCoroutine(PlayLiftSoundDelayed(defaultUpDuration * 0.9f, cubesInfo[j].transform));
            }
            yield return new WaitForSeconds(defaultUpDuration / 2f);
        }

        var targetCubes = GetCubeInfoFromPoints(points[0], cubes);
        // targetCubes[0] is lastPoint from bucket 0; it rises over 3.2 times the duration, and its
        // sound plays at 90% of that longer time.
        highlight.relatedCoroutines.Add(LiftCube(targetCubes[0], durationMultiplier: 3.2f));
        StartCoroutine(PlayLiftSoundDelayed(defaultUpDuration * 3.2f * 0.9f, targetCubes[0].transform));
    }

    private IEnumerator PlayLiftSoundDelayed(float time, Transform tr)
    {
        yield return new WaitForSeconds(time);
        Singleton<SoundManager>.Instance.PlaySound(SoundType.SquareLift, tr, IntensityLevel.Medium);
    }

    private Coroutine LiftCube(CubeInfo cube, float offsetMultiplier = 1f, float durationMultiplier = 1f)
    {
        // Dividing by the parent's Y scale keeps the visible rise equal to defaultOffset whatever
        // the board's scale.
        var targetOffset = defaultOffset / cube.transform.parent.localScale.y;
        return StartCoroutine(MoveCube(cube, cube.startPosition, cube.startPosition + (targetOffset * offsetMultiplier),
            defaultUpDuration * durationMultiplier));
    }

    private IEnumerator LowerCubes(ActiveHighlight highlight, BoardPoint[][] points)
    {
        var cubes = GetCurrentCubes();

        // Starts at bucket 0, so the starting square drops together with all others at once rather
        // than ring by ring.
        for (var i = 0; i < points.Length; ++i)
        {
            CubeInfo[] cubesInfo = GetCubeInfoFromPoints(points[i], cubes);
            for (var j = 0; j < cubesInfo.Length; j++)
            {
                if(OtherHighlightsContains(highlight, points[i][j]))
                    continue;
                LowerCube(cubesInfo[j]);
            }
        }

        yield return new WaitForSeconds(defaultDownDuration);
    }

    private Coroutine LowerCube(CubeInfo cube)
    {
        return StartCoroutine(MoveCube(cube, cube.transform.localPosition, cube.startPosition, defaultDownDuration));
    }

    private IEnumerator MoveCube(CubeInfo cube, Vector3 start, Vector3 end, float duration)
    {
        // A piece standing on the cube gets default force for the length of the move and zero
        // force afterwards.
        if (Singleton<GameModesController>.Instance.featureStatuses[GameFeature.ZeroGravity] &&
            cube.piece != null)
        {
            cube.piece.GravityForce.force = ParentRelativeForce.DEFAULT_FORCE;
        }

        var time = 0f;
        while (time < duration)
        {
            time += Time.deltaTime;
            // Lerp clamps time / duration at 1, so the last frame lands exactly on end; a duration
            // of zero or less skips the loop and leaves the cube in place.
            cube.transform.localPosition = Vector3.Lerp(start, end, time / duration);
            yield return new WaitForEndOfFrame();
        }

        if (Singleton<GameModesController>.Instance.featureStatuses[GameFeature.ZeroGravity] &&
            cube.piece != null)
        {
            cube.piece.GravityForce.force = ParentRelativeForce.ZERO_FORCE;
        }
    }

    private CubeInfo[] GetCubeInfoFromPoints(BoardPoint[] points, BoardCubes cubes)
    {
        var result = new CubeInfo[points.Length];
        for (var i = 0; i < points.Length; i++)
        {
            result[i] = new CubeInfo(cubes.GetCube(points[i]), cubes.GetStartPosition(points[i]),
                Board.GetPieceOnBoard(points[i]));
        }

        return result;
    }

    /// <summary>
    /// Matches entries by piece, so every entry of the ignored piece is skipped, and checks point
    /// equality across all buckets of the rest.
    /// </summary>
    private bool OtherHighlightsContains(ActiveHighlight ignoreHighlight, BoardPoint targetPoint)
    {
        foreach (var highlight in activeHighlights)
        {
            if(highlight.piece == ignoreHighlight.piece)
                continue;
            foreach (var element in highlight.points)
            {
                foreach (var point in element)
                {
                    if (targetPoint.Equals(point))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private BoardCubes GetCurrentCubes()
    {
        return SkinnableBoard.Instance.GetCurrentBoard();
    }
}
