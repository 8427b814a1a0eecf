/*
 * A wave-based defence game running on the Game base class. Falling streaks head for six domes or
 * three towers. The player moves a sight and launches interceptors, which turn into growing
 * bursts. A streak or cruiser inside a harmful burst is destroyed and leaves a smaller harmful
 * burst of its own, so kills can chain. Tick runs each frame: input, interceptor flight, burst
 * ageing, spawning, the cruiser from wave 2, streak movement, collisions, and the end-of-wave
 * check. That check switches into a tally phase, which ends the game or calls StartWave. Render
 * only reads this shared state, and Begin must run first to set it up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class Skyshield : Game
{
    const float GroundY = 70;
    const float TowerTop = 108f;
    /// <summary>
    /// Hz and Scale are used only by StreakSpeed, turning a base factor into units per second; at
    /// Level 1 that is 1.1 * 4 * 20 = 88.
    /// </summary>
    const float Hz = 20f;
    const float Scale = 4f;
    /// <summary>
    /// Interceptor speeds are in units per second because Tick multiplies them by dt; Launch gives
    /// tower 1 MidSpeed and the two outer towers SideSpeed.
    /// </summary>
    const float MidSpeed = 936f;
    const float SideSpeed = 388f;
    const float CruiserSpeed = 72f;
    const float CrossSpeed = 700f;
    const float BurstR = 46f;
    const float ChainR = 24f;
    /// <summary>
    /// Burst lifetime phases in seconds, 1.15 s in total; BurstRadius turns them into a radius and
    /// Tick removes a burst once its age passes the sum.
    /// </summary>
    const float Grow = 0.45f, Hold = 0.25f, Shrink = 0.45f;
    /// <summary>
    /// Array indices double as target ids: domes are 0 to 5 and towers 6 to 8, as TargetPos maps
    /// them.
    /// </summary>
    static readonly float[] TowerX = { 90, 512, 934 };
    static readonly float[] DomeX = { 200, 285, 370, 654, 739, 824 };
    const int AmmoPerTower = 10;

    readonly bool[] domeAlive = new bool[6];
    readonly bool[] towerAlive = new bool[3];
    readonly int[] ammo = new int[3];
    /// <summary>
    /// Spare domes granted by OnBonus; StartWave spends them on destroyed domes, and while any
    /// remain the tally check cannot end the game.
    /// </summary>
    int banked;
    Vector2 cross;
    class Interceptor { public Vector2 from, p, target; public float speed; }
    class Burst { public Vector2 p; public float t, maxR; public bool harmless; public Color c; }
    /// <summary>
    /// splitY is the height below which a splitting streak spawns extra streaks; targetIdx uses the
    /// dome/tower id scheme above.
    /// </summary>
    class Streak { public Vector2 from, p, target; public float speed; public bool canSplit; public float splitY; public bool seeker; public int targetIdx; }
    class Cruiser { public Vector2 p; public float vx; public int drops; public float dropT; }
    readonly List<Interceptor> outgoing = new List<Interceptor>();
    readonly List<Burst> bursts = new List<Burst>();
    readonly List<Streak> streaks = new List<Streak>();
    Cruiser cruiser;
    readonly Sparks sparks = new Sparks();
    readonly Popups pops = new Popups();
    /// <summary>
    /// Streaks still to be released this wave, and seekers still owed; seekers are drawn from both
    /// the grouped spawns and a later top-up.
    /// </summary>
    int toSpawn, seekersLeft;
    float spawnT, cruiserT, bannerT, tallyT;
    bool tallying;
    /// <summary>
    /// Snapshot taken when the wave ends, so the tally text stays fixed while Render reveals it
    /// over time.
    /// </summary>
    int tallyAmmo, tallyDomes, tallyBonus;

    public override string Title => "SKYSHIELD";
    public override string Tagline => "GUARD SIX DOMES FROM THE FALLING STREAKS";
    public override Color Accent => new Color(1f, .78f, .30f);
    public override string[] Help => new[] { "STREAKS FALL TOWARD YOUR DOMES. AIM THE SIGHT AND", "LAUNCH: THE BLAST CLOUD DESTROYS WHAT FLIES INTO IT.", "EACH TOWER HOLDS 10 INTERCEPTORS PER WAVE.", "THE MIDDLE TOWER'S INTERCEPTORS ARE FASTEST.", "A NEW DOME EVERY 10000 POINTS.", "MOUSE OR ARROWS    AIM", "Z  X  C            LAUNCH LEFT  MIDDLE  RIGHT", "SPACE OR CLICK     LAUNCH FROM THE NEAREST TOWER", "CONTROLLER: STICK AIMS, A NEAREST, LB Y RB TOWERS" };

    /// <summary>
    /// Integer division raises the multiplier every three waves: Levels 1 to 3 give 1, Levels 4 to
    /// 6 give 2, and it caps at 5 from Level 13.
    /// </summary>
    int Mult => Mathf.Min(1 + (Level - 1) / 3, 5);
    /// <summary>
    /// Grows by 0.1 per wave until the factor caps at 4.4 on Level 34, which gives 4.4 * 80 = 352
    /// units per second.
    /// </summary>
    float StreakSpeed => Mathf.Min(1.1f + 0.1f * (Level - 1), 4.4f) * Scale * Hz;
    Color StreakCol => U.Hsv(0.98f + 0.17f * (Level - 1), 0.85f, 1);
    /// <summary>
    /// (Level - 1) / 2 is integer division, so the ground colour changes every two waves.
    /// </summary>
    Color GroundCol => U.Hsv(0.08f + 0.31f * ((Level - 1) / 2), 0.7f, 1f);

    protected override void Begin()
    {
        // Level starts at 0 because StartWave increments it before use, making the first wave 1.
        Level = 0; banked = 0;
        // Bonus threshold and step both start at 10000 points, matching the help text.
        nextBonus = bonusStep = 10000;
        for (int i = 0; i < 6; i++) domeAlive[i] = true;
        cross = new Vector2(512, 400);
        sparks.Clear(); pops.Clear();
        StartWave();
    }

    /// <summary>
    /// An earned dome is banked rather than placed at once; it is only spent at the next StartWave.
    /// </summary>
    protected override void OnBonus() { banked++; Sfx.Play("extra", .5f); }

    void StartWave()
    {
        Level++;
        for (int i = 0; i < 3; i++) { towerAlive[i] = true; ammo[i] = AmmoPerTower; }
        // Revives destroyed domes from the lowest index up while spares last; any spares left over
        // stay banked.
        for (int i = 0; i < 6 && banked > 0; i++)
            if (!domeAlive[i]) { domeAlive[i] = true; banked--; }
        // Ten streaks on wave 1, two more each wave, capped at 30 from wave 11.
        toSpawn = Mathf.Min(10 + 2 * (Level - 1), 30);
        // Seekers start on wave 5: one on waves 5 and 6, two on 7 and 8, three on 9 and 10, and
        // four from wave 11.
        seekersLeft = Level >= 5 ? Mathf.Min(1 + (Level - 5) / 2, 4) : 0;
        spawnT = 2.2f; cruiserT = U.Rnd(8, 14); cruiser = null;
        outgoing.Clear(); bursts.Clear(); streaks.Clear(); tallying = false;
        bannerT = 2.2f;
        // Lives counts live domes only; towers never count toward it.
        UpdateLives();
    }

    void UpdateLives()
    {
        int n = 0; foreach (var d in domeAlive) if (d) n++; Lives = n;
    }

    float BurstRadius(Burst b)
    {
        // Linear growth, then a plateau, then linear shrink. For maxR 46, t = 0.225 gives 23, and
        // t = 0.925 gives 46 * (1 - 0.225 / 0.45) = 23.
        if (b.t < Grow) return b.maxR * (b.t / Grow);
        if (b.t < Grow + Hold) return b.maxR;
        return b.maxR * Mathf.Max(0, 1f - (b.t - Grow - Hold) / Shrink);
    }

    void Launch(int tower)
    {
        // Checking tower < 0 catches the -1 that NearestTower returns when no live tower has ammo.
        if (tower < 0 || !towerAlive[tower] || ammo[tower] <= 0) { Sfx.Play("click", .4f); return; }
        ammo[tower]--;
        var from = new Vector2(TowerX[tower], TowerTop);
        // The target is copied from the sight at launch, so moving the sight afterwards does not
        // steer this interceptor.
        outgoing.Add(new Interceptor { from = from, p = from, target = cross,
            speed = tower == 1 ? MidSpeed : SideSpeed });
        ShotsFired++;
        Sfx.Play("launch", .3f, tower == 1 ? 1.3f : 1f);
    }

    int NearestTower(float x)
    {
        // Only live towers with ammo qualify. The strict < keeps the lower index on a tie: at x =
        // 301, towers 0 and 1 are both 211 away, so tower 0 wins.
        int best = -1; float bd = 1e9f;
        for (int i = 0; i < 3; i++)
            if (towerAlive[i] && ammo[i] > 0 && Mathf.Abs(TowerX[i] - x) < bd) { bd = Mathf.Abs(TowerX[i] - x); best = i; }
        return best;
    }

    /// <summary>
    /// Dome targets sit at y 76; tower targets at TowerTop - 6 = 102.
    /// </summary>
    Vector2 TargetPos(int idx) =>
        idx < 6 ? new Vector2(DomeX[idx], 76) : new Vector2(TowerX[idx - 6], TowerTop - 6);

    void SpawnStreak(Vector2 from, bool seeker)
    {
        // 60% of streaks aim at a random dome and 40% at a random tower, without checking whether
        // that target is still standing.
        int target = U.Chance(0.6f) ? U.RndI(0, 6) : 6 + U.RndI(0, 3);
        streaks.Add(new Streak {
            from = from, p = from, target = TargetPos(target), targetIdx = target,
            seeker = seeker,
            speed = StreakSpeed * (seeker ? 0.9f : 1f),
            canSplit = !seeker && Level >= 2 && U.Chance(Mathf.Min(0.10f + 0.03f * Level, 0.35f)),
            splitY = U.Rnd(330, 520)
        });
    }

    /// <summary>
    /// Removes by reference, which Tick's backward streak loop tolerates because only the current
    /// element is removed. Every destroyed streak leaves a harmful ChainR burst, which is what lets
    /// kills chain.
    /// </summary>
    void DestroyStreak(Streak s, bool award)
    {
        streaks.Remove(s);
        if (award)
        {
            // A seeker is worth 200 and a plain streak 30, times Mult; with Mult 2 a seeker pays
            // 400.
            int p = (s.seeker ? 200 : 30) * Mult;
            AddScore(p); Hits++;
            if (s.seeker) pops.Add(p.ToString(), s.p, Color.white);
        }
        bursts.Add(new Burst { p = s.p, maxR = ChainR, c = StreakCol });
        Sfx.Play("pop", .25f, .8f);
    }

    protected override void Tick(float dt)
    {
        sparks.Tick(dt); pops.Tick(dt);
        // Sparks and popups keep ticking after game over so their effects finish.
        if (Over) return;
        bannerT -= dt;

        if (tallying)
        {
            // The tally phase lasts 3.2 s. Only here can the game end, and only with no domes and
            // no spares, so a wave keeps playing even after every dome is lost.
            tallyT += dt;
            if (tallyT > 3.2f)
            {
                UpdateLives();
                if (Lives == 0 && banked == 0) { Over = true; return; }
                StartWave();
            }
            return;
        }

        // Sight.
        if (Inp.MouseMoved) cross = Inp.MousePos;
        // A mouse move sets the sight absolutely; stick or arrow input then adds velocity on top.
        cross += Inp.Move * CrossSpeed * dt;
        cross.x = Mathf.Clamp(cross.x, 10, 1024 - 10);
        // The y range of 140 to 720 keeps the sight above the towers and domes.
        cross.y = Mathf.Clamp(cross.y, 140, 760 - 40);

        if (Inp.Down(Key.Z)) Launch(0);
        if (Inp.Down(Key.X)) Launch(1);
        if (Inp.Down(Key.C)) Launch(2);
        // Fire or left click uses the tower nearest the sight's x; right click always uses the
        // middle tower.
        if (Inp.FireDown || Inp.MouseDown(0)) Launch(NearestTower(cross.x));
        if (Inp.MouseDown(1)) Launch(1);

        // The backward loop lets RemoveAt run without skipping elements.
        for (int i = outgoing.Count - 1; i >= 0; i--)
        {
            var m = outgoing[i];
            m.p = Vector2.MoveTowards(m.p, m.target, m.speed * dt);
            // MoveTowards lands exactly on the target, so this triggers on the frame the
            // interceptor arrives.
            if ((m.p - m.target).sqrMagnitude < 1f)
            {
                outgoing.RemoveAt(i);
                bursts.Add(new Burst { p = m.target, maxR = BurstR, c = Color.white });
                Sfx.Play("boom", .3f, 1.4f);
            }
        }

        for (int i = bursts.Count - 1; i >= 0; i--)
        {
            bursts[i].t += dt;
            if (bursts[i].t > Grow + Hold + Shrink) bursts.RemoveAt(i);
        }

        if (toSpawn > 0)
        {
            spawnT -= dt;
            // A group is released when the timer runs out, or early when fewer than two streaks
            // remain and the timer is under 1.5 s.
            if (spawnT <= 0 || (streaks.Count < 2 && spawnT < 1.5f))
            {
                int group = Mathf.Min(toSpawn, U.RndI(2, 6));
                for (int i = 0; i < group; i++)
                {
                    // Each streak in a group has a 30% chance to be a seeker while seekers are
                    // still owed.
                    bool sk = seekersLeft > 0 && U.Chance(.3f);
                    if (sk) seekersLeft--;
                    SpawnStreak(new Vector2(U.Rnd(20, 1024 - 20), 760), sk);
                }
                toSpawn -= group;
                // Gap between groups: 5.7 s on Level 1, shrinking 0.3 s per wave to a 2.5 s floor
                // from Level 12.
                spawnT = Mathf.Max(2.5f, 6f - Level * .3f);
            }
        }
        // Leftover seekers come in once the rest are out.
        if (toSpawn == 0 && seekersLeft > 0) { seekersLeft--; SpawnStreak(new Vector2(U.Rnd(20, 1024 - 20), 760), true); }

        // A cruiser appears only from wave 2, and a new one only while streaks remain to spawn;
        // its timer counts only while none is present.
        if (Level >= 2)
        {
            if (cruiser == null && toSpawn > 0)
            {
                cruiserT -= dt;
                if (cruiserT <= 0)
                {
                    bool r = U.Chance(.5f);
                    // Enters from whichever side was chosen, just off screen, at a height between
                    // 430 and 520.
                    cruiser = new Cruiser { p = new Vector2(r ? -30 : 1024 + 30, U.Rnd(430, 520)),
                        vx = r ? CruiserSpeed : -CruiserSpeed, drops = 2, dropT = U.Rnd(1.5f, 3f) };
                    cruiserT = U.Rnd(12, 18);
                }
            }
            else if (cruiser != null)
            {
                cruiser.p.x += cruiser.vx * dt;
                cruiser.dropT -= dt;
                // Drops at most two streaks, and only while between x 40 and 984, so every drop
                // starts on screen.
                if (cruiser.dropT <= 0 && cruiser.drops > 0 && cruiser.p.x > 40 && cruiser.p.x < 984)
                { cruiser.drops--; cruiser.dropT = U.Rnd(1.5f, 3f); SpawnStreak(cruiser.p, false); }
                if (cruiser.p.x < -40 || cruiser.p.x > 1064) cruiser = null;
            }
        }

        for (int i = streaks.Count - 1; i >= 0; i--)
        {
            if (i >= streaks.Count) continue;
            var s = streaks[i];
            Vector2 to = s.target - s.p;
            // The direction is recomputed toward a fixed target each frame, so a streak only
            // leaves its straight line when a seeker dodges.
            Vector2 dir = to.normalized;
            if (s.seeker)
            {
                foreach (var b in bursts)
                {
                    // A seeker within a burst's radius plus 50 sidesteps perpendicular to its
                    // path, away from that burst's centre, at 120 units/s. The +0.01 breaks an
                    // exact tie, and several nearby bursts push cumulatively.
                    float r = BurstRadius(b) + 50;
                    Vector2 away = s.p - b.p;
                    if (away.sqrMagnitude < r * r)
                    {
                        var perp = new Vector2(-dir.y, dir.x);
                        s.p += perp * Mathf.Sign(Vector2.Dot(perp, away) + .01f) * 120 * dt;
                    }
                }
            }
            s.p += dir * s.speed * dt;

            // Streaks fall from y 760, so passing below splitY means moving down past it.
            if (s.canSplit && s.p.y < s.splitY)
            {
                s.canSplit = false;
                int k = U.RndI(1, 3);
                for (int j = 0; j < k; j++) SpawnStreak(s.p, false);
                // The new streaks start exactly at s.p, so this clears splitting on them and stops
                // a split from cascading.
                foreach (var o in streaks) if (o.from == s.p) o.canSplit = false;
            }

            // Impact is judged on height alone; this runs before the burst check, so a streak that
            // lands is never also counted as shot down.
            if (s.p.y <= s.target.y + 1)
            {
                streaks.RemoveAt(i);
                int t = s.targetIdx;
                // A destroyed tower also loses its ammo. Hitting an already-destroyed target only
                // plays a sound, but it still leaves the harmless burst below.
                if (t < 6 && domeAlive[t]) { domeAlive[t] = false; sparks.Burst(s.target, GroundCol, 30, 200, 1.4f); Sfx.Play("bigboom", .5f); }
                else if (t >= 6 && towerAlive[t - 6]) { towerAlive[t - 6] = false; ammo[t - 6] = 0; sparks.Burst(s.target, Accent, 24, 180, 1.2f); Sfx.Play("bigboom", .45f); }
                else Sfx.Play("boom", .3f);
                bursts.Add(new Burst { p = s.target, maxR = 30, harmless = true, c = StreakCol });
                UpdateLives();
                continue;
            }

            // Harmless impact bursts are skipped, and the break ensures a streak is awarded once
            // even inside several bursts.
            foreach (var b in bursts)
            {
                if (b.harmless) continue;
                float r = BurstRadius(b);
                if ((s.p - b.p).sqrMagnitude < r * r) { DestroyStreak(s, true); break; }
            }
        }

        if (cruiser != null)
            foreach (var b in bursts)
            {
                if (b.harmless) continue;
                // The cruiser gets 12 units of extra hit radius; destroying it scores 150 * Mult
                // and leaves a chaining burst.
                float r = BurstRadius(b) + 12;
                if ((cruiser.p - b.p).sqrMagnitude < r * r)
                {
                    int p = 150 * Mult; AddScore(p); Hits++;
                    pops.Add(p.ToString(), cruiser.p, Color.white);
                    sparks.Burst(cruiser.p, Color.white, 20, 200, 1f);
                    bursts.Add(new Burst { p = cruiser.p, maxR = ChainR, c = Color.white });
                    Sfx.Play("boom", .4f);
                    cruiser = null; break;
                }
            }

        bool active = false;
        foreach (var b in bursts) if (!b.harmless) active = true;
        // The wave ends only once nothing is pending or in flight and no harmful burst remains, so
        // a last chain can still resolve; harmless bursts are ignored.
        if (toSpawn == 0 && seekersLeft == 0 && streaks.Count == 0 && cruiser == null && outgoing.Count == 0 && !active)
        {
            tallying = true; tallyT = 0;
            tallyAmmo = 0;
            for (int i = 0; i < 3; i++) if (towerAlive[i]) tallyAmmo += ammo[i];
            UpdateLives();
            tallyDomes = Lives;
            // Example: 12 interceptors left, 4 domes standing and Mult 2 give (60 + 480) * 2 =
            // 1080.
            tallyBonus = (tallyAmmo * 5 + tallyDomes * 120) * Mult;
            AddScore(tallyBonus);
            Sfx.Play("wave", .4f);
        }
    }

    /// <summary>
    /// Alive draws an 11-point arc with a base line, ribs and a mast, scaled by k; destroyed draws
    /// broken rubble lines instead.
    /// </summary>
    void DrawDome(Vector2 p, bool alive, Color c, float k = 1)
    {
        if (alive)
        {
            var pts = new List<Vector2>();
            for (int a = 0; a <= 10; a++) pts.Add(p + U.Dir(a * 18) * (26 * k));
            Draw.Poly(pts, false, c, 2f);
            Draw.Line(p + new Vector2(-30, 0) * k, p + new Vector2(30, 0) * k, c, 2f);
            for (int q = 1; q < 5; q++)
                Draw.Line(p + new Vector2(-26 + q * 10.4f, 0) * k, p + U.Dir(q * 36) * (26 * k) * .999f, U.A(c, .35f), 1.2f);
            Draw.Line(p + new Vector2(0, 26) * k, p + new Vector2(0, 34) * k, c, 1.5f);
            Draw.Dot(p + new Vector2(0, 34) * k, Color.white, 3);
        }
        else
        {
            Draw.Line(p - new Vector2(26, 0), p + new Vector2(-14, 9), U.A(c, .5f), 2f);
            Draw.Line(p + new Vector2(-14, 9), p + new Vector2(-4, 3), U.A(c, .5f), 2f);
            Draw.Line(p + new Vector2(6, 2), p + new Vector2(14, 11), U.A(c, .5f), 2f);
            Draw.Line(p + new Vector2(14, 11), p + new Vector2(26, 0), U.A(c, .5f), 2f);
        }
    }

    public override void Render()
    {
        var gc = GroundCol;
        // Ground outline: flat at GroundY with a raised plateau at y 88 under each tower.
        var g = new List<Vector2> { new Vector2(0, GroundY) };
        foreach (var tx in TowerX)
        {
            g.Add(new Vector2(Mathf.Max(0, tx - 70), GroundY));
            g.Add(new Vector2(tx - 36, 88));
            g.Add(new Vector2(tx + 36, 88));
            g.Add(new Vector2(Mathf.Min(1024, tx + 70), GroundY));
        }
        g.Add(new Vector2(1024, GroundY));
        Draw.Poly(g, false, gc, 2.5f);
        for (int i = 0; i < 20; i++)
            Draw.Line(new Vector2(i * 54 + 10, 52), new Vector2(i * 54 + 34, 52), U.A(gc, .25f), 1.5f);

        for (int i = 0; i < 6; i++)
            DrawDome(new Vector2(DomeX[i], GroundY), domeAlive[i], new Color(.4f, .85f, 1f));

        for (int i = 0; i < 3; i++)
        {
            var t = new Vector2(TowerX[i], 88);
            if (!towerAlive[i])
            {
                Draw.Text("OUT", t + new Vector2(0, 6), 9, U.A(gc, .6f), Align.Center);
                continue;
            }
            Draw.Line(t, t + new Vector2(0, 20), Accent, 2f);
            Draw.Line(t + new Vector2(-8, 20), t + new Vector2(8, 20), Accent, 2f);
            int left = ammo[i];
            // Rows of 4, 3, 2 and 1 hold exactly AmmoPerTower markers, drawn as a pyramid that
            // empties as ammo drops.
            var rowCap = new int[] { 4, 3, 2, 1 };
            int drawn = 0;
            for (int row = 0; row < 4 && drawn < left; row++)
                for (int x = 0; x < rowCap[row] && drawn < left; x++, drawn++)
                {
                    // Centres each row on the tower; for a row of 4 the offsets are -16.5, -5.5,
                    // 5.5 and 16.5.
                    float px = t.x + (x - (rowCap[row] - 1) * .5f) * 11;
                    float py = 40 - row * 9;
                    var p = new Vector2(px, py + 27);
                    Draw.Line(p + new Vector2(-3, -3), p + new Vector2(0, 3), Color.white, 1.5f);
                    Draw.Line(p + new Vector2(3, -3), p + new Vector2(0, 3), Color.white, 1.5f);
                }
            if (left == 0) Draw.Text("EMPTY", t + new Vector2(0, -28), 8, U.A(Color.white, .6f), Align.Center);
        }

        var sc = StreakCol;
        foreach (var s in streaks)
        {
            Draw.Line(s.from, s.p, U.A(sc, .55f), 1.6f);
            if (s.seeker)
                Draw.Shape(new[] { new Vector2(0, 9), new Vector2(7, 0), new Vector2(0, -9), new Vector2(-7, 0) }, s.p, time * 400, 1, true, Color.white, 2);
            else
                Draw.Dot(s.p, Color.white, 4);
        }

        foreach (var m in outgoing)
        {
            Draw.Line(m.from, m.p, new Color(.4f, .9f, 1f, .7f), 1.6f);
            Draw.Dot(m.p, Color.white, 3.5f);
            Draw.Line(m.target + new Vector2(-6, -6), m.target + new Vector2(6, 6), Accent, 1.5f);
            Draw.Line(m.target + new Vector2(-6, 6), m.target + new Vector2(6, -6), Accent, 1.5f);
        }

        foreach (var b in bursts)
        {
            float r = BurstRadius(b);
            if (r < 1) continue;
            // Harmful bursts cycle hue by time and x position; harmless impact marks keep their
            // stored colour and a fainter fill.
            var c = b.harmless ? b.c : U.Hsv(time * 3 + b.p.x * .01f, .5f, 1);
            Draw.FillCircle(b.p, r, U.A(c, b.harmless ? .25f : .35f), 20);
            Draw.Circle(b.p, r, c, 2f, 20);
        }

        if (cruiser != null)
        {
            Draw.Shape(new[] { new Vector2(-26, 0), new Vector2(-8, 6), new Vector2(8, 6),
                new Vector2(26, 0), new Vector2(10, -4), new Vector2(-10, -4) }, cruiser.p, 0, 1, true, new Color(1, .45f, .8f), 2f);
            // Nose dot sits on the side the cruiser is moving toward.
            Draw.Dot(cruiser.p + new Vector2(Mathf.Sign(cruiser.vx) * 14, 1), Color.white, 3);
        }

        if (!tallying)
        {
            var cc = Color.white;
            Draw.Circle(cross, 10, cc, 1.6f, 16);
            Draw.Line(cross + new Vector2(-18, 0), cross + new Vector2(-12, 0), cc, 1.6f);
            Draw.Line(cross + new Vector2(18, 0), cross + new Vector2(12, 0), cc, 1.6f);
            Draw.Line(cross + new Vector2(0, -18), cross + new Vector2(0, -12), cc, 1.6f);
            Draw.Line(cross + new Vector2(0, 18), cross + new Vector2(0, 12), cc, 1.6f);
        }

        sparks.Render(); pops.Render();

        // The wave banner shows for the 2.2 s set in StartWave, but not during a tally.
        if (bannerT > 0 && !tallying)
        {
            Draw.Text("WAVE " + Level, new Vector2(512, 470), 26, Accent, Align.Center, 2.5f);
            Draw.Text("POINTS X " + Mult, new Vector2(512, 430), 14, Color.white, Align.Center);
        }
        if (tallying)
        {
            Draw.Text("WAVE " + Level + " HELD", new Vector2(512, 500), 24, Accent, Align.Center, 2.5f);
            // Tally lines appear at 0.6, 1.2 and 1.8 s, inside the 3.2 s tally phase.
            if (tallyT > .6f) Draw.Text("INTERCEPTORS LEFT " + tallyAmmo + "  X " + (5 * Mult), new Vector2(512, 450), 13, Color.white, Align.Center);
            if (tallyT > 1.2f) Draw.Text("DOMES STANDING " + tallyDomes + "  X " + (120 * Mult), new Vector2(512, 420), 13, Color.white, Align.Center);
            if (tallyT > 1.8f) Draw.Text("BONUS " + tallyBonus, new Vector2(512, 380), 18, Accent, Align.Center, 2);
        }

        // HUD icon is a dome at 0.45 scale; the spare-dome count appears only while any are
        // banked.
        DrawHud(Accent, p => DrawDome(p + new Vector2(0, -8), true, new Color(.4f, .85f, 1f), .45f),
            "WAVE " + Level + "   POINTS X " + Mult + (banked > 0 ? "   SPARE DOMES " + banked : ""));
    }

    public override void DrawIcon(Vector2 c, float s, float t)
    {
        // Everything scales by k = s / 60. The first streak loops every 2.5 s, the second reaches
        // 70% of its path per loop, and the burst radius pulses with |sin 2t|.
        float k = s / 60;
        DrawDome(c + new Vector2(-22, -30) * k, true, new Color(.4f, .85f, 1f), k * 0.7f);
        DrawDome(c + new Vector2(22, -30) * k, true, new Color(.4f, .85f, 1f), k * 0.7f);
        Draw.Line(c + new Vector2(-50, -30) * k, c + new Vector2(50, -30) * k, Accent, 2f);
        var sc = U.Hsv(.98f, .85f, 1);
        float ph = Mathf.Repeat(t * 0.4f, 1f);
        var from1 = c + new Vector2(-40, 40) * k;
        var to1 = c + new Vector2(10, -25) * k;
        Draw.Line(from1, Vector2.Lerp(from1, to1, ph), U.A(sc, .6f), 1.6f);
        var from2 = c + new Vector2(35, 40) * k;
        var to2 = c + new Vector2(-20, -25) * k;
        Draw.Line(from2, Vector2.Lerp(from2, to2, ph * .7f), U.A(sc, .6f), 1.6f);
        float rr = Mathf.Abs(Mathf.Sin(t * 2)) * 16 * k;
        Draw.Circle(c + new Vector2(8, 16) * k, rr + 1, U.Hsv(t, .5f, 1), 2f, 16);
    }

    /// <summary>
    /// Exposes the sight position to the base class.
    /// </summary>
    public override Vector2 Probe => cross;

    /// <summary>
    /// Scripted input by frame f: up and right for the first 60 frames, Space whenever f % 20 ==
    /// 10, Z at frame 95 and C at frame 125.
    /// </summary>
    public override void TestInput(int f)
    {
        var keys = new List<Key>();
        if (f < 60) { keys.Add(Key.UpArrow); keys.Add(Key.RightArrow); }
        if (f % 20 == 10) keys.Add(Key.Space);
        if (f == 95) keys.Add(Key.Z);
        if (f == 125) keys.Add(Key.C);
        Inp.Inject(keys.ToArray());
    }
}
