/*
 * Shows either the marker or the mask, never both; true activates the marker and hides the mask.
 */
using UnityEngine;

public class RemotePlayerCardView : MonoBehaviour
{
    [SerializeField] private GameObject marker;
    [SerializeField] private GameObject mask;

    public void SetMarkerVisibility(bool isVisible)
    {
        marker.SetActive(isVisible);
        mask.SetActive(!isVisible);
    }
}
