using UnityEngine;

/// <summary>Defines methods that PUN uses to instantiate and cleanup networked GameObjects.</summary>
/// <remarks>
/// When you want to re-use the player's prefab in another scene, you can implement
/// a custom instantiation of networked GameObjects.
/// <br/>
/// For this it skips the Resources.Load() call, performed by default. Implement any Pool you want
/// but keep in mind: it is easier to change or disable pooling than to write a new pool.
/// The ObjectPool overrules the Resources.Load() calls. Instantiate and Destroy are then called
/// on your own object pool!
/// </remarks>
public interface IPunPrefabPool
{
    /// <summary>This method must instantiate the prefab. The position, rotation must be set as well.</summary>
    /// <remarks>
    /// The parameter prefabId can be used as "type", "index" or anyway you need it.
    /// </remarks>
    GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);

    /// <summary>This method must destroy/cleanup the given component's/GameObject's data.</summary>
    /// <remarks>Just do what you must do to clean up your pooled instance before it gets destroyed for real.</remarks>
    void Destroy(GameObject gameObject);
}
