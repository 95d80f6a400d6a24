// Stand-in for Unity's audio assets (AudioClip, AudioMixerGroup): blank placeholders, nothing plays.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
