using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace SweetMeat;

/// <summary>
/// Plays short sounds that nothing needs to stop. There is no audio output here, so each played
/// clip is kept in the played list, oldest first, until FreeAllSounds.
/// </summary>
public static class SoundEmitter
{
    public static Transform listenerTransform;
    public static readonly List<AudioClip> played = new List<AudioClip>();

    public static void PlayOneShot(AudioClip clip, AudioMixerGroup output, float volume = 1, float pitch = 1, int priority = 128)
    {
        if (clip != null)
        {
            played.Add(clip);
        }
    }

    /// <summary>
    /// Plays one clip picked at random; an empty or missing list plays nothing.
    /// </summary>
    public static void PlayOneShotRandom(AudioClip[] clips, AudioMixerGroup output, float volume = 1, float pitch = 1, int priority = 128)
    {
        if (clips != null && clips.Length > 0)
        {
            PlayOneShot(clips[Random.Range(0, clips.Length)], output, volume, pitch, priority);
        }
    }

    public static void FreeAllSounds()
    {
        played.Clear();
    }
}
