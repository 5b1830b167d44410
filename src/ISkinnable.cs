/*
 * Contract for objects that take a permanent Skin and can show or hide their mesh.
 */
using UnityEngine;

public interface ISkinnable
{
    void SetPermanentSkin(Skin skin);
    void SetMeshVisibility(bool value);
}
