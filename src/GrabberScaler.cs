/*
 * On the local card only, this script resizes the grabber's BoxCollider while the grabber is above
 * settings. Height and depth grow with the squared camera distance, and the depth is shifted
 * forward. In every other case it restores the size and centre captured in Start.
 */
using UnityEngine;

public class GrabberScaler : MonoBehaviour
{
    [SerializeField] private PlayerCard card;

    private Transform cam;
    private BoxCollider grabber;

    private Vector3 defaultSize;
    private Vector3 defaultCenter;

    private Vector3 currentSize;
    private Vector3 currentCenter;

    private void Start()
    {
        if (!card.IsLocal)
        {
            // Remote cards remove this component at once, so Update never runs with grabber or cam
            // unset.
            Destroy(this);
            return;
        }

        grabber = GetComponent<BoxCollider>();
        cam = Camera.main.transform;

        defaultSize = grabber.size;
        defaultCenter = grabber.center;
    }

    private void Update()
    {
        if (card.Components.CardSync.IsVisibleForLocal && card.IsAboveSettings())
        {
            currentSize = defaultSize;
            currentCenter = defaultCenter;

            // 1.69 is 1.3 squared, so the ratio is 1 at 1.3 units from the camera; at 2 units it
            // is 4 / 1.69 ≈ 2.37, which the next clamp cuts to 2.0.
            float distance = (transform.position - cam.position).sqrMagnitude / 1.69f;

            currentSize.y = Mathf.Clamp(distance, 0.9f, 2.0f);

            float distanceZ = (transform.position - cam.position).sqrMagnitude / 1.69f * defaultSize.z;

            currentSize.z = Mathf.Clamp(distanceZ, defaultSize.z * 0.9f, defaultSize.z * 3.5f);

            // The centre z becomes half the extra depth, replacing the default z; for example, a
            // default depth of 1 stretched to 2 gives a centre z of 0.5.
            currentCenter.z = (currentSize.z - defaultSize.z) / 2.0f;

            grabber.size = currentSize;
            grabber.center = currentCenter;
        }
        else
        {
            grabber.size = defaultSize;
            grabber.center = defaultCenter;
        }
    }
}
