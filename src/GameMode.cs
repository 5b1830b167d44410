/*
 * Serves as the base for play modes: it holds the mode type, logs when a mode is enabled and plays
 * the reset sound when one is disabled.
 */
using UnityEngine;

public class GameMode
{
    public readonly GameModeType type;

    protected GameMode(GameModeType modeType)
    {
        type = modeType;
    }

    public virtual void Enable()
    {
        Debug.Log("<color=#42f47aff>Game modes:</color> Current game mode setted to " + type);
    }
    
    public virtual void Disable()
    {
        SoundManager.Instance.PlaySound(SoundType.Reset);
    }

    /// <summary>
    /// Returns null and SetModeInfo ignores its input unless a subclass overrides them.
    /// </summary>
    public virtual byte[] GetModeInfo()
    {
        return null;
    }

    public virtual void SetModeInfo(byte[] info)
    {

    }
}
