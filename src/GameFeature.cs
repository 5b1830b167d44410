/*
 * Optional gameplay features; ZeroGravity is the only member, with value 0.
 */
using UnityEngine;

public enum GameFeature { ZeroGravity}
