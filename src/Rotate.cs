/*
 * Spins its object about the y axis at 100 degrees per second, starting from its initial rotation.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    private Vector3 angle;

    // Use this for initialization
    void Start()
    {
        angle = transform.eulerAngles;
    }

    // Update is called once per frame
    void Update()
    {
        angle.y += Time.deltaTime * 100f;
        transform.eulerAngles = angle;
    }
}
