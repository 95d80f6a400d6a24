// Stand-in for Unity's audio (AudioClip, AudioMixerGroup, AudioSource): blank placeholders, nothing is audible.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    // Keeps what it is given; with nothing audible, it has never anything playing.
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public AudioMixerGroup outputAudioMixerGroup;
        public float volume = 1;
        public float pitch = 1;
        public int priority = 128;

        public bool isPlaying
        {
            get { return false; }
        }

        public void Play()
        {
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
