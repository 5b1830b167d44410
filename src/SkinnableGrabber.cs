/*
 * Switches the grabber's arrow and magnet meshes and materials to match the skin. It registers
 * with SkinsController in Awake and applies the current skin at once, then unregisters on destroy
 * if the controller still exists.
 */
using UnityEngine;

public class SkinnableGrabber : MonoBehaviour, ISkinnable
{
    [SerializeField] private Renderer arrowRenderer;
    [SerializeField] private Renderer magnetRenderer;

    [SerializeField] private MeshFilter arrowMesh;
    [SerializeField] private MeshFilter magnetMesh;

    [SerializeField] private Mesh classicArrowMesh;
    [SerializeField] private Mesh medievalArrowMesh;
    [SerializeField] private Mesh holoArrowMesh;
    
    [SerializeField] private Material[] classicArrowMaterials;
    [SerializeField] private Material[] medievalArrowMaterials;
    [SerializeField] private Material[] holoArrowMaterials;

    [SerializeField] private Mesh classicMagnetMesh;
    [SerializeField] private Mesh medievalMagnetMesh;
    [SerializeField] private Mesh holoMagnetMesh;

    [SerializeField] private Material[] classicMagnetMaterials;
    [SerializeField] private Material[] medievalMagnetMaterials;
    [SerializeField] private Material[] holoMagnetMaterials;

    private void Awake()
    {
        SkinsController.Instance.AddSkinnableElement(this);
        SetPermanentSkin(SkinsController.Instance.CurrentSkin);
    }

    private void OnDestroy()
    {
        // The controller may already be gone when this object is destroyed, so the check avoids
        // calling on null.
        if (SkinsController.Instance != null)
            SkinsController.Instance.RemoveSkinnableElement(this);
    }

    public void SetPermanentSkin(Skin skin)
    {
        // Medieval and Holographic have their own sets. Every other skin, Default and Magic
        // included, falls to the classic arrow and magnet.
        switch (skin)
        {
            case Skin.Medieval:
                arrowMesh.mesh = medievalArrowMesh;
                arrowRenderer.materials = medievalArrowMaterials;
                magnetMesh.mesh = medievalMagnetMesh;
                magnetRenderer.materials = medievalMagnetMaterials;
                break;
            case Skin.Holographic:
                arrowMesh.mesh = holoArrowMesh;
                arrowRenderer.materials = holoArrowMaterials;
                magnetMesh.mesh = holoMagnetMesh;
                magnetRenderer.materials = holoMagnetMaterials;
                break;
            default:
                arrowMesh.mesh = classicArrowMesh;
                arrowRenderer.materials = classicArrowMaterials;
                magnetMesh.mesh = classicMagnetMesh;
                magnetRenderer.materials = classicMagnetMaterials;
                break;
        }
    }

    public void SetMeshVisibility(bool value)
    {

    }
}
