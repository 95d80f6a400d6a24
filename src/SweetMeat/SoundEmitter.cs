using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace SweetMeat
{
    /// <summary>
    /// Plays short sounds that nothing needs to stop, through audio sources on the listener's object:
    /// a source that has finished playing is used again, otherwise another is added. FreeAllSounds
    /// removes them.
    /// </summary>
    public static class SoundEmitter
    {
        public static Transform listenerTransform;
        private static readonly List<AudioSource> sources = new List<AudioSource>();

        public static void PlayOneShot(AudioClip clip, AudioMixerGroup output, float volume = 1, float pitch = 1, int priority = 128)
        {
            if (clip == null || listenerTransform == null)
            {
                return;
            }
            AudioSource source = sources.Find(s => !s.isPlaying);
            if (source == null)
            {
                source = listenerTransform.gameObject.AddComponent<AudioSource>();
                sources.Add(source);
            }
            source.clip = clip;
            source.outputAudioMixerGroup = output;
            source.volume = volume;
            source.pitch = pitch;
            source.priority = priority;
            source.Play();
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
            foreach (AudioSource source in sources)
            {
                Object.Destroy(source);
            }
            sources.Clear();
        }
    }
}
