using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

// A tank battle on a city grid seen from above. Tanks keep to the streets:
// they turn only at crossings and can reverse anywhere. Enemy tanks enter at
// the ends of the streets in waves, hunt the player through the grid and fire
// down any street the player shares with them.
public class IronGrid : Game
{
    const int Cols = 9, Rows = 7;
    const float Gap = 106f;
    const float X0 = 88f, Y0 = 48f;
    const float XMax = X0 + (Cols - 1) * Gap, YMax = Y0 + (Rows - 1) * Gap;
    const float StreetHalf = 18f;
    const float TankR = 13f;
    const float PlayerSpeed = 150f;
    const float ShellSpeed = 560f;
    const float EnemyShellSpeed = 360f;
    const int MaxShells = 2;
    const float FireRepeat = .3f;
    const float StepDist = 28f;
    const float SafeTime = 2.5f;
    const float DeadTime = 2f;
    const float SpawnGap = 1.2f;
    const float WavePause = 1.5f;
    const float TowardChance = .65f;

    /// <summary>
    /// Headings by index: 0 right, 1 up, 2 left, 3 down. (d + 2) % 4 is straight back, and the
    /// drawing angle is d * 90.
    /// </summary>
    static readonly Vector2[] Dirs = { new Vector2(1, 0), new Vector2(0, 1), new Vector2(-1, 0), new Vector2(0, -1) };
    static readonly Vector2[] Hull = { new Vector2(-11, -9), new Vector2(11, -9), new Vector2(11, 9), new Vector2(-11, 9) };
    static readonly Vector2[] TreadL = { new Vector2(-13, 9), new Vector2(13, 9), new Vector2(13, 14), new Vector2(-13, 14) };
    static readonly Vector2[] TreadR = { new Vector2(-13, -9), new Vector2(13, -9), new Vector2(13, -14), new Vector2(-13, -14) };
    static readonly Color EnemyCol = new Color(1f, .3f, .5f);

    class Tank { public Vector2 p; public int dir; public bool enemy; public float fireT, tread; }
    class Shell { public Vector2 p; public int dir; public bool mine; public Tank from; }
    readonly Tank player = new Tank();
    readonly List<Tank> enemies = new List<Tank>();
    readonly List<Shell> shells = new List<Shell>();
    readonly Sparks sparks = new Sparks();
    readonly Popups pops = new Popups();
    readonly bool[] held = new bool[4];
    bool alive;
    float deadT, safeT, fireT, stepAcc, spawnT, waveT, bannerT;
    int toSpawn;

    public override string Title => "IRON GRID";
    public override string Tagline => "HOLD THE CITY STREETS AGAINST WAVES OF TANKS";
    public override Color Accent => new Color(1f, .62f, .2f);
    public override string[] Help => new[] { "TANKS DRIVE ONLY ALONG THE STREETS. THEY TURN AT",
        "THE CROSSINGS AND CAN BACK UP ANYWHERE. SHELLS FLY",
        "STRAIGHT DOWN THE STREET AND STOP AT THE FIRST TANK.",
        "ENEMIES FIRE WHEN YOU ARE AHEAD OF THEM.",
        "CLEAR A WAVE FOR THE NEXT. A NEW TANK EVERY 10000.",
        "",
        "ARROWS OR WASD   DRIVE (TURNS WAIT FOR A CROSSING)",
        "SPACE            FIRE (TWO SHELLS AT A TIME)",
        "CONTROLLER       STICK DRIVES, A FIRES" };

    /// <summary>
    /// Wave 1 sends 6 tanks, two more each wave, up to 20 from wave 8.
    /// </summary>
    int WaveSize => Mathf.Min(4 + 2 * Level, 20);
    /// <summary>
    /// 3 tanks on the grid at once in waves 1 and 2, one more every two waves, up to 6.
    /// </summary>
    int OnGrid => Mathf.Min(3 + (Level - 1) / 2, 6);
    /// <summary>
    /// 78 units per second in wave 1, 8 more a wave, capped at 140 from wave 9.
    /// </summary>
    float EnemySpeed => Mathf.Min(70f + 8f * Level, 140f);
    /// <summary>
    /// Seconds between an enemy's shots: 2.4 in wave 1, down to .8 from wave 9.
    /// </summary>
    float FireGap => Mathf.Max(.8f, 2.6f - .2f * Level);
    /// <summary>
    /// 200 a tank in wave 1, 100 more a wave, capped at 1000.
    /// </summary>
    int Points => 100 * Mathf.Min(Level + 1, 10);
    Color BlockCol => U.Hsv(.58f + .11f * (Level - 1), .45f, .85f);

