/*
 * Builds every sound as raw samples, wraps them in mono clips at a fixed 22050 Hz rate, and stores
 * them in one name-keyed table that both playback paths read. Init must run once on a host object
 * before anything plays: until it has, Play does nothing, and so does Loop. One-shots rotate
 * through sixteen sources so overlapping effects do not cut each other off. One extra looping
 * source holds a single sustained sound, tracked by name.
 */
using System.Collections.Generic;
using UnityEngine;

// Procedural sound effects. Every sound is synthesised once at startup into
// an AudioClip (callback clips are not supported on WebGL), cached by name,
// and played from a small round-robin pool of AudioSources.
public static class Sfx {
    private static Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
    /// <summary>
    /// A fixed seed gives the same noise samples, and so the same noisy sounds, on every run.
    /// </summary>
    static System.Random rng = new System.Random(7);
    static AudioSource[] pool;
    static int next;
    static AudioSource loop;
    static string loopName;
    public static bool On = true;

    /// <summary>
    /// All clips are built and tagged at this rate, so durations in seconds convert to sample
    /// counts with it.
    /// </summary>
    const int SR = 22050;

    public static void Init(GameObject host) {
        pool = new AudioSource[16];
        for (int i = 0; i < pool.Length; i++) {
            pool[i] = host.AddComponent<AudioSource>();
            pool[i].playOnAwake = false;
        }
        loop = host.AddComponent<AudioSource>();
        loop.loop = true;
        loop.playOnAwake = false;

        //  name    secs  f0    f1    wave noise decay
        Tone("pew", 0.10f, 1600, 380, 0, 0f, 1.5f);   // laser
        Tone("pew2", 0.08f, 2400, 900, 1, 0f, 1.2f);
        Tone("zap", 0.18f, 900, 2400, 1, 0f, 1.0f);
        Tone("launch", 0.30f, 300, 900, 1, 0.35f, 1.0f);
        Tone("boom", 0.70f, 120, 40, 0, 0.88f, 2.0f);
        Tone("bigboom", 1.40f, 90, 30, 0, 0.92f, 1.6f);
        Tone("pop", 0.14f, 700, 180, 0, 0.50f, 2.0f);
        Tone("hit", 0.08f, 300, 90, 0, 0.70f, 1.5f);
        Tone("warp", 0.50f, 200, 1700, 2, 0f, 0.8f);
        Tone("blip", 0.06f, 1250, 1250, 2, 0f, 1.0f);
        Tone("click", 0.04f, 180, 160, 0, 0f, 1.0f);
        Tone("die", 1.10f, 650, 55, 0, 0.45f, 1.2f);
        Tone("thrust", 0.6f, 60, 60, 0, 1.00f, 0.0f);  // looped, ~60 Hz fundamental: noisy rumble
        Tone("hum", 0.5f, 110, 110, 1, 0.05f, 0.0f);
        Tone("step", 0.05f, 220, 160, 1, 0.1f, 1.5f);
        Notes("extra", new float[] { 523f, 659f, 784f, 1046f, 784f, 1046f }, 0.07f);
        Notes("start", new float[] { 392f, 523f, 659f, 784f }, 0.09f);
        Notes("wave", new float[] { 659f, 784f, 988f }, 0.08f);
    }

    static void Tone(string name, float dur, float f0, float f1, int wave, float noise, float decay) {
        // Samples = duration × rate. For example, "pew" is 0.10 × 22050 = 2205 samples, with pitch
        // sliding linearly from 1600 to 380 Hz.
        int n = Mathf.Max(1, (int)(dur * SR));
        float[] d = new float[n];
        double ph = 0;
        float lp = 0f;
        for (int i = 0; i < n; i++) {
            float t = i / (float)SR;
            float k = i / (float)n;
            float f = Mathf.Lerp(f0, f1, k);
            // Phase is accumulated sample by sample rather than computed as f·t, so the frequency
            // sweep stays continuous; the fractional part px drives the waveform.
            ph += f / SR;
            float px = (float)(ph - System.Math.Floor(ph));
            float s;
            if (wave == 0) s = px < 0.5f ? 1f : -1f;                 // square
            else if (wave == 1) s = 4f * Mathf.Abs(px - 0.5f) - 1f;  // triangle
            else s = Mathf.Sin(px * Mathf.PI * 2f);                  // sine
            float rnd = (float)(rng.NextDouble() * 2 - 1);
            // A one-pole low-pass on white noise whose coefficient falls from 0.45 to 0.08, so the
            // noise gets duller towards the end of the clip.
            lp += (rnd - lp) * Mathf.Lerp(0.45f, 0.08f, k);
            s = Mathf.Lerp(s, lp * 2.2f, noise);
            float env = decay > 0 ? Mathf.Pow(1f - k, decay) : 1f;
            // At 300 per second the ramp reaches full level after about 73 samples.
            env *= Mathf.Min(1f, t * 300); // anti-click ramp
            d[i] = s * env * 0.55f;
        }
        AudioClip c = AudioClip.Create(name, n, 1, SR, false);
        c.SetData(d, 0);
        clips[name] = c;
    }

    static void Notes(string name, float[] freqs, float each) {
        int n = (int)(each * SR);
        int total = n * freqs.Length;
        float[] d = new float[total];
        double ph = 0;
        for (int i = 0; i < total; i++) {
            // Each note is n samples long. For "extra" that is 0.07 × 22050 = 1543 samples, and
            // each square-wave note fades to 40% of its level before the next starts.
            int seg = i / n;
            float t = (i % n) / (float)n;
            ph += freqs[seg] / SR;
            float px = (float)(ph - System.Math.Floor(ph));
            float s = px < 0.5f ? 1f : -1f;
            d[i] = s * 0.35f * (1f - t * 0.6f);
        }
        AudioClip c = AudioClip.Create(name, total, 1, SR, false);
        c.SetData(d, 0);
        clips[name] = c;
    }

    public static void Play(string name, float vol = 0.5f, float pitch = 1f) {
        if (!On || pool == null || !clips.TryGetValue(name, out AudioClip c)) return;
        // The index is taken before the increment, so successive calls use sources 0, 1, …, 15 and
        // then wrap round.
        AudioSource s = pool[next++ % pool.Length];
        s.pitch = pitch;
        s.PlayOneShot(c, vol);
    }
    public static void Loop(string name, bool on, float vol = 0.3f, float pitch = 1f) {
        if (loop == null) return;
        // Turning a loop off stops it only if the name given is the one playing, or null, so one
        // caller cannot silence another's loop.
        if (!on || !On || name == null) {
            if (loop.isPlaying && (name == null || name == loopName)) loop.Stop();
            return;
        }
        // The clip restarts only when the name changes or playback has stopped, so calling this
        // every frame keeps the loop going while volume and pitch still update.
        if (loopName != name || !loop.isPlaying) {
            if (!clips.TryGetValue(name, out AudioClip c)) return;
            loop.clip = c;
            loopName = name;
            loop.Play();
        }
        loop.volume = vol;
        loop.pitch = pitch;
    }
    public static void StopLoop() { if (loop != null) loop.Stop(); }
}
