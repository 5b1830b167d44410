/*
 * Per-skin underbox settings: mesh, position, scale, materials and animator controller.
 */
using UnityEngine;

[System.Serializable]
public struct UnderboxInfo
{
    public Skin skin;
    public Mesh mesh;
    public Vector3 position;
    public Vector3 scale;
    public Material[] materials;
    public RuntimeAnimatorController animatorController;
}
