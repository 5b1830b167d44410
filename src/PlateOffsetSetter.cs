/*
 * Gives the renderer's last material a random texture offset between 0 and 1 on both axes, set
 * once on Awake.
 */
using UnityEngine;

public class PlateOffsetSetter : MonoBehaviour
{
    void Awake()
    {
        Renderer renderer = GetComponent<Renderer>();
        Material[] materials = renderer.materials;
        materials[materials.Length - 1].mainTextureOffset = new Vector2(UnityEngine.Random.value, UnityEngine.Random.value);
        renderer.materials = materials;
    }
}
