/*
 * Links a transform to its reference points for vertical and horizontal layouts.
 */
using UnityEngine;

[System.Serializable]
public struct ElementAlignment
{
    public Transform transform;
    public Transform verticalPoint;
    public Transform horizontalPoint;
}
