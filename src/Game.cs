using System.Collections.Generic;
using UnityEngine;

public static class Draw {
    /// <summary>
    /// Logical canvas size. All drawing coordinates use this 1024x768 space, and Emit divides by W
    /// and H to reach GL's 0..1 ortho range, so (512, 384) lands at (0.5, 0.5).
    /// </summary>
    public const float W = 1024f, H = 768f;

    static Material mat;
    // Line glow: each line emits a stretched low-alpha quad beneath the core.
    public static float Glow = 1f;
    public static int TextCount;
    /// <summary>
    /// -1 means no overlay split was marked this frame. Clear resets both, so a Dim from the
    /// previous frame never carries over.
    /// </summary>
    static int dimQ = -1, dimT = -1;
    static float dimA;

    // Per-frame geometry is collected into these buffers by the static drawing
    // helpers (Line, Rect, Circle, Text, ...) and emitted in one batch per
    // pass in Flush(). Geometry simply accumulates here; Dim() marks the
    // region behind the pause/menu panel without needing a command list.
    static readonly List<Vector2> qv = new List<Vector2>(80000); // line quads, 4 corners each
    /// <summary>
    /// One colour per quad, not per vertex. Quad i owns qv[4i..4i+3], so Emit relies on qv.Count ==
    /// 4 * qc.Count.
    /// </summary>
    static readonly List<Color> qc = new List<Color>(20000);
    static readonly List<Vector2> tv = new List<Vector2>(30000);  // solid triangles, 3 verts each
    /// <summary>
    /// Same pairing for triangles: triangle i owns tv[3i..3i+2].
    /// </summary>
    static readonly List<Color> tc = new List<Color>(10000);
    // Reusable transform scratch: Shape writes here instead of allocating a
    // fresh list per call.
    static readonly List<Vector2> tmp = new List<Vector2>(64);

    /// <summary>
    /// Call once per frame before any drawing. Nothing else empties the buffers, so without it
    /// geometry piles up and is drawn again every frame.
    /// </summary>
    public static void Clear() {
        qv.Clear();
        qc.Clear();
        tv.Clear();
        tc.Clear();
        TextCount = 0;
        dimQ = -1;
        dimT = -1;
    }
    // Fade the playfield behind this frame's menu overlay.
    public static void Dim(float alpha) {
        // Records the buffer sizes at the moment of the call. Everything drawn before Dim goes
        // under the dark layer and everything after goes on top. A second call in the same frame
        // moves the split point.
        dimQ = qc.Count;
        dimT = tc.Count;
        dimA = alpha;
    }

    static void Quad(Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color col) {
        qv.Add(a); qv.Add(b); qv.Add(c); qv.Add(d);
        qc.Add(col);
    }
    public static void Line(Vector2 a, Vector2 b, Color c, float w = 2f) {
        Vector2 d = b - a;
        float len = d.magnitude;
        // A zero-length segment, such as one from Dot, gets an arbitrary rightward axis, so it
        // still draws a w-by-w square instead of dividing by zero.
        Vector2 dir = len > 1e-4f ? d / len : Vector2.right;
        Vector2 n = new Vector2(-dir.y, dir.x);
        if (Glow > 0f) {
            // The glow is 3.4 times the core width and extends half that past each end. With w = 2
            // it is 6.8 wide, at 0.17 of the colour's alpha when Glow = 1. Glow <= 0 skips the
            // quad entirely.
            float gw = w * 3.4f;
            Vector2 gn = n * gw * 0.5f, gd = dir * gw * 0.5f;
            Color gc = c;
            gc.a *= 0.17f * Glow;
            Quad(a - gd + gn, b + gd + gn, b + gd - gn, a - gd - gn, gc);
        }
        // The core extends w/2 past each endpoint, so consecutive segments overlap at joints
        // instead of leaving notches.
        Vector2 nn = n * w * 0.5f;
        Vector2 dd = dir * w * 0.5f;
        Quad(a - dd + nn, b + dd + nn, b + dd - nn, a - dd - nn, c);
    }
    public static void Dot(Vector2 p, Color c, float size = 3f) { Line(p, p, c, size); }

    public static void Poly(IList<Vector2> pts, bool closed, Color c, float w = 2f) {
        int n = pts.Count;
        for (int i = 0; i < n - 1; i++) Line(pts[i], pts[i + 1], c, w);
        // The closing edge needs three or more points; with two it would only redraw the same
        // segment.
        if (closed && n > 2) Line(pts[n - 1], pts[0], c, w);
    }
    // Transform local vertices by (pos, rot, scale) and draw.
    public static void Shape(IList<Vector2> local, Vector2 pos,
                             float angDeg, float scale, bool closed, Color c, float w = 2f) {
        // tmp is shared by every Shape call, so Shape must not be re-entered while Poly is still
        // reading it.
        tmp.Clear();
        float r = angDeg * Mathf.Deg2Rad;
        float cs = Mathf.Cos(r), sn = Mathf.Sin(r);
        foreach (Vector2 p0 in local) {
            Vector2 p = p0 * scale;
            // Scale, then rotate counter-clockwise by angDeg (y up), then translate.
            tmp.Add(pos + new Vector2(p.x * cs - p.y * sn, p.x * sn + p.y * cs));
        }
        Poly(tmp, closed, c, w);
    }

