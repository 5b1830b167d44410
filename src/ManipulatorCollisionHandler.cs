/*
 * Raises the static SomethingHit event for trigger contacts, at most once per eventCallInterval
 * seconds (1 by default); contacts inside the interval are dropped.
 */
using UnityEngine;

public class ManipulatorCollisionHandler : MonoBehaviour
{
    public static event System.Action<Collider> SomethingHit;

    private float lastCallTime = -1;

    [SerializeField] private float eventCallInterval = 1;

    private void OnTriggerEnter(Collider other)
    {
        if (Time.time - lastCallTime > eventCallInterval)
        {
            lastCallTime = Time.time;

            SomethingHit.SafeInvoke(other);
        }
    }
}
