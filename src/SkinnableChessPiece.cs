/*
 * Switches a chess piece between skins by setting the mesh, material and collider mesh on its
 * ChessPiece and picking the matching top point. Awake caches the ChessPiece and takes the
 * medieval shadow object's mesh to use as the medieval collider. It also runs the controller's
 * Init if its Rigidbody is still unset.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class SkinnableChessPiece : MonoBehaviour, ISkinnable
{
    [SerializeField] Mesh defaultMesh;
    [SerializeField] Material defaultMaterial;
    [SerializeField] Material holographicMaterial;
    [SerializeField] Mesh medievalMesh;
    [SerializeField] Material medievalMaterial;
    [SerializeField] private GameObject medievalShadowsObject;

    Mesh medievalColliderMesh;
    ChessPiece controller;

    public void Awake()
    {
        controller = GetComponent<ChessPiece>();
        medievalColliderMesh = medievalShadowsObject.GetComponent<MeshFilter>().mesh;

        if (controller.Rigidbody == null)
        {
            controller.Init();
        }
    }

    /// <summary>
    /// Each call first hides the medieval shadow object and turns shadow casting off. Only the
    /// default branch turns shadows back on, and Magic leaves the mesh and material unchanged.
    /// </summary>
    public void SetPermanentSkin(Skin skin)
    {
        medievalShadowsObject.SetActive(false);
        SwitchShadows(false);

        switch (skin)
        {
            case Skin.Holographic:
                SetViewAndPhysics(defaultMesh, holographicMaterial);
                // The default mesh takes the default top point.
                controller.Strategies.DefaultStrategy.SwitchTopPoint(Skin.Default);
                break;
            case Skin.Medieval:
                SetViewAndPhysics(medievalMesh, medievalMaterial, medievalColliderMesh);
                controller.Strategies.DefaultStrategy.SwitchTopPoint(skin);
                medievalShadowsObject.SetActive(true);
                break;
            case Skin.Magic:
                break;
            default:
                SetViewAndPhysics(defaultMesh, defaultMaterial);
                controller.Strategies.DefaultStrategy.SwitchTopPoint(skin);
                SwitchShadows(true);
                break;
        }
    }

    public void SetMeshVisibility(bool value)
    {
        // Pieces attached to a card are left alone. Otherwise renderers are shown only when asked
        // and when the chessboard is visible.
        if (controller.IsAttachedToCard)
        {
            return;
        }

        foreach (var item in controller.AllRenderers)
        {
            item.enabled = value && ChessboardTrackingHandler.Instance.IsVisible;
        }
    }

    private void SetView(Mesh mesh, Material material)
    {
        controller.MeshFilter.mesh = mesh;
        controller.DefaultRenderer.material = material;
    }

    private void SetViewAndPhysics(Mesh mesh, Material material, Mesh colliderMesh = null)
    {
        SetView(mesh, material);
        // The collider uses the visible mesh unless a separate collider mesh is given.
        controller.Collider.sharedMesh = colliderMesh == null ? mesh : colliderMesh;
        controller.Collider.inflateMesh = false;
    }

    private void SwitchShadows(bool toEnable)
    {
        controller.DefaultRenderer.shadowCastingMode = toEnable ? ShadowCastingMode.On : ShadowCastingMode.Off;
    }
}
