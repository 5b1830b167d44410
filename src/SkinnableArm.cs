/*
 * Switches an arm between its default and holographic looks by rewriting the screen renderer's
 * shared materials in place. Slot 0 takes the arm material's shader and properties; each later
 * slot i takes screen material i-1. Paired canvas objects are then toggled. Because shared
 * materials are edited, every renderer using those material assets changes as well.
 */
using UnityEngine;

public class SkinnableArm : MonoBehaviour, ISkinnable
{
    [SerializeField]
    private Renderer screen;
    [SerializeField]
    private Material defaultArmMaterial;
    [SerializeField]
    private Material holographicArmMaterial;
    [SerializeField]
    private Material[] defaultScreenMaterials;
    [SerializeField]
    private Material[] holographicScreenMaterials;
    [SerializeField]
    private GameObject[] defaultCanvas;
    [SerializeField]
    private GameObject[] holographicCanvas;

    /// <summary>
    /// Any skin other than Holographic applies the default look. Each screen material array needs
    /// at least one entry fewer than the renderer has slots, and holographicCanvas needs at least
    /// as many entries as defaultCanvas.
    /// </summary>
    public void SetPermanentSkin(Skin skin)
    {
        if (skin == Skin.Holographic)
        {
            screen.sharedMaterials[0].shader = holographicArmMaterial.shader;
            screen.sharedMaterials[0].CopyPropertiesFromMaterial(holographicArmMaterial);

            for (int i = 1; i < screen.sharedMaterials.Length; i++)
            {
                screen.sharedMaterials[i].shader = holographicScreenMaterials[i - 1].shader;
                screen.sharedMaterials[i].CopyPropertiesFromMaterial(holographicScreenMaterials[i - 1]);
            }

            for (int i = 0; i < defaultCanvas.Length; i++)
            {
                defaultCanvas[i].SetActive(false);
                holographicCanvas[i].SetActive(true);
            }
        }
        else
        {
            screen.sharedMaterials[0].shader = defaultArmMaterial.shader;
            screen.sharedMaterials[0].CopyPropertiesFromMaterial(defaultArmMaterial);

            for (int i = 1; i < screen.sharedMaterials.Length; i++)
            {
                screen.sharedMaterials[i].shader = defaultScreenMaterials[i - 1].shader;
                screen.sharedMaterials[i].CopyPropertiesFromMaterial(defaultScreenMaterials[i - 1]);
            }

            for (int i = 0; i < defaultCanvas.Length; i++)
            {
                defaultCanvas[i].SetActive(true);
                holographicCanvas[i].SetActive(false);
            }
        }
    }

    public void SetMeshVisibility(bool value)
    {
    }
}
