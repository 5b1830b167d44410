/*
 * Four ordered levels, from None at 0 to Heavy at 3.
 */
using UnityEngine;

public enum IntensityLevel {None, Light, Medium, Heavy}
