/*
 * Shape choices for drawing a gizmo: a wire or solid sphere, or a wire or solid cube.
 */
namespace ExitGames.Client.GUI
{
    using UnityEngine;

    public enum GizmoType
    {
        WireSphere,
        Sphere,
        WireCube,
        Cube,
    }
}
