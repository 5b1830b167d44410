/*
 * Each frame, measures the signed horizontal angle between the main camera's forward direction and
 * this object's forward direction. It then snaps every element to its vertical or horizontal
 * anchor point, and horizontal layouts add a 90° or -90° roll about Z depending on the camera's
 * side. Elements are moved only when the chosen alignment differs from the current one.
 */
using UnityEngine;

public class SettingsAlignment : MonoBehaviour
{
    private static readonly Quaternion LEFT_ROTATION = Quaternion.Euler(0f, 0f, 90f);
    private static readonly Quaternion RIGHT_ROTATION = Quaternion.Euler(0f, 0f, -90f);

    [SerializeField]
    private ElementAlignment[] elements;

    private Camera camera;
    private AlignmentOption currentAlignment;

    private void Awake()
    {
        camera = Camera.main;
        // hard skips the unchanged check, so elements are placed once at startup whatever value
        // currentAlignment starts with.
        SetAlignment(AlignmentOption.Vertical, hard: true);
    }

    private void Update()
    {
        var viewAngle = GetViewAngle();
        var absAngle = Mathf.Abs(viewAngle);

        // Example: viewAngle 100 gives abs 100, which is inside 45..135 and positive, so
        // HorizontalRight; 150 or -20 both stay Vertical.
        if (absAngle < 45f || absAngle > 135f)
            SetAlignment(AlignmentOption.Vertical);
        else if (viewAngle > 0f)
            SetAlignment(AlignmentOption.HorizontalRight);
        else
            SetAlignment(AlignmentOption.HorizontalLeft);
    }

    private void SetAlignment(AlignmentOption newAlignment, bool hard = false)
    {
        if (currentAlignment == newAlignment && !hard)
            return;

        currentAlignment = newAlignment;

        switch (currentAlignment)
        {
            case AlignmentOption.Vertical:
                SetVerticalAlignment();
                break;
            case AlignmentOption.HorizontalLeft:
                SetHorizontalAlignment(LEFT_ROTATION);
                break;
            case AlignmentOption.HorizontalRight:
                SetHorizontalAlignment(RIGHT_ROTATION);
                break;
        }
    }

    private void SetVerticalAlignment()
    {
        foreach (var element in elements)
        {
            element.transform.position = element.verticalPoint.position;
            element.transform.rotation = element.verticalPoint.rotation;
        }
    }

    private void SetHorizontalAlignment(Quaternion rotation)
    {
        foreach (var element in elements)
        {
            element.transform.position = element.horizontalPoint.position;
            element.transform.rotation = element.horizontalPoint.rotation * rotation;
        }
    }

    private float GetViewAngle()
    {
        var cameraDirection = camera.transform.forward;
        // Zeroing y projects both directions onto the horizontal plane, so camera pitch doesn't
        // change the angle.
        cameraDirection.y = 0f;

        var rotatorDirection = transform.forward;
        rotatorDirection.y = 0f;

        var angle = Vector3.Angle(cameraDirection, rotatorDirection);
        // Vector3.Angle is unsigned (0..180), so the sign of the cross product's y picks the side,
        // giving a result from -180 to 180.
        return Vector3.Cross(cameraDirection, rotatorDirection).y > 0f ? angle : -angle;
    }
}