    static Vector2 Node(int c, int r) => new Vector2(X0 + c * Gap, Y0 + r * Gap);
    /// <summary>
    /// True when v lies on one of the n street lines from o, within a hundredth of a unit.
    /// </summary>
    static bool OnLine(float v, float o, int n)
    {
        float k = (v - o) / Gap;
        int i = Mathf.RoundToInt(k);
        return i >= 0 && i < n && Mathf.Abs(k - i) * Gap < .01f;
    }
    static bool AtCrossing(Vector2 p) => OnLine(p.x, X0, Cols) && OnLine(p.y, Y0, Rows);

    /// <summary>
    /// A tank can head d only along a street it is on, and not out past the edge of the field.
    /// </summary>
    static bool CanGo(Vector2 p, int d)
    {
        var v = Dirs[d];
        if (v.x != 0) return OnLine(p.y, Y0, Rows) && (v.x > 0 ? p.x < XMax - .01f : p.x > X0 + .01f);
        return OnLine(p.x, X0, Cols) && (v.y > 0 ? p.y < YMax - .01f : p.y > Y0 + .01f);
    }

    /// <summary>
    /// Distance from p to the next crossing ahead along d; from a crossing it is the whole Gap.
    /// </summary>
    static float ToCrossing(Vector2 p, int d)
    {
        var v = Dirs[d];
        float c = v.x != 0 ? p.x : p.y, o = v.x != 0 ? X0 : Y0, s = v.x + v.y;
        float k = (c - o) / Gap;
        float next = s > 0 ? Mathf.Floor(k + 1e-4f) + 1 : Mathf.Ceil(k - 1e-4f) - 1;
        return Mathf.Abs(o + next * Gap - c);
    }

    protected override void Begin()
    {
        // Level starts at 0 because NextWave raises it to 1.
        Level = 0;
        nextBonus = bonusStep = 10000;
        enemies.Clear(); sparks.Clear(); pops.Clear();
        stepAcc = fireT = 0;
        Respawn();
        NextWave();
    }

    void NextWave()
    {
        Level++;
        toSpawn = WaveSize;
        spawnT = 1f; waveT = 0; bannerT = 2.2f;
        if (Level > 1) Sfx.Play("wave", .4f);
    }

    /// <summary>
    /// The player comes back at the foot of the middle street, facing up, safe for a moment.
    /// </summary>
    void Respawn()
    {
        alive = true; safeT = SafeTime;
        player.p = Node(Cols / 2, 0); player.dir = 1;
        shells.Clear();
    }

    /// <summary>
    /// Moves a tank along its street and returns the distance covered. At each crossing it
    /// reaches it picks its way on; a player with no way open stops there.
    /// </summary>
    float Drive(Tank t, float dist)
    {
        float moved = 0;
        for (int guard = 0; guard < 4 && dist > 0; guard++)
        {
            if (AtCrossing(t.p))
            {
                int d = t.enemy ? EnemyTurn(t) : PlayerTurn();
                if (d < 0) break;
                t.dir = d;
            }
            if (!CanGo(t.p, t.dir)) break;
            float to = ToCrossing(t.p, t.dir);
            if (dist < to) { t.p += Dirs[t.dir] * dist; moved += dist; break; }
            // Land exactly on the crossing, so the turn test there holds.
            t.p += Dirs[t.dir] * to;
            t.p = Node(Mathf.RoundToInt((t.p.x - X0) / Gap), Mathf.RoundToInt((t.p.y - Y0) / Gap));
            dist -= to; moved += to;
        }
        t.tread += moved;
        return moved;
    }

    /// <summary>
    /// At a crossing a held cross-street direction wins over the street ahead; -1 stops the tank.
    /// </summary>
    int PlayerTurn()
    {
        int dir = player.dir;
        for (int d = 0; d < 4; d++)
            if (held[d] && d % 2 != dir % 2 && CanGo(player.p, d)) return d;
        return held[dir] && CanGo(player.p, dir) ? dir : -1;
    }

