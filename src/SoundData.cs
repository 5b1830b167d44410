/*
 * Pairs a SoundType with the Sound played for it.
 */
using GameBoard;
using UnityEngine;

[System.Serializable]
public struct SoundData
{
    public SoundType type;
    public Sound sound;
}
