// Stand-in for the Unity engine (not the engine itself): audio sources, clips and the listener. Nothing is heard.
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object
    {
        // The stand-in's own setting: how long a non-looping Play lasts, in game seconds.
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public float minDistance = 1;
        public float maxDistance = 500;
        public float dopplerLevel = 1;
        float vol = 1;
        bool playing;
        float startTime;

        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }

        // Playing from Play until Stop, or until the clip's length has passed when not looping.
        public bool isPlaying => playing && clip != null && (loop || Time.time - startTime < clip.length);

        public void Play() { playing = true; startTime = Time.time; }
        public void Stop() { playing = false; }
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }
}