    /// <summary>
    /// At a crossing an enemy never turns straight back unless there is no other way. When a
    /// way toward the player is open it takes one 65% of the time, otherwise any open way.
    /// </summary>
    int EnemyTurn(Tank e)
    {
        var open = new List<int>();
        var toward = new List<int>();
        for (int d = 0; d < 4; d++)
        {
            if (d == (e.dir + 2) % 4 || !CanGo(e.p, d)) continue;
            open.Add(d);
            if (Vector2.Dot(Dirs[d], player.p - e.p) > .5f) toward.Add(d);
        }
        if (open.Count == 0) return (e.dir + 2) % 4;
        var pick = toward.Count > 0 && U.Chance(TowardChance) ? toward : open;
        return pick[U.RndI(0, pick.Count)];
    }

    /// <summary>
    /// An enemy sees the player only down its own street, ahead of it: the same row while it
    /// heads across, the same column while it heads up or down.
    /// </summary>
    bool Sees(Tank e)
    {
        if (!alive) return false;
        var v = Dirs[e.dir];
        Vector2 to = player.p - e.p;
        return v.x != 0 ? Mathf.Abs(to.y) < .5f && to.x * v.x > 0 : Mathf.Abs(to.x) < .5f && to.y * v.y > 0;
    }

    void Fire(Tank t, bool mine)
    {
        shells.Add(new Shell { p = t.p + Dirs[t.dir] * (TankR + 6), dir = t.dir, mine = mine, from = t });
        if (mine) { ShotsFired++; Sfx.Play("pew", .3f, .7f); }
        else Sfx.Play("pew2", .2f, .6f);
    }

    /// <summary>
    /// Enemies enter at a street's end on the edge of the field, heading in, at least three
    /// blocks from the player and a block from any other enemy.
    /// </summary>
    void SpawnEnemy()
    {
        for (int tries = 0; tries < 20; tries++)
        {
            int side = U.RndI(0, 4), c, r;
            if (side < 2) { c = U.RndI(0, Cols); r = side == 0 ? 0 : Rows - 1; }
            else { r = U.RndI(0, Rows); c = side == 2 ? 0 : Cols - 1; }
            var p = Node(c, r);
            if ((p - player.p).magnitude < 3 * Gap) continue;
            bool crowded = false;
            foreach (var o in enemies) if ((o.p - p).magnitude < Gap) crowded = true;
            if (crowded) continue;
            int dir = side == 0 ? 1 : side == 1 ? 3 : side == 2 ? 0 : 2;
            enemies.Add(new Tank { p = p, dir = dir, enemy = true, fireT = U.Rnd(.5f, FireGap) });
            sparks.Burst(p, EnemyCol, 10, 120f, .5f);
            Sfx.Play("blip", .35f);
            toSpawn--;
            return;
        }
    }

    void KillEnemy(Tank e, bool award)
    {
        enemies.Remove(e);
        if (award) { AddScore(Points); Hits++; pops.Add(Points.ToString(), e.p, Color.white); }
        sparks.Burst(e.p, EnemyCol, 20, 200f, 1f, 6f);
        Sfx.Play("boom", .45f, 1.2f);
    }

    void KillPlayer()
    {
        alive = false; deadT = DeadTime; Lives--;
        sparks.Burst(player.p, Accent, 30, 260f, 1.4f, 8f);
        sparks.Burst(player.p, Color.white, 14, 120f, 1f, 0f);
        Sfx.Play("die", .5f);
        if (Lives <= 0) Over = true;
    }

    /// <summary>
    /// The first tank a shell meets between a and its new spot, skipping the tank that fired it.
    /// </summary>
    Tank FirstTank(Shell s, Vector2 a)
    {
        var v = Dirs[s.dir];
        float len = (s.p - a).magnitude, best = 1e9f;
        Tank hit = null;
        for (int i = -1; i < enemies.Count; i++)
        {
            var t = i < 0 ? player : enemies[i];
            if (t == s.from || (t == player && !alive)) continue;
            Vector2 rel = t.p - a;
            float along = Vector2.Dot(rel, v), across = Mathf.Abs(rel.x * v.y - rel.y * v.x);
            if (across < TankR && along > -TankR && along < len + TankR && along < best) { best = along; hit = t; }
        }
        return hit;
    }

