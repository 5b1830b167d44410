/*
 * Raises CollisionEvent with true when a physics contact starts on this object and false when it
 * ends.
 */
using System;
using UnityEngine;

public class BookCollider : MonoBehaviour
{
    public event Action<bool> CollisionEvent;

    private void OnCollisionEnter(Collision other) => CollisionEvent.SafeInvoke(true);
    private void OnCollisionExit(Collision other) => CollisionEvent.SafeInvoke(false);
}