    // Filled version of Shape, as a triangle fan from vertex 0 — for convex or
    // star-shaped outlines. Triangles carry no glow quad.
    public static void FillShape(IList<Vector2> local, Vector2 pos,
                                 float angDeg, float scale, Color c) {
        float r = angDeg * Mathf.Deg2Rad;
        float cs = Mathf.Cos(r);
        float sn = Mathf.Sin(r);
        Vector2 V(int i) { Vector2 p = local[i] * scale; return pos + new Vector2(p.x * cs - p.y * sn, p.x * sn + p.y * cs); }
        // local[0] is read unconditionally, so local needs at least one vertex. With fewer than
        // three, no triangle is produced.
        Vector2 v0 = V(0);
        for (int i = 1; i < local.Count - 1; i++) Tri(v0, V(i), V(i + 1), c);
    }

    public static void Circle(Vector2 c, float r, Color col, float w = 2f, int seg = 24) {
        // i runs up to seg, where the angle returns to the start point, so the outline closes with
        // exactly seg lines.
        Vector2 prev = c + new Vector2(r, 0);
        for (int i = 1; i <= seg; i++) {
            float a = i * Mathf.PI * 2f / seg;
            Vector2 p = c + new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
            Line(prev, p, col, w);
            prev = p;
        }
    }
    // Triangle-fan disc for bright central dots so the centre of a circle
    // doesn't bloom into a halo.
    public static void FillCircle(Vector2 c, float r, Color col, int seg = 24) {
        Vector2 prev = c + new Vector2(r, 0);
        for (int i = 1; i <= seg; i++) {
            float a = i * Mathf.PI * 2f / seg;
            Vector2 p = c + new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
            Tri(c, prev, p, col);
            prev = p;
        }
    }
    public static void Rect(Rect r, Color c, float w = 2f) {
        Vector2 a = new Vector2(r.xMin, r.yMin), b = new Vector2(r.xMax, r.yMin);
        Vector2 d = new Vector2(r.xMax, r.yMax), e = new Vector2(r.xMin, r.yMax);
        Line(a, b, c, w); Line(b, d, c, w); Line(d, e, c, w); Line(e, a, c, w);
    }
    public static void FillRect(Rect r, Color c) {
        Vector2 a = new Vector2(r.xMin, r.yMin), b = new Vector2(r.xMax, r.yMin);
        Vector2 d = new Vector2(r.xMax, r.yMax), e = new Vector2(r.xMin, r.yMax);
        Tri(a, b, d, c); Tri(a, d, e, c);
    }

    public static void Tri(Vector2 a, Vector2 b, Vector2 c, Color col) {
        tv.Add(a); tv.Add(b); tv.Add(c);
        tc.Add(col);
    }

    public static float Text(string s, Vector2 pos, float size, Color c,
                             Align align = Align.Center, float w = -1f) {
        // Null or empty text draws nothing and is not counted in TextCount.
        if (string.IsNullOrEmpty(s)) return 0f;
        TextCount++;
        // Glyph strokes are scaled by size/6 and each character advances 6 cells. At size 12 the
        // cell is 2 and the advance is 12 units.
        float cell = size / 6f;
        float total = VectorFont.Width(s) * cell;
        // Any alignment other than Center or Left is treated as right-aligned, ending at pos.x.
        float x0 = align == Align.Center ? pos.x - total * 0.5f
                 : align == Align.Left ? pos.x : pos.x - total;
        // The default stroke width scales with size but never drops below 1.2; size 20 gives 2.2.
        if (w < 0) w = Mathf.Max(1.2f, size * 0.11f);
        float x = x0;
        foreach (char ch in s) {
            Vector2[][] strokes = VectorFont.Get(ch);
            // Characters with no strokes still advance, so they leave a gap.
            if (strokes != null) {
                foreach (Vector2[] st in strokes) {
                    for (int i = 0; i < st.Length - 1; i++) {
                        Line(new Vector2(x + st[i].x * cell, pos.y + st[i].y * cell),
                             new Vector2(x + st[i + 1].x * cell, pos.y + st[i + 1].y * cell), c, w);
                    }
                }
            }
            x += 6 * cell;
        }
        return total;
    }