    protected override void Tick(float dt)
    {
        sparks.Tick(dt); pops.Tick(dt);
        // Sparks and popups keep animating after game over.
        if (Over) return;
        bannerT -= dt;

        if (!alive)
        {
            deadT -= dt;
            if (deadT <= 0) Respawn();
        }
        else
        {
            safeT -= dt;
            held[0] = Inp.Right; held[1] = Inp.Up; held[2] = Inp.Left; held[3] = Inp.DownHeld;
            if (held[0] || held[1] || held[2] || held[3])
            {
                // A held direction on the tank's own street is taken at once, reversing included;
                // a cross-street one waits for the next crossing.
                int back = (player.dir + 2) % 4;
                if (!held[player.dir] && held[back]) player.dir = back;
                stepAcc += Drive(player, PlayerSpeed * dt);
                if (stepAcc >= StepDist) { stepAcc -= StepDist; Sfx.Play("step", .25f); }
            }
            fireT -= dt;
            // A fresh press always fires; holding repeats every FireRepeat seconds.
            if (Inp.FireDown || (Inp.Fire && fireT <= 0))
            {
                fireT = FireRepeat;
                int mine = 0;
                foreach (var s in shells) if (s.mine) mine++;
                if (mine < MaxShells) Fire(player, true);
            }
        }

        spawnT -= dt;
        if (toSpawn > 0 && spawnT <= 0 && enemies.Count < OnGrid) { spawnT = SpawnGap; SpawnEnemy(); }

        foreach (var e in enemies)
        {
            // Two enemies meeting nose to tank both back off.
            foreach (var o in enemies)
                if (o != e && (o.p - e.p).magnitude < 2 * TankR + 6 && Vector2.Dot(o.p - e.p, Dirs[e.dir]) > 0)
                { e.dir = (e.dir + 2) % 4; break; }
            Drive(e, EnemySpeed * dt);
            e.fireT -= dt;
            if (e.fireT <= 0 && Sees(e)) { e.fireT = FireGap; Fire(e, false); }
        }

        for (int i = shells.Count - 1; i >= 0; i--)
        {
            var s = shells[i];
            Vector2 a = s.p;
            s.p += Dirs[s.dir] * (s.mine ? ShellSpeed : EnemyShellSpeed) * dt;
            var hit = FirstTank(s, a);
            // A shell stops at the first tank it meets. Enemy shells spare other enemies, and a
            // safe player just soaks them up.
            if (hit == player) { if (safeT <= 0) KillPlayer(); }
            else if (hit != null && s.mine) KillEnemy(hit, true);
            if (hit != null || s.p.x < X0 - 30 || s.p.x > XMax + 30 || s.p.y < Y0 - 30 || s.p.y > YMax + 30)
                shells.RemoveAt(i);
        }

        // Running into an enemy costs the player a tank and wrecks the enemy, scoring nothing.
        if (alive && safeT <= 0 && !Over)
            foreach (var e in enemies)
                if ((e.p - player.p).magnitude < 2 * TankR - 4) { KillEnemy(e, false); KillPlayer(); break; }

        // The next wave follows a short pause once the whole wave is out and destroyed.
        if (toSpawn == 0 && enemies.Count == 0)
        {
            waveT += dt;
            if (waveT > WavePause) NextWave();
        }
    }

    void DrawTank(Vector2 p, float ang, float k, Color c, float tread, float w = 2f)
    {
        Draw.Shape(Hull, p, ang, k, true, c, w);
        Draw.Shape(TreadL, p, ang, k, true, U.A(c, .8f), w * .75f);
        Draw.Shape(TreadR, p, ang, k, true, U.A(c, .8f), w * .75f);
        // Cross marks on the treads roll back as the tank moves.
        for (int i = 0; i < 3; i++)
        {
            float x = 13 - Mathf.Repeat(tread + i * 26f / 3, 26);
            Draw.Line(p + U.Rot(new Vector2(x, 9), ang) * k, p + U.Rot(new Vector2(x, 14), ang) * k, U.A(c, .6f), w * .6f);
            Draw.Line(p + U.Rot(new Vector2(x, -9), ang) * k, p + U.Rot(new Vector2(x, -14), ang) * k, U.A(c, .6f), w * .6f);
        }
        Draw.Circle(p, 6 * k, c, w, 10);
        Draw.Line(p + U.Rot(new Vector2(6, 0), ang) * k, p + U.Rot(new Vector2(19, 0), ang) * k, Color.white, w + .5f);
    }

