/*
 * Starts games two ways: Start, Hold and Until go through the Arcade and the real keyboard, while
 * New and Run build one game alone with seed 7 and feed Inp scripted keys each frame. GameTests
 * plays four games through keys, then checks their rules on lone games, reading and writing
 * private fields by reflection. Timers such as droneT or hopT are set to 1e6 to keep the field to
 * what the test places.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>Ways into a game: through the Arcade with keys, or a game of its own stepped frame by frame.</summary>
static class Play
{
    /// <summary>Starts game n (1 to 5) from the menu with its digit; Tab closes the how-to-play card.</summary>
    public static Game Start(Rig rig, int n)
    {
        // Relies on Digit1 to Digit5 being consecutive in Key: n = 3 gives Digit3.
        rig.Press((Key)((int)Key.Digit1 + n - 1));
        rig.Press(Key.Tab);
        return rig.Cur;
    }

    public static void Hold(Rig rig, int frames, params Key[] keys)
    {
        foreach (var k in keys) Keyboard.current[k].Set(1);
        rig.Step(frames);
        foreach (var k in keys) Keyboard.current[k].Set(0);
        // The frame after release lets the game see the keys go up.
        rig.Step();
    }

    /// <summary>Steps the Arcade until done() holds, at most max frames.</summary>
    public static void Until(Rig rig, System.Func<bool> done, int max = 300)
    {
        // Stops when done() holds or after max frames, without asserting; callers check the result
        // themselves.
        for (int i = 0; i < max && !done(); i++) rig.Step();
    }

    public static T New<T>() where T : Game, new()
    {
        // The fixed seed makes each new game's layout repeat, which counts such as the four
        // starting rocks rely on.
        UnityEngine.Random.InitState(7);
        var g = new T();
        g.Start();
        return g;
    }

    /// <summary>Steps a game on its own for n frames with the keys held, as the Arcade's frame feeds Inp.</summary>
    public static void Run(Game g, int n, params Key[] keys)
    {
        Inp.Scripted = true;
        for (int i = 0; i < n; i++)
        {
            Inp.Inject(keys);
            Inp.Update(default);
            g.Step(Rig.Frame);
            Inp.EndFrame();
        }
        // Clearing the keys and Scripted lets later Rig frames read the keyboard again.
        Inp.Inject();
        Inp.Scripted = false;
    }

    public static IList List(object o, string f) => Rig.Get<IList>(o, f);
}

/// <summary>METEOR DRIFT, SPORE FIELD, SKYSHIELD and RIM RUNNER: played through keys, then their rules.</summary>
public class GameTests
{
    static Vector2 V(object o, string f) => Rig.Get<Vector2>(o, f);

    [Fact]
    public void MeteorDriftThrustsFiresBreaksARockAndLosesAShipRammingOne()
    {
        using var rig = new Rig();
        var g = Play.Start(rig, 1);
        Rig.Set(g, "droneT", 1e6f);
        var rocks = Play.List(g, "rocks");
        rocks.Clear();
        rocks.Add(Rig.Call(g, "MakeRock", new Vector2(512, 640), 0, Vector2.zero));
        // After 30 frames of thrust the ship must be above y = 400, and a shot must then break the
        // size-0 rock at (512, 640) for 20 points.
        Play.Hold(rig, 30, Key.UpArrow);
        Assert.True(V(g, "sp").y > 400);
        rig.Press(Key.Space);
        Play.Until(rig, () => g.Score > 0, 60);
        Assert.Equal(20, g.Score);
        Assert.Equal(3, g.Lives);
        rocks.Clear();
        Rig.Set(g, "invulnT", 0f); // the shield after the start is over
        rocks.Add(Rig.Call(g, "MakeRock", V(g, "sp") + new Vector2(0, 110), 0, Vector2.zero));
        // Up stays held so the ship drives into the rock 110 pixels ahead.
        Keyboard.current[Key.UpArrow].Set(1);
        Play.Until(rig, () => g.Lives < 3, 90);
        Assert.Equal(2, g.Lives);
    }

    [Fact]
    public void SporeFieldMovesShootsTheWormAndLosesAPodToIt()
    {
        using var rig = new Rig();
        var g = Play.Start(rig, 2);
        var hp = Rig.Get<int[,]>(g, "hp");
        System.Array.Clear(hp);
        for (int c = 0; c < 5; c++) hp[c, 3] = 4; // enough garden crystals to keep droppers away
        Rig.Set(g, "hopT", 1e6f);
        Play.Hold(rig, 20, Key.RightArrow);
        var pp = V(g, "pp");
        Assert.True(pp.x > 600);
        Keyboard.current[Key.Space].Set(1);
        Play.Until(rig, () => g.Score > 0);
        Keyboard.current[Key.Space].Set(0);
        Assert.True(g.Score >= 10);
        var s = Play.List(g, "segs")[0];
        // Cells are 32 pixels wide. The head goes two columns left of the player in row 1 with dir
        // 1, and it must cost a pod within 60 frames.
        int col = (int)(pp.x / 32);
        foreach (var (f, v) in new[] { ("c", col - 2), ("pc", col - 3), ("r", 1), ("pr", 1), ("dir", 1) }) Rig.Set(s, f, v);
        Play.Until(rig, () => g.Lives < 3, 60);
        Assert.Equal(2, g.Lives);
    }

    // Lays a streak from p straight onto target (0 to 5 domes, 6 to 8 towers).
    static void Streak(Game g, Vector2 p, int target)
    {
        // SpawnStreak appends, so the last streak is the new one; its index and position are set
        // together so they agree.
        Rig.Call(g, "SpawnStreak", p, false);
        var streaks = Play.List(g, "streaks");
        var s = streaks[streaks.Count - 1];
        Rig.Set(s, "targetIdx", target);
        Rig.Set(s, "target", Rig.Call(g, "TargetPos", target));
    }

    [Fact]
    public void SkyshieldAimsLaunchesDestroysAStreakAndLosesADome()
    {
        using var rig = new Rig();
        var g = Play.Start(rig, 3);
        Rig.Set(g, "spawnT", 1e6f);
        Streak(g, new Vector2(512, 640), 7); // down onto the middle tower
        // Ten frames of Up lift the crosshair above y = 500 before the launch. The kill scores 30
        // and all 6 domes stand, which Lives counts.
        Play.Hold(rig, 10, Key.UpArrow);
        Assert.True(V(g, "cross").y > 500);
        rig.Press(Key.Space);
        Play.Until(rig, () => g.Score > 0, 90);
        Assert.Equal(30, g.Score);
        Assert.Equal(6, g.Lives);
        Streak(g, new Vector2(200, 160), 0);
        Play.Until(rig, () => g.Lives < 6, 90);
        Assert.Equal(5, g.Lives);
    }

    // Releases a hook and puts it in lane l at depth z.
    static object Hook(Game g, int l, float z, int kind = 0)
    {
        // Release appends the enemy, which is then moved to lane l at depth z; kind 1 is the
        // splitter.
        Rig.Call(g, "Release");
        var ens = Play.List(g, "ens");
        var e = ens[ens.Count - 1];
        Rig.Set(e, "lane", l); Rig.Set(e, "from", l); Rig.Set(e, "z", z); Rig.Set(e, "kind", kind);
        return e;
    }

    [Fact]
    public void RimRunnerMovesAlongTheRimShootsAHookAndLosesAShipToOne()
    {
        using var rig = new Rig();
        var g = Play.Start(rig, 5);
        Rig.Set(g, "releaseT", 1e6f);
        // One RightArrow moves the ship from lane 0 to lane 1. A hook there at depth .5 is shot
        // for 150, and one at .02 costs a ship.
        rig.Press(Key.RightArrow);
        Assert.Equal(1, Rig.Get<int>(g, "lane"));
        Hook(g, 1, .5f);
        rig.Press(Key.Space);
        Play.Until(rig, () => g.Score > 0, 30);
        Assert.Equal(150, g.Score);
        Hook(g, 1, .02f);
        Play.Until(rig, () => g.Lives < 3, 30);
        Assert.Equal(2, g.Lives);
    }

    [Fact]
    public void RimRunnerPulseClearsTheNearHalfWithTheHooksASplitterLeaves()
    {
        using var rig = new Rig();
        var g = Play.New<RimRunner>();
        // One frame of LeftShift must remove every enemy nearer than .6, leaving only the .8 hook.
        // The score 100 + 150 + 2 × 150 = 550 counts the splitter, the lane-5 hook and the two
        // hooks the splitter leaves.
        Hook(g, 3, .4f, 1);
        Hook(g, 5, .3f);
        Hook(g, 7, .8f);
        Play.Run(g, 1, Key.LeftShift);
        var ens = Play.List(g, "ens").Cast<object>();
        Assert.DoesNotContain(ens, e => Rig.Get<float>(e, "z") < .6f);
        Assert.Single(ens);
        Assert.Equal(100 + 150 + 2 * 150, g.Score);
    }

    [Fact]
    public void MeteorDriftRocksSplitInTwoUntilSmallScoreBySizeAndWavesGrow()
    {
        using var rig = new Rig();
        var g = Play.New<MeteorDrift>();
        Rig.Set(g, "droneT", 1e6f);
        var rocks = Play.List(g, "rocks");
        Assert.Equal(4, rocks.Count);
        int[] pts = { 20, 50, 100 };
        for (int size = 0; size < 3; size++)
        {
            rocks.Clear();
            rocks.Add(Rig.Call(g, "MakeRock", new Vector2(512, 520), size, Vector2.zero));
            int before = g.Score;
            // One Space frame fires and 20 more let the shot land. Sizes 0, 1 and 2 score 20, 50
            // and 100, and the first two split into two rocks of the next size.
            Play.Run(g, 1, Key.Space);
            Play.Run(g, 20);
            Assert.Equal(pts[size], g.Score - before);
            Assert.Equal(size < 2 ? 2 : 0, rocks.Count);
            Assert.All(rocks.Cast<object>(), r => Assert.Equal(size + 1, Rig.Get<int>(r, "size")));
        }
        rocks.Clear();
        // With no rocks left, 130 frames bring level 2 with 6 rocks; from level 9, the next wave
        // has 11.
        Play.Run(g, 130);
        Assert.Equal(2, g.Level);
        Assert.Equal(6, rocks.Count);
        rocks.Clear();
        g.Level = 9;
        Play.Run(g, 130);
        Assert.Equal(11, rocks.Count);
    }

    [Fact]
    public void SporeFieldHitSegmentTurnsToCrystalSplitsTheWormAndScoresHeadOrBody()
    {
        using var rig = new Rig();
        var g = Play.New<SporeField>();
        var hp = Rig.Get<int[,]>(g, "hp");
        System.Array.Clear(hp);
        for (int c = 0; c < 5; c++) hp[c, 3] = 4;
        Rig.Set(g, "hopT", 1e6f);
        Rig.Set(g, "stepT", -1e6f); // the worm holds still
        var segs = Play.List(g, "segs");
        for (int i = 0; i < segs.Count; i++)
            foreach (var (f, v) in new[] { ("c", 21 - i), ("pc", 21 - i), ("r", 10), ("pr", 10) }) Rig.Set(segs[i], f, v);
        var follower = segs[7];
        void Shoot(int col)
        {
            // x = (col + 0.5) × 32 centres the player on the column, e.g. 496 for column 15; the
            // 12 frames after firing let the shot land.
            Rig.Set(g, "pp", new Vector2((col + .5f) * 32, 40));
            Play.Run(g, 1, Key.Space);
            Play.Run(g, 12);
        }
        Shoot(15); // segs[6], a body piece
        Assert.Equal(10, g.Score);
        // The body hit scores 10, leaves 11 segments and cuts the follower loose.
        Assert.Equal(11, segs.Count);
        Assert.Null(Rig.Get<object>(follower, "leader"));
        // The hit cell is now a crystal at 4, and each further shot lowers it to 3, 2, 1 and 0.
        for (int left = 3; left >= 0; left--)
        {
            Shoot(15);
            Assert.Equal(left, hp[15, 10]);
        }
        Assert.Equal(11, g.Score); // only the clearing hit scores
        Shoot(14); // the follower, now a head
        // A head is worth 100: 11 + 100 = 111.
        Assert.Equal(111, g.Score);
    }

    [Fact]
    public void SkyshieldTallyBanksBonusDomesRebuildsThemAndEndsOnlyWithNoneLeft()
    {
        using var rig = new Rig();
        var g = Play.New<Skyshield>();
        var domes = Rig.Get<bool[]>(g, "domeAlive");
        var ammo = Rig.Get<int[]>(g, "ammo");
        // Zeroing toSpawn and seekersLeft ends the wave within one frame.
        void EndWave()
        {
            Rig.Set(g, "toSpawn", 0);
            Rig.Set(g, "seekersLeft", 0);
            Play.Run(g, 1);
            Assert.True(Rig.Get<bool>(g, "tallying"));
        }
        g.Level = 4; // points x2
        domes[1] = domes[4] = false;
        ammo[0] = 10; ammo[1] = 3; ammo[2] = 5;
        Rig.Get<bool[]>(g, "towerAlive")[2] = false;
        g.Score = 9500;
        EndWave();
        // Four domes stand and tower 2 is down, so only ammo 10 + 3 counts: (13 × 5 + 4 × 120) × 2
        // = 1090. That takes the score from 9500 to 10590, with one dome banked.
        Assert.Equal(9500 + ((10 + 3) * 5 + 4 * 120) * 2, g.Score);
        Assert.Equal(1, Rig.Get<int>(g, "banked"));
        // After the tally, level 5 has begun and the banked dome has rebuilt dome 1 but not dome
        // 4, leaving 5 domes as Lives.
        Play.Run(g, 200);
        Assert.Equal(5, g.Level);
        Assert.True(domes[1] && !domes[4]);
        Assert.Equal(5, g.Lives);
        Assert.Equal(0, Rig.Get<int>(g, "banked"));

        // With all domes down, a banked dome keeps the game going on 1 life; losing that dome with
        // none banked ends the game.
        for (int i = 0; i < 6; i++) domes[i] = false;
        Rig.Set(g, "banked", 1);
        EndWave();
        Play.Run(g, 200);
        Assert.False(g.Over);
        Assert.Equal(1, g.Lives);
        domes[0] = false;
        EndWave();
        Play.Run(g, 200);
        Assert.True(g.Over);
    }

    /// <summary>
    /// The dive state is warping. It waits while a drone is still to be released or a hook remains,
    /// and starts once both are none. 120 frames later, level 3's dive ends at level 4 with 1500
    /// points.
    /// </summary>
    [Fact]
    public void RimRunnerDivesOnlyOnceAllDronesAreOutAndDeadAndASpikeEndsTheDive()
    {
        using var rig = new Rig();
        var g = Play.New<RimRunner>();
        bool Diving() => Rig.Get<bool>(g, "warping");
        Rig.Set(g, "toRelease", 1);
        Play.Run(g, 1);
        Assert.False(Diving());
        Rig.Set(g, "toRelease", 0);
        Hook(g, 4, .9f);
        Play.Run(g, 1);
        Assert.False(Diving());
        Play.List(g, "ens").Clear();
        g.Level = 3;
        Play.Run(g, 1);
        Assert.True(Diving());
        Play.Run(g, 120);
        Assert.Equal(1500, g.Score);
        Assert.Equal(4, g.Level);
        Assert.False(Diving());

        g = Play.New<RimRunner>();
        // A spike at depth .5 in the player's lane costs a ship during the dive and scores
        // nothing.
        Rig.Get<float[]>(g, "spike")[Rig.Get<int>(g, "lane")] = .5f;
        Rig.Set(g, "toRelease", 0);
        Play.Run(g, 120);
        Assert.Equal(2, g.Lives);
        Assert.Equal(0, g.Score);
    }
}
