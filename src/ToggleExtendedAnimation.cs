/*
 * Swaps the renderer's emission map and color between an on pair and an off pair whenever OnToggle
 * receives the new state.
 */
using UnityEngine;

public class ToggleExtendedAnimation : MonoBehaviour
{
    [SerializeField] private Renderer renderer;
    [SerializeField] private Texture2D onEmmisionTexture;
    [SerializeField] private Color onEmmisionColor;
    [SerializeField] private Texture2D offEmmisionTexture;
    [SerializeField] private Color offEmmisionColor;

    public void OnToggle(bool isOn) 
    {
        // Reading material gives this renderer its own material instance.
        renderer.material.SetTexture("_EmissionMap", isOn ? onEmmisionTexture : offEmmisionTexture);
        renderer.material.SetColor("_EmissionColor", isOn ? onEmmisionColor : offEmmisionColor);
    }
}
