/*
 * What is played for one SoundType: the clip and its volume at full intensity.
 */
using System;
using UnityEngine;

namespace GameBoard
{
    [Serializable]
    public class Sound
    {
        public AudioClip clip;

        /// <summary>
        /// 0..1, the volume of a Heavy hit; lighter intensities play quieter.
        /// </summary>
        public float volume = 1f;
    }
}
