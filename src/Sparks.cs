using System.Collections.Generic;
using UnityEngine;

// Short-lived sparks thrown out by hits and explosions. Each flies off in a
// straight line, slows as it goes and fades to nothing.
public class Sparks {
    sealed class Spark {
        public Vector2 p, v;
        public Color c;
        public float life, max, len;
    }

    /// <summary>
    /// Speed lost per second: after one second a spark keeps e^-2.5, about 0.08, of its speed, so
    /// one thrown at 200 travels under 80 units in all.
    /// </summary>
    const float Drag = 2.5f;
    readonly List<Spark> list = new List<Spark>();

    /// <summary>
    /// Sends n sparks out from p in random directions. Each gets its own speed, from a fifth of
    /// speed up to speed, and its own lifetime, from half of life up to life, so a burst spreads
    /// out and thins away instead of moving as one ring. len is how long each spark is drawn
    /// along its motion; 0 draws a dot.
    /// </summary>
    public void Burst(Vector2 p, Color c, int n, float speed, float life, float len = 4f) {
        for (int i = 0; i < n; i++) {
            float l = U.Rnd(life * 0.5f, life);
            list.Add(new Spark { p = p, v = U.Dir(U.Rnd(0f, 360f)) * U.Rnd(speed * 0.2f, speed),
                                 c = c, life = l, max = l, len = len });
        }
    }

    public void Tick(float dt) {
        // Backwards, so RemoveAt doesn't skip the spark after a removed one.
        for (int i = list.Count - 1; i >= 0; i--) {
            Spark s = list[i];
            s.life -= dt;
            if (s.life <= 0f) { list.RemoveAt(i); continue; }
            s.v *= Mathf.Exp(-Drag * dt);
            s.p += s.v * dt;
        }
    }

    public void Render() {
        foreach (Spark s in list) {
            // Alpha falls linearly from the colour's own to 0 over the spark's lifetime.
            Color c = U.A(s.c, s.c.a * s.life / s.max);
            if (s.len > 0f) Draw.Line(s.p - s.v.normalized * s.len, s.p, c, 2f);
            else Draw.Dot(s.p, c, 3f);
        }
    }

    public void Clear() { list.Clear(); }
}
