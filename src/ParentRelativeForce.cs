/*
 * Pushes the attached Rigidbody every physics step with a force vector that is given in the root
 * object's rotated frame rather than in world axes.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class ParentRelativeForce : MonoBehaviour
{
    public static readonly Vector3 ZERO_FORCE = new Vector3(0, -0.0001f, 0);
    public static readonly Vector3 DEFAULT_FORCE = new Vector3(0, -4, 0);

    public Vector3 force;

    private Rigidbody rigidbody;

	private void Awake()
	{
        rigidbody = GetComponent<Rigidbody>();
    }

	private void FixedUpdate()
	{
        // Rotating by the root's rotation makes the force turn along with the whole hierarchy.
        rigidbody.AddForce(transform.root.rotation * force);
	}

}
