/*
 * Each frame, keeps this object 0.3 units below its parent, but never below world y = 0.12.
 */
using UnityEngine;

public class MagicGrabberLight: MonoBehaviour
{
    private Vector3 position;
    private Vector3 offset;

    private void Start()
    {
        offset = Vector3.down * 0.3f;
    }

    private void Update()
    {
        position = transform.parent.position + offset;

        if(position.y < .12f)
        {
            position.y = .12f;
        }

        transform.position = position;
    }
}
