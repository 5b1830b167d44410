/*
 * Creates NumberOfNPC text objects at the origin, so they overlap. Each shows a yellow "@" at size
 * 96. A SpawnType of 0 builds them with TextMeshPro, and any other value builds them with the
 * legacy TextMesh using TheFont.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace TMPro.Examples
{
    public class Benchmark03 : MonoBehaviour
    {
        public int SpawnType = 0;
        public int NumberOfNPC = 12;
        /// <summary>
        /// Used only by the TextMesh path, where it must be assigned.
        /// </summary>
        public Font TheFont;

        void Awake() { }

        void Start()
        {
            for (int i = 0; i < NumberOfNPC; i++)
            {
                if (SpawnType == 0)
                {
                    var go = new GameObject();
                    go.transform.position = new Vector3(0, 0, 0f);

                    TextMeshPro textMeshPro = go.AddComponent<TextMeshPro>();
                    textMeshPro.alignment = TextAlignmentOptions.Center; ;
                    textMeshPro.fontSize = 96;
                    textMeshPro.text = "@";
                    // Opaque yellow: full red and green, no blue, full alpha.
                    textMeshPro.color = new Color32(255, 255, 0, 255);

                }
                else
                {
                    var go = new GameObject();
                    go.transform.position = new Vector3(0, 0, 0f);

                    TextMesh textMesh = go.AddComponent<TextMesh>();
                    // Uses the font's own material, so the mesh renders with that font's atlas.
                    textMesh.GetComponent<Renderer>().sharedMaterial = TheFont.material;
                    textMesh.font = TheFont;
                    textMesh.anchor = TextAnchor.MiddleCenter;
                    textMesh.fontSize = 96;
                    textMesh.color = new Color32(255, 255, 0, 255);
                    textMesh.text = "@";
                }
            }
        }
    }
}
