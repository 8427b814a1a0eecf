using System.Collections.Generic;
using UnityEngine;

// Score texts that pop up where points were won, drift upward and fade out.
public class Popups {
    sealed class Pop {
        public string text;
        public Vector2 p;
        public Color c;
        public float t;
    }

    const float Life = 1f, Rise = 40f, Size = 12f;
    readonly List<Pop> list = new List<Pop>();

    public void Add(string text, Vector2 p, Color c) {
        list.Add(new Pop { text = text, p = p, c = c });
    }

    public void Tick(float dt) {
        for (int i = list.Count - 1; i >= 0; i--) {
            Pop q = list[i];
            q.t += dt;
            if (q.t >= Life) { list.RemoveAt(i); continue; }
            q.p.y += Rise * dt;
        }
    }

    public void Render() {
        foreach (Pop q in list) {
            // Full strength for the first half second, then a linear fade to 0 at Life.
            float a = Mathf.Clamp01(2f * (1f - q.t / Life));
            Draw.Text(q.text, q.p, Size, U.A(q.c, q.c.a * a), Align.Center);
        }
    }

    public void Clear() { list.Clear(); }
}