    // Emit everything accumulated this frame through GL in normalized
    // orthographic coordinates.
    public static void Flush() {
        // Created on the first Flush and kept for the rest of the process. HideAndDontSave keeps
        // the material out of the scene and from being unloaded with it.
        if (mat == null) {
            // Load the line shader from Resources; fall back to the built-in
            // colored shader if it's missing.
            var sh = Resources.Load<Shader>("ArcadeLine");
            if (sh == null) sh = Shader.Find("Hidden/Internal-Colored");
            mat = new Material(sh);
            mat.hideFlags = HideFlags.HideAndDontSave;
        }
        GL.PushMatrix();
        GL.LoadOrtho();
        // Pass 1 draws only the dim rectangle; all buffered geometry uses pass 0.
        if (dimQ < 0) {
            mat.SetPass(0);
            Emit(0, tc.Count, 0, qc.Count);
        } else {
            // World pass, then the dim rect, then the overlays on top of the
            // dim.
            mat.SetPass(0);
            Emit(0, dimT, 0, dimQ);
            mat.SetPass(1);
            GL.Begin(GL.QUADS);
            GL.Color(new Color(0f, 0f, 0f, dimA));
            // Full-screen quad in 0..1 ortho space, black at alpha dimA.
            GL.Vertex3(0f, 0f, 0f); GL.Vertex3(1f, 0f, 0f); GL.Vertex3(1f, 1f, 0f); GL.Vertex3(0f, 1f, 0f);
            GL.End();
            mat.SetPass(0);
            Emit(dimT, tc.Count, dimQ, qc.Count);
        }
        GL.PopMatrix();
    }
    static void Emit(int t0, int t1, int q0, int q1) {
        // Within each range triangles are emitted before quads, so fills sit under lines drawn in
        // the same range.
        if (t1 > t0) {
            GL.Begin(GL.TRIANGLES);
            for (int i = t0; i < t1; i++) {
                GL.Color(tc[i]);
                for (int k = 0; k < 3; k++) {
                    Vector2 p = tv[i * 3 + k];
                    GL.Vertex3(p.x * (1f / W), p.y * (1f / H), 0f);
                }
            }
            GL.End();
        }
        if (q1 > q0) {
            GL.Begin(GL.QUADS);
            for (int i = q0; i < q1; i++) {
                GL.Color(qc[i]);
                for (int k = 0; k < 4; k++) {
                    Vector2 p = qv[i * 4 + k];
                    GL.Vertex3(p.x * (1f / W), p.y * (1f / H), 0f);
                }
            }
            GL.End();
        }
    }
}

// ===== game base ===========================================================

public abstract class Game {
    /// <summary>
    /// Shared by every game; Start copies it into Lives.
    /// </summary>
    public static int StartLives = 3;
    public int Score, Lives, Level, High;
    public bool Over;
    public int ShotsFired, Hits;
    public bool HudDrawn;
    protected float time;
    /// <summary>
    /// nextBonus is the next score threshold, and bonusStep &lt;= 0 disables bonuses. Start leaves
    /// both untouched, so Begin has to set them.
    /// </summary>
    protected int nextBonus, bonusStep;
    // Extra life every bonusStep points; 0 = off. Games may override OnBonus.
    protected virtual void OnBonus() { Lives++; Sfx.Play("extra", 0.5f); }

    public abstract string Title { get; }
    public abstract string Tagline { get; }
    public abstract string[] Help { get; }
    public abstract Color Accent { get; }

    protected abstract void Begin();
    protected abstract void Tick(float dt);
    public abstract void Render();
    public abstract void DrawIcon(Vector2 c, float s, float t);

    public void Start() {
        // Level and High are not reset here. High survives across runs and Level is left to Begin.
        Score = 0; Over = false; ShotsFired = Hits = 0; HudDrawn = false; time = 0; Lives = StartLives;
        Begin();
    }
    public void Step(float dt) {
        time += dt;
        Tick(dt);
    }
    protected void AddScore(int n) {
        Score += n;
        // A loop rather than an if, so one large award crossing several thresholds grants each
        // one. With step 10000 and next 10000, going from 9000 to 31000 grants three lives and
        // leaves nextBonus at 40000.
        while (bonusStep > 0 && Score >= nextBonus) { nextBonus += bonusStep; OnBonus(); }
    }

    // Shared HUD: score top-left, best top-centre, spare lives top-right.
    // lifeIcon(pos) draws one spare - each game supplies its own flavour.
    protected void DrawHud(Color c, System.Action<Vector2> lifeIcon,
                           string info = null) {
        Draw.Text(Score.ToString(), new Vector2(18, 738), 20, c, Align.Left);
        // BEST follows the live score once it passes High, although High itself is not changed
        // here.
        Draw.Text("BEST " + Mathf.Max(High, Score), new Vector2(512, 742), 12, U.A(c, 0.75f),
            Align.Center);
        if (!string.IsNullOrEmpty(info))
            Draw.Text(info, new Vector2(512, 722), 10, U.A(c, 0.6f), Align.Center);
        if (lifeIcon != null) {
            // At most 8 icons, spaced 30 units leftward from x = 1000. The rest appear as a "+n"
            // count right-aligned at x = 750.
            for (int i = Mathf.Min(Lives, 8), k = 0; k < i; k++)
                lifeIcon(new Vector2(1000 - k * 30, 748));
            if (Lives > 8) Draw.Text("+" + (Lives - 8), new Vector2(750, 740), 12, c, Align.Right);
        }
        // Only Start clears this flag.
        HudDrawn = true;
    }

    public abstract Vector2 Probe { get; }
    public abstract void TestInput(int frame);
}
