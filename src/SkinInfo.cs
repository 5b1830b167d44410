/*
 * Assets for one skin: a mesh, its materials and an animator controller, tagged with the Skin
 * value.
 */
using UnityEngine;

[System.Serializable]
public struct SkinInfo
{
    public Skin skin;
    public Mesh mesh;
    public Material[] materials;
    public RuntimeAnimatorController animatorController;
}
