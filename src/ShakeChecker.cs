/*
 * Detects the card being shaken in place and then places the held piece with a push. Each frame
 * the coroutine sums squared movement steps and squared changes in device acceleration. When
 * checkInterval has passed, it tests those sums against the net displacement of that window. A
 * failed test starts a new window, and a pass fires once and ends the coroutine.
 */
using System;
using System.Collections;
using UnityEngine;

public class ShakeChecker : MonoBehaviour
{
    [SerializeField] private float checkInterval;
    [SerializeField] private float maxDistanceSqr;
    [SerializeField] private float maxDeviceAcceleration;
    [SerializeField] private float minTotalPathLengthSqr;
    [SerializeField] private float impulseMagnitude;
    [SerializeField] private float torqueMagnitude;
    
    private Coroutine shakeCardCheckCoroutine;

    public void StartCheckShaking()
    {
        shakeCardCheckCoroutine = StartCoroutine(CheckShaking());
    }

    public void StopCheckShaking()
    {
        this.SafeStopCoroutine(shakeCardCheckCoroutine);
    }

    private IEnumerator CheckShaking()
    {
        float lastDistanceCheckTime = Time.time;

        float totalPathLengthSqr = 0;
        float totalDeviceAccelerationSqr = 0;

        Vector3 startPosition = transform.position;
        Vector3 prevPosition = startPosition;

        Vector3 prevAcceleration = Input.acceleration;

        while (true)
        {
            if (!ChessboardTrackingHandler.Instance.IsVisible || BoardRevealer.InTransition || !ManipulatorTrackingHandler.Instance.IsVisible)
            {
                // While tracking is lost or the board is in transition, the reference points
                // follow the card so paused movement is not counted; the sums are kept.
                yield return new WaitForEndOfFrame();
                startPosition = transform.position;
                prevPosition = startPosition;
                prevAcceleration = Input.acceleration;
                continue;
            }

            Vector3 currentPosition = transform.position;
            Vector3 currentAcceleration = Input.acceleration;

            // Squared steps favour long moves: two 0.1 steps add 0.02, while one 0.2 step adds
            // 0.04.
            totalPathLengthSqr += (currentPosition - prevPosition).sqrMagnitude;
            totalDeviceAccelerationSqr += (currentAcceleration - prevAcceleration).sqrMagnitude;

            if (Time.time - lastDistanceCheckTime > checkInterval)
            {
                float distanceDifferenceSqr = (currentPosition - startPosition).sqrMagnitude;

                // A shake needs the card back near where the window started, with much summed
                // movement but little change in device acceleration.
                if (distanceDifferenceSqr < maxDistanceSqr 
                    && totalPathLengthSqr > minTotalPathLengthSqr
                    && totalDeviceAccelerationSqr < maxDeviceAcceleration)
                {
                    OnSuccessfulShake(currentPosition - startPosition);
                    break;
                }
                else
                {
                    // A failed window starts over from the current position with zeroed sums.
                    lastDistanceCheckTime = Time.time;
                    totalPathLengthSqr = 0f;
                    totalDeviceAccelerationSqr = 0f;
                    startPosition = currentPosition;
                }
            }
            
            prevPosition = currentPosition;
            prevAcceleration = currentAcceleration;

            yield return new WaitForEndOfFrame();
        }
    }

    private void OnSuccessfulShake(Vector3 moveVector)
    {
        Vector3 impulse = moveVector.normalized * impulseMagnitude;
        // The impulse follows the net displacement, scaled to impulseMagnitude. A random torque is
        // added only when the ZeroGravity feature is on.
        Vector3 torque = GameModesController.Instance.featureStatuses[GameFeature.ZeroGravity] ? UnityEngine.Random.onUnitSphere * torqueMagnitude : Vector3.zero;

        // Uses the name of the local card's current piece, so a piece must be held when the shake
        // fires.
        PlayerCard.Local.CallPlacePieceAndPush(PlayerCard.Local.CurrentPiece.name, impulse, torque);
    }
}
