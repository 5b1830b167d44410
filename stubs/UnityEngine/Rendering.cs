// Stand-in for Unity's rendering parts (Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter, Mesh, Material, Texture, Light, Camera): they hold their values; nothing is drawn.
using System;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool m_Enabled = true;
        private Material[] m_Materials = new Material[0];
        private bool m_Instanced;
        private Rendering.ShadowCastingMode m_ShadowCastingMode = Rendering.ShadowCastingMode.On;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Rendering.ShadowCastingMode shadowCastingMode
        {
            get { return m_ShadowCastingMode; }
            set { m_ShadowCastingMode = value; }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
                m_Instanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set
            {
                m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
                m_Instanced = false;
            }
        }

        // As in Unity, the first access to material(s) gives this renderer its own copies.
        public Material material
        {
            get
            {
                Instance();
                return m_Materials.Length > 0 ? m_Materials[0] : null;
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        private void Instance()
        {
            if (m_Instanced)
            {
                return;
            }
            m_Instanced = true;
            for (int i = 0; i < m_Materials.Length; i++)
            {
                if (m_Materials[i] != null)
                {
                    Material copy = new Material(m_Materials[i]);
                    copy.name = m_Materials[i].name + " (Instance)";
                    m_Materials[i] = copy;
                }
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        private Mesh m_Mesh;

        /// <summary>
        /// Gives the same shared mesh as sharedMesh. In Unity, the first read of mesh gives the
        /// filter its own copy of the assigned mesh, the way material does for renderers.
        /// </summary>
        public Mesh mesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }
    }

    public sealed class Mesh : Object
    {
        private Bounds m_Bounds = new Bounds(Vector3.zero, Vector3.one);

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }
    }

    public class Material : Object
    {
        private Color m_Color = Color.white;
        private Texture m_MainTexture;
        private Vector2 m_MainTextureOffset;
        private Shader m_Shader;
        private System.Collections.Generic.Dictionary<string, object> m_Properties = new System.Collections.Generic.Dictionary<string, object>();

        public Material(Material source)
        {
            name = source.name;
            m_Color = source.m_Color;
            m_MainTexture = source.m_MainTexture;
            m_MainTextureOffset = source.m_MainTextureOffset;
            m_Shader = source.m_Shader;
            m_Properties = new System.Collections.Generic.Dictionary<string, object>(source.m_Properties);
        }

        // Made by the host: a blank placeholder material.
        public Material(string name)
        {
            this.name = name;
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public Texture mainTexture
        {
            get { return m_MainTexture; }
            set { m_MainTexture = value; }
        }

        public Vector2 mainTextureOffset
        {
            get { return m_MainTextureOffset; }
            set { m_MainTextureOffset = value; }
        }

        public Shader shader
        {
            get { return m_Shader; }
            set { m_Shader = value; }
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Color = mat.m_Color;
            m_MainTexture = mat.m_MainTexture;
            m_MainTextureOffset = mat.m_MainTextureOffset;
            m_Properties = new System.Collections.Generic.Dictionary<string, object>(mat.m_Properties);
        }

        public void SetColor(string name, Color value)
        {
            m_Properties[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            m_Properties[name] = value;
        }

        internal override Object CloneAsset()
        {
            return new Material(this) { name = name + "(Clone)" };
        }
    }

    public sealed class Shader : Object
    {
    }

    public class Texture : Object
    {
    }

    public sealed class Texture2D : Texture
    {
        // A valid 1x1 transparent PNG: textures hold no pixels here.
        private static readonly byte[] s_BlankPng =
        {
            0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52,
            0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x08, 0x06, 0x00, 0x00, 0x00, 0x1F, 0x15, 0xC4,
            0x89, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x44, 0x41, 0x54, 0x78, 0x9C, 0x63, 0x00, 0x01, 0x00, 0x00,
            0x05, 0x00, 0x01, 0x0D, 0x0A, 0x2D, 0xB4, 0x00, 0x00, 0x00, 0x00, 0x49, 0x45, 0x4E, 0x44, 0xAE,
            0x42, 0x60, 0x82
        };

        public byte[] EncodeToPNG()
        {
            return (byte[])s_BlankPng.Clone();
        }
    }

    public sealed class Light : Behaviour
    {
        private float m_Intensity = 1f;
        private Color m_Color = Color.white;

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public float intensity
        {
            get { return m_Intensity; }
            set { m_Intensity = value; }
        }
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Fixed at 60 with no property to change it, while Unity's Camera exposes a settable
        /// fieldOfView (default 60).
        /// </summary>
        private float m_FieldOfView = 60f;

        public static Camera main
        {
            get
            {
                // Falls back to the first enabled camera when none is tagged MainCamera, while
                // Unity's Camera.main gives null in that case.
                Camera first = null;
                foreach (Object o in EngineCore.FindObjects(typeof(Camera)))
                {
                    Camera camera = (Camera)o;
                    if (!camera.m_Enabled)
                    {
                        continue;
                    }
                    if (camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                    if (first == null)
                    {
                        first = camera;
                    }
                }
                return first;
            }
        }

        /// <summary>
        /// Always the full screen here, while Unity's pixelWidth and pixelHeight follow the
        /// camera's viewport rect. pixelHeight is also internal here but public in Unity.
        /// </summary>
        public int pixelWidth => Screen.width;

        internal int pixelHeight => Screen.height;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
            float depth = Math.Abs(p.z) < 1e-6f ? 1e-6f : p.z;
            float x = (p.x / (depth * halfHeight * aspect) + 1f) * 0.5f * pixelWidth;
            float y = (p.y / (depth * halfHeight) + 1f) * 0.5f * pixelHeight;
            return new Vector3(x, y, p.z);
        }
    }

    public sealed class ParticleSystem : Component
    {
    }
}
