using UnityEngine;

/// <summary>
/// A part of the settings box that takes a skin's look: its mesh, materials and animator
/// controller, chosen by SkinnableSettings from the element's type.
/// </summary>
public class SkinnableElement : MonoBehaviour
{
    [SerializeField]
    private SkinnableElementType type;

    private Renderer elementRenderer;
    private MeshFilter meshFilter;
    private Animator animator;
    private bool componentsFound;

    public SkinnableElementType Type { get { return type; } }

    /// <summary>
    /// The element's renderer; null when it has none.
    /// </summary>
    public Renderer Renderer
    {
        get
        {
            FindComponents();
            return elementRenderer;
        }
    }

    public void SetMesh(Mesh mesh)
    {
        FindComponents();

        if (meshFilter != null)
        {
            meshFilter.mesh = mesh;
        }
    }

    public void SetMaterials(Material[] materials)
    {
        FindComponents();

        if (elementRenderer != null)
        {
            elementRenderer.materials = materials;
        }
    }

    /// <summary>
    /// A null controller leaves the animator without one; an element without an animator ignores
    /// the call.
    /// </summary>
    public void SetAnimatorController(RuntimeAnimatorController animatorController)
    {
        FindComponents();

        if (animator != null)
        {
            animator.runtimeAnimatorController = animatorController;
        }
    }

    /// <summary>
    /// Looked up on first use, as SkinnableSettings may call before this element's Awake.
    /// </summary>
    private void FindComponents()
    {
        if (componentsFound)
        {
            return;
        }

        elementRenderer = GetComponent<Renderer>();
        meshFilter = GetComponent<MeshFilter>();
        animator = GetComponent<Animator>();
        componentsFound = true;
    }
}
