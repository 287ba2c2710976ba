// Stand-in for the Unity engine (UnityEngine core): AudioSource and AudioClip (lengths read from mp3 data with NLayer).
using System;
using System.IO;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public AudioDataLoadState loadState { get; private set; }

        internal static AudioClip FromMp3(string name, byte[] data)
        {
            var seconds = Mp3Seconds(data);
            return new AudioClip { name = name, length = seconds ?? 0, loadState = seconds.HasValue ? AudioDataLoadState.Loaded : AudioDataLoadState.Failed };
        }

        internal static float? Mp3Seconds(byte[] data)
        {
            if (data == null || data.Length == 0) return null;
            try
            {
                using var mp3 = new NLayer.MpegFile(new MemoryStream(data));
                return (float)mp3.Duration.TotalSeconds;
            }
            catch (Exception) { return null; }
        }
    }

    // Plays on real (unscaled) time and stops at the clip's end.
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        [NonSerialized] bool playing;
        [NonSerialized] float startedAt;

        public bool isPlaying => playing && clip != null && Time.unscaledTime - startedAt < clip.length;
        /// <summary>
        /// No sound is produced; Play only notes the unscaled start time, and isPlaying turns false
        /// once clip.length seconds have passed, with no looping.
        /// </summary>
        public void Play() { playing = clip != null; startedAt = Time.unscaledTime; }
        public void Stop() => playing = false;
    }
}
