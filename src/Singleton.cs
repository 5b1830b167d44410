/*
 * Base of the game's one-per-scene managers. Instance answers even before the subclass's own Awake
 * has run: it finds the scene's object and initializes it once, so the subclasses' own
 * "if (!initialized) Initialize();" in Awake then does nothing. It is null again once the object is
 * destroyed.
 */
using UnityEngine;

public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    protected static T _instance;

    protected bool initialized;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
            }

            if (_instance != null && !_instance.initialized)
            {
                _instance.Initialize();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Overrides call base.Initialize first, so the flag is set before their own work can reach
    /// Instance again.
    /// </summary>
    public virtual void Initialize()
    {
        initialized = true;
        _instance = (T)this;
    }

    public virtual void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
