using UnityEngine;

/// <summary>
/// One segment of the robotic arm. While active it keeps its object the given distance from its
/// target and turned towards it every frame, so the segments follow one another out to the
/// screen; while inactive it stays where it is put.
/// </summary>
public class FollowArmTarget : MonoBehaviour
{
    [SerializeField]
    private Transform target;

    [SerializeField]
    private float distance;

    public bool IsActive { get; set; }

    public void SetTarget(Transform target, float distance)
    {
        this.target = target;
        this.distance = distance;
    }

    /// <summary>
    /// Runs after the targets have moved this frame.
    /// </summary>
    private void LateUpdate()
    {
        if (!IsActive || target == null)
        {
            return;
        }

        // Keeps the segment on its current line to the target, or behind the target when both
        // stand on the same spot.
        Vector3 fromTarget = transform.position - target.position;
        if (fromTarget.sqrMagnitude < Mathf.Epsilon)
        {
            fromTarget = -target.forward;
        }

        transform.position = target.position + fromTarget.normalized * distance;
        transform.LookAt(target);
    }
}
