// A plain stand-in for the Unity engine: audio clips and sources. Nothing is heard; a source only
// keeps track of what it plays and for how long, by Time.time.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        // The samples, interleaved by channel.
        float[] data;
        int samples, channels, frequency;

        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency,
                            data = new float[lengthSamples * channels] };

        // Copies the samples in from offsetSamples on; what would run past the end is dropped.
        public bool SetData(float[] data, int offsetSamples)
        {
            int at = offsetSamples * channels;
            if (data == null || at < 0 || at > this.data.Length) return false;
            Array.Copy(data, 0, this.data, at, Math.Min(data.Length, this.data.Length - at));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public bool playOnAwake = true;
        public bool loop;
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;

        bool playing;
        float startedAt, oneShotsEnd;

        // Playing from Play() until Stop(); a clip that doesn't loop ends after its length at the
        // current pitch. One-shots count while the longest of them lasts.
        public bool isPlaying =>
            (playing && clip != null && (loop || pitch == 0f || Time.time < startedAt + clip.length / Math.Abs(pitch)))
            || Time.time < oneShotsEnd;

        public void Play()
        {
            playing = clip != null;
            startedAt = Time.time;
        }

        public void Stop()
        {
            playing = false;
            oneShotsEnd = 0f;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || pitch == 0f) return;
            oneShotsEnd = Math.Max(oneShotsEnd, Time.time + clip.length / Math.Abs(pitch));
        }
    }
}
