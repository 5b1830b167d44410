/*
 * Estimates how fast a transform moves by sampling its position once per fixed time window.
 * GetSpeedLevel maps the last estimate onto an IntensityLevel through ascending bounds. TrackSpeed
 * must be called every frame with the frame time.
 */
using UnityEngine;

public class SpeedTracker
{
    public float Speed { get; private set; }

    private readonly Transform transform;
    private float time;
    private readonly float trackingTime;
    private readonly float speedMultiplier;
    private Vector3 startPosition;
    private float sqrDistance;

    public SpeedTracker(Transform transform, float time = 0.03f)
    {
        this.transform = transform;
        startPosition = transform.position;
        // With the default 0.03 s window the multiplier is 300.
        speedMultiplier = time * 10000;
        trackingTime = time;
    }

    /// <summary>
    /// Speed is the squared distance covered in the last full window times the multiplier, not
    /// distance per second. Moving 0.01 in a 0.03 s window gives 0.0001 * 300 = 0.03. Between
    /// windows the previous value stays.
    /// </summary>
    public void TrackSpeed(float dt)
    {
        time += dt;
        if (time >= trackingTime)
        {
            sqrDistance = (transform.position - startPosition).sqrMagnitude;
            Speed = sqrDistance * speedMultiplier;
            startPosition = transform.position;
            time = 0f;
        }
    }

    /// <summary>
    /// Needs one bound fewer than there are levels and returns the level with the value i of the
    /// first bound above Speed. With the defaults, a Speed of 0.03 gives 1, since 0.02 ≤ 0.03 &lt;
    /// 0.5. Speeds at or above every bound give Heavy, and a wrong bound count gives Medium.
    /// </summary>
    public IntensityLevel GetSpeedLevel(params float[] bounds)
    {
        if (bounds.Length == 0)
        {
            bounds = new float[] { 0.02f, 0.5f, 3.5f };
        }

        if (bounds.Length != System.Enum.GetNames(typeof(IntensityLevel)).Length - 1)
        {
            Debug.LogError("Wrong bounds length");
            return IntensityLevel.Medium;
        }

        for (var i = 0; i < bounds.Length; i++)
        {
            if (Speed < bounds[i])
            {
                return (IntensityLevel)i;
            }
        }

        return IntensityLevel.Heavy;
    }
}
