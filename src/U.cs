using UnityEngine;

// Small helpers every game shares: the logical canvas, random numbers, angles
// in degrees and colour shortcuts.
public static class U {
    /// <summary>
    /// Logical canvas size, the same 1024x768 space as Draw.W and Draw.H. Integer constants, so
    /// callers can fold them into their own const expressions.
    /// </summary>
    public const int W = 1024, H = 768;
    /// <summary>
    /// The self-test's fixed step: one frame at 60 Hz.
    /// </summary>
    public const float DT = 1f / 60f;

    // All randomness comes from UnityEngine.Random, so Random.InitState at the
    // start of a game decides every roll that follows.

    /// <summary>
    /// A float in [a, b]. Rnd(3, 6) can give 4.5; it is never rounded.
    /// </summary>
    public static float Rnd(float a, float b) { return a + (b - a) * Random.value; }
    /// <summary>
    /// An int in [a, b): RndI(0, 3) gives 0, 1 or 2. The top value is excluded even when
    /// Random.value comes out at exactly 1.
    /// </summary>
    public static int RndI(int a, int b) {
        int n = a + Mathf.FloorToInt(Random.value * (b - a));
        return n < b ? n : b - 1;
    }
    // True with probability p: 0 never, 0.25 one time in four.
    public static bool Chance(float p) { return Random.value < p; }

    /// <summary>
    /// Unit vector deg degrees counter-clockwise from +x (y up): Dir(90) is (0, 1).
    /// </summary>
    public static Vector2 Dir(float deg) {
        float r = deg * Mathf.Deg2Rad;
        return new Vector2(Mathf.Cos(r), Mathf.Sin(r));
    }
    // v turned counter-clockwise by deg degrees; Rot((1, 0), 90) is (0, 1).
    public static Vector2 Rot(Vector2 v, float deg) {
        float r = deg * Mathf.Deg2Rad;
        float cs = Mathf.Cos(r), sn = Mathf.Sin(r);
        return new Vector2(v.x * cs - v.y * sn, v.x * sn + v.y * cs);
    }

    // The same colour with its alpha replaced, not multiplied.
    public static Color A(Color c, float a) {
        c.a = a;
        return c;
    }
    /// <summary>
    /// Opaque colour from hue, saturation and value. The hue wraps, so 1.15 is the same as 0.15
    /// and a hue that keeps growing with the level or the clock cycles round the wheel.
    /// </summary>
    public static Color Hsv(float h, float s, float v) {
        h = Mathf.Repeat(h, 1f) * 6f;
        int i = Mathf.FloorToInt(h);
        float f = h - i;
        float p = v * (1f - s), q = v * (1f - s * f), t = v * (1f - s * (1f - f));
        // One case per sixth of the wheel; i can reach 6 only by rounding, which is red again.
        switch (i % 6) {
            case 0: return new Color(v, t, p);
            case 1: return new Color(q, v, p);
            case 2: return new Color(p, v, t);
            case 3: return new Color(p, q, v);
            case 4: return new Color(t, p, v);
            default: return new Color(v, p, q);
        }
    }

    /// <summary>
    /// On for the first half of each 1/hz period: Blink(t, 2) is on for t in [0, 0.25), off for
    /// [0.25, 0.5), and so on.
    /// </summary>
    public static bool Blink(float t, float hz) { return Mathf.Repeat(t * hz, 1f) < 0.5f; }
}
