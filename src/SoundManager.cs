/*
 * Plays the game's sounds. Each SoundType has one Sound (clip and volume) in the serialized list.
 * PlaySound fires a sound once where its holder is; StartSound plays one on its holder, following
 * it, and returns an id that StopSound takes. Every sound gets its own AudioSource object, which is
 * removed when the clip has played out, when it is stopped, or with its holder.
 */
using System.Collections.Generic;
using GameBoard;
using UnityEngine;

public class SoundManager : Singleton<SoundManager>
{
    #region Constants

    /// <summary>
    /// Share of a sound's volume played at each IntensityLevel, from None to Heavy.
    /// </summary>
    private static readonly float[] INTENSITY_VOLUMES = { 0.25f, 0.5f, 0.75f, 1f };

    /// <summary>
    /// Ids start at 1, so 0 (an id never set) and -1 (a sound without an id) stop nothing.
    /// </summary>
    private const int NO_SOUND_ID = 0;

    #endregion

    [SerializeField] private List<SoundData> sounds = new List<SoundData>();

    private class PlayingSound
    {
        public AudioSource source;
        /// <summary>
        /// Game time at which a sound played once is over; a looping sound never ends by itself.
        /// </summary>
        public float endTime;
    }

    private readonly Dictionary<SoundType, Sound> soundsByType = new Dictionary<SoundType, Sound>();
    private readonly Dictionary<int, PlayingSound> playingSounds = new Dictionary<int, PlayingSound>();
    private readonly List<int> endedSounds = new List<int>();
    private int lastSoundId = NO_SOUND_ID;

    private void Awake()
    {
        if (!initialized)
            Initialize();
    }

    public override void Initialize()
    {
        base.Initialize();

        soundsByType.Clear();
        foreach (SoundData data in sounds)
            soundsByType[data.type] = data.sound;
    }

    /// <summary>
    /// Removes the sounds that have played out, and those whose holder was destroyed with them.
    /// </summary>
    private void Update()
    {
        foreach (KeyValuePair<int, PlayingSound> playing in playingSounds)
        {
            if (playing.Value.source == null || Time.time >= playing.Value.endTime)
                endedSounds.Add(playing.Key);
        }

        foreach (int id in endedSounds)
            StopSound(id);

        endedSounds.Clear();
    }

    #region Public

    /// <summary>
    /// Plays the sound once at the holder's position, louder with the intensity. Without a holder
    /// it is heard the same everywhere (the phone's own contacts).
    /// </summary>
    public void PlaySound(SoundType type, Transform holder = null, IntensityLevel intensity = IntensityLevel.Medium)
    {
        AudioSource source = CreateSource(type, false, intensity);
        if (source == null)
            return;

        if (holder != null)
            PlaceAt(source, holder.position);

        Play(source, false);
    }

    public void PlaySound(SoundType type, Vector3 position, IntensityLevel intensity)
    {
        AudioSource source = CreateSource(type, false, intensity);
        if (source == null)
            return;

        PlaceAt(source, position);
        Play(source, false);
    }

    /// <summary>
    /// Plays the sound on the holder, following it, until it has played out (or, looping, until
    /// StopSound). Returns the id for StopSound, or 0 when the type has no sound.
    /// </summary>
    public int StartSound(SoundType type, bool loop, Transform holder)
    {
        AudioSource source = CreateSource(type, loop, IntensityLevel.Medium);
        if (source == null)
            return NO_SOUND_ID;

        if (holder != null)
        {
            source.transform.SetParent(holder, false);
            source.transform.localPosition = Vector3.zero;
            source.spatialBlend = 1f;
        }

        return Play(source, loop);
    }

    /// <summary>
    /// Stops and removes a sound started here; ids not playing (ended, stopped, never set) are
    /// ignored.
    /// </summary>
    public void StopSound(int id)
    {
        PlayingSound playing;
        if (!playingSounds.TryGetValue(id, out playing))
            return;

        playingSounds.Remove(id);

        if (playing.source != null)
        {
            playing.source.Stop();
            Destroy(playing.source.gameObject);
        }
    }

    #endregion

    #region Private

    /// <summary>
    /// A flat source under this object with the type's clip, or null when the type has no clip.
    /// </summary>
    private AudioSource CreateSource(SoundType type, bool loop, IntensityLevel intensity)
    {
        Sound sound;
        if (!soundsByType.TryGetValue(type, out sound) || sound == null || sound.clip == null)
        {
            Debug.LogWarning("No sound for " + type);
            return null;
        }

        GameObject soundObject = new GameObject("Sound " + type);
        soundObject.transform.SetParent(transform, false);

        AudioSource source = soundObject.AddComponent<AudioSource>();
        source.clip = sound.clip;
        source.loop = loop;
        source.volume = sound.volume * INTENSITY_VOLUMES[(int)intensity];
        source.spatialBlend = 0f;
        return source;
    }

    private void PlaceAt(AudioSource source, Vector3 position)
    {
        source.transform.position = position;
        source.spatialBlend = 1f;
    }

    private int Play(AudioSource source, bool loop)
    {
        source.Play();

        lastSoundId++;
        playingSounds.Add(lastSoundId, new PlayingSound
        {
            source = source,
            endTime = loop ? float.MaxValue : Time.time + source.clip.length
        });
        return lastSoundId;
    }

    #endregion
}
