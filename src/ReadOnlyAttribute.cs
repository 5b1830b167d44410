/*
 * Marker attribute with no data, used to flag fields in the Unity Inspector.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute
{

}