    public override void Render()
    {
        var bc = BlockCol;
        // The blocks fill the space between the streets; the field's edge is the outer kerb.
        for (int c = 0; c < Cols - 1; c++)
            for (int r = 0; r < Rows - 1; r++)
            {
                var b = new Rect(X0 + c * Gap + StreetHalf, Y0 + r * Gap + StreetHalf, Gap - 2 * StreetHalf, Gap - 2 * StreetHalf);
                Draw.FillRect(b, U.A(bc, .07f));
                Draw.Rect(b, U.A(bc, .6f), 1.5f);
            }
        Draw.Rect(new Rect(X0 - StreetHalf, Y0 - StreetHalf, XMax - X0 + 2 * StreetHalf, YMax - Y0 + 2 * StreetHalf), U.A(bc, .8f), 2f);
        // One faint dash down the middle of each stretch of street.
        for (int c = 0; c < Cols; c++)
            for (int r = 0; r < Rows; r++)
            {
                var n = Node(c, r);
                if (c < Cols - 1) Draw.Line(n + new Vector2(Gap * .4f, 0), n + new Vector2(Gap * .6f, 0), U.A(bc, .2f), 1.2f);
                if (r < Rows - 1) Draw.Line(n + new Vector2(0, Gap * .4f), n + new Vector2(0, Gap * .6f), U.A(bc, .2f), 1.2f);
            }

        foreach (var s in shells)
        {
            var c = s.mine ? Color.white : EnemyCol;
            Draw.Line(s.p, s.p - Dirs[s.dir] * 9, U.A(c, .6f), 2f);
            Draw.Dot(s.p, c, 4.5f);
        }

        foreach (var e in enemies) DrawTank(e.p, e.dir * 90, 1, EnemyCol, e.tread);
        // Blinks while safe after a respawn.
        if (alive && (safeT <= 0 || U.Blink(time, 10f))) DrawTank(player.p, player.dir * 90, 1, Accent, player.tread, 2.2f);

        sparks.Render(); pops.Render();

        if (bannerT > 0) Draw.Text("WAVE " + Level, new Vector2(512, 400), 26, Accent, Align.Center, 2.5f);
        DrawHud(Accent, p => DrawTank(p + new Vector2(0, -6), 90, .5f, Accent, 0, 1.4f), "WAVE " + Level);
    }

    public override void DrawIcon(Vector2 c, float s, float t)
    {
        // Icon coordinates are laid out for a size of 60: one crossing, four block corners, and a
        // tank that drives in from the left, turns up and fires.
        float k = s / 60f;
        var bc = U.Hsv(.58f, .45f, .85f);
        for (int i = 0; i < 4; i++)
            Draw.Rect(new Rect(c.x + (i % 2 == 0 ? -50 : 14) * k, c.y + (i < 2 ? -50 : 14) * k, 36 * k, 36 * k), U.A(bc, .7f), 1.5f);
        float ph = Mathf.Repeat(t * .4f, 1f);
        bool up = ph >= .5f;
        var p = c + (up ? new Vector2(0, (ph - .5f) * 60) : new Vector2(-50 + ph * 100, 0)) * k;
        DrawTank(p, up ? 90 : 0, k * .8f, Accent, t * 40, 1.8f);
        if (up)
        {
            var shell = p + new Vector2(0, 18 + Mathf.Repeat(t * 120, 40)) * k;
            Draw.Dot(shell, Color.white, 4f);
        }
    }

    public override Vector2 Probe => player.p;

    public override void TestInput(int f)
    {
        var keys = new List<Key>();
        // Up the middle street, then right at the next crossing, firing in bursts of five frames.
        if (f < 70) keys.Add(Key.UpArrow);
        else if (f < 140) keys.Add(Key.RightArrow);
        if ((f / 5) % 2 == 0) keys.Add(Key.Space);
        Inp.Inject(keys.ToArray());
    }
}
