/*
 * Decides when to retrigger the camera's one-shot autofocus, using the board, separated-settings
 * and manipulator markers as focus targets. It listens to the static TargetFound and TargetLost
 * events and keeps currentTargetIndex pointing at one visible target, or -1 when none is visible.
 * Each frame, Update picks a focus path from that index. With no target visible, a tap triggers
 * focus after manualFocusDelay, and otherwise focus is triggered every 3 seconds. With a target
 * visible, the distance to it is checked every autoFocusDelay, and focus is triggered only when
 * that distance has changed enough.
 */
using System.Collections.Generic;

using UnityEngine;

using Vuforia;

public class FocusHelper : MonoBehaviour
{
    [SerializeField] private GameObject markersParent = null;
    [SerializeField] private float manualFocusDelay;
    [SerializeField] private float autoFocusDelay;
    /// <summary>
    /// Squared once in Awake, then compared with the change in squared camera-to-target distance.
    /// </summary>
    [SerializeField] private float minFocusDiff;

    private Transform cam;
    /// <summary>
    /// Index into targets. It is -1 when no listed target is visible.
    /// </summary>
    private int currentTargetIndex = -1;
    /// <summary>
    /// List order is the priority: chessboard handlers first, then separated settings, then
    /// manipulators.
    /// </summary>
    private List<TrackableEventBehaviour> targets;
    private float lastSqrFocusDistance = 0;
    private float lastAutoFocusTime;
    private float lastManualFocusTime = 0;


    private bool NoTargetVisible => currentTargetIndex == -1;

    private void Awake()
    {
        cam = Camera.main.transform;
        // Squares the threshold to match sqrMagnitude values, so 0.1 becomes 0.01.
        minFocusDiff *= minFocusDiff;

        TrackableEventBehaviour.TargetFound += OnTargetFound;
        TrackableEventBehaviour.TargetLost += OnTargetLost;

        // GetComponentsInChildren skips inactive objects here, so markers that are disabled at
        // Awake never become focus targets.
        FindActiveTargets();
    }

    private void FindActiveTargets()
    {
        targets = new();

        targets.AddRange(markersParent.GetComponentsInChildren<ChessboardTrackingHandler>());
        targets.AddRange(markersParent.GetComponentsInChildren<SeparatedSettingsTrackingHandler>());
        targets.AddRange(markersParent.GetComponentsInChildren<ManipulatorTrackingHandler>());
    }

    private void OnDestroy()
    {
        TrackableEventBehaviour.TargetFound -= OnTargetFound;
        TrackableEventBehaviour.TargetLost -= OnTargetLost;
    }

    private void Update()
    {
        if (NoTargetVisible)
        {
            // Only a tap that begins this frame counts, so holding a finger down does not repeat
            // manual focus.
            if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began)
            {
                if (Time.time - lastManualFocusTime >= manualFocusDelay)
                {
                    ManualFocus();
                }
            }
            else if (Time.time - lastAutoFocusTime >= 3f)
            {
                AutoFocus();
            }
        }
        else if (Time.time - lastAutoFocusTime >= autoFocusDelay)
        {
            AutoFocus();
        }
    }

    /// <summary>
    /// IsVisible is already true when this runs, because the base handler sets it before raising
    /// TargetFound. The loop stops at the first visible entry and adopts it only if it is the found
    /// target. A found target that ranks below an already visible one leaves the index unchanged.
    /// </summary>
    private void OnTargetFound(TrackableEventBehaviour target)
    {
        for (var i = 0; i < targets.Count; i++)
        {
            if (targets[i].IsVisible)
            {
                if (targets[i] == target)
                    currentTargetIndex = i;

                return;
            }
        }
    }

    /// <summary>
    /// Only losing the current target matters. The search continues after it, because entries
    /// ranked above it were not visible when it was chosen.
    /// </summary>
    private void OnTargetLost(TrackableEventBehaviour target)
    {
        if (NoTargetVisible || target != targets[currentTargetIndex])
            return;

        if (currentTargetIndex >= targets.Count)
        {
            currentTargetIndex = -1;
            return;
        }

        for (var i = currentTargetIndex + 1; i < targets.Count; i++)
        {
            if (targets[i].IsVisible)
            {
                currentTargetIndex = i;
                return;
            }
        }

        currentTargetIndex = -1;
    }

    private void ManualFocus()
    {
        // Also resets the auto-focus clock, so the 3-second idle refocus waits after a tap.
        lastManualFocusTime = lastAutoFocusTime = Time.time;

        CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO);
    }

    private void AutoFocus()
    {
        lastAutoFocusTime = Time.time;

        if (NoTargetVisible)
        {
            CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO);
            return;
        }

        var sqrFocusDistance = (cam.position - targets[currentTargetIndex].transform.position).sqrMagnitude;

        // Example: the last squared distance was 0.25 (0.5 m) and is now 0.36 (0.6 m). The change
        // of 0.11 is above 0.01, so focus is triggered and 0.36 becomes the new reference.
        if (Mathf.Abs(sqrFocusDistance - lastSqrFocusDistance) > minFocusDiff)
        {
            lastSqrFocusDistance = sqrFocusDistance;
            CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO);
        }
    }
}
