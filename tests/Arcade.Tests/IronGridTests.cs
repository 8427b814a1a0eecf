/*
 * Checks IRON GRID on a street grid whose crossings lie 106 pixels apart, starting from (88, 48),
 * first through the Arcade and then on lone games. Enemy builds the private nested Tank by
 * reflection, so each test sets every enemy's place, heading and fire timer.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>IRON GRID: played through the Arcade, then its turning, firing and wave rules.</summary>
public class IronGridTests
{
    const float Gap = 106, X0 = 88, Y0 = 48;
    /// <summary>
    /// Node(4, 0) is (512, 48), on the player's starting street.
    /// </summary>
    static Vector2 Node(int c, int r) => new Vector2(X0 + c * Gap, Y0 + r * Gap);
    static object Player(Game g) => Rig.Get<object>(g, "player");
    static Vector2 P(object tank) => Rig.Get<Vector2>(tank, "p");
    static void Near(Vector2 want, object tank) => Assert.True((P(tank) - want).magnitude < .01f, P(tank) + " not at " + want);

    // Puts an enemy tank on the grid at p heading dir, its next shot fireT away.
    static object Enemy(Game g, Vector2 p, int dir, float fireT)
    {
        var t = Activator.CreateInstance(typeof(IronGrid).GetNestedType("Tank", BindingFlags.NonPublic));
        Rig.Set(t, "p", p); Rig.Set(t, "dir", dir); Rig.Set(t, "enemy", true); Rig.Set(t, "fireT", fireT);
        Play.List(g, "enemies").Add(t);
        return t;
    }

    [Fact]
    public void IronGridDrivesFiresKillsLosesItsTanksAndEnds()
    {
        using var rig = new Rig();
        var g = Play.Start(rig, 4);
        Assert.IsType<IronGrid>(g);
        Rig.Set(g, "spawnT", 1e6f); // only the tanks placed here
        Play.Hold(rig, 20, Key.UpArrow);
        Assert.True(P(Player(g)).y > Y0 + 40);
        Enemy(g, Node(4, 3) + new Vector2(0, 40), 3, 99);
        rig.Press(Key.Space);
        Play.Until(rig, () => g.Score > 0, 60);
        Assert.Equal(200, g.Score);
        Assert.Empty(Play.List(g, "enemies"));
        // For each life, wait until the player is back with safeT run out, then place a firing
        // enemy 160 pixels ahead. Three losses take Lives to 0 and end the game.
        for (int lives = 2; lives >= 0; lives--)
        {
            Play.Until(rig, () => Rig.Get<bool>(g, "alive") && Rig.Get<float>(g, "safeT") <= 0, 400);
            Play.List(g, "enemies").Clear();
            Enemy(g, P(Player(g)) + new Vector2(0, 160), 3, 0); // ahead on the street, facing the player
            Play.Until(rig, () => g.Lives == lives, 90);
            Assert.Equal(lives, g.Lives);
        }
        Assert.True(g.Over);
    }

    [Fact]
    public void IronGridTurnsOnlyAtCrossingsButReversesAtOnce()
    {
        using var rig = new Rig();
        var g = Play.New<IronGrid>();
        Rig.Set(g, "spawnT", 1e6f);
        var me = Player(g);
        // 20 frames of Up give 50 pixels, so the speed is 2.5 pixels a frame.
        Play.Run(g, 20, Key.UpArrow);
        Near(Node(4, 0) + new Vector2(0, 50), me);
        Play.Run(g, 10, Key.RightArrow); // no crossing yet: on up the street
        Near(Node(4, 0) + new Vector2(0, 75), me);
        // 75 + 31 = 106 reaches the crossing, and the rest of the 20 × 2.5 = 50 pixels goes to the
        // right.
        Play.Run(g, 20, Key.RightArrow); // 31 on to the crossing, then 19 to the right
        Near(Node(4, 1) + new Vector2(19, 0), me);
        Assert.Equal(0, Rig.Get<int>(me, "dir"));
        // Reversing needs no crossing: 4 × 2.5 = 10 takes the player from 19 back to 9.
        Play.Run(g, 4, Key.LeftArrow);
        Assert.Equal(2, Rig.Get<int>(me, "dir"));
        Near(Node(4, 1) + new Vector2(9, 0), me);
    }

    [Fact]
    public void IronGridEnemyFiresOnlyWithThePlayerAheadOnItsStreet()
    {
        using var rig = new Rig();
        // 3.5 × 106 = 371 pixels up the street, halfway between crossings.
        var mid = new Vector2(0, 3.5f * Gap);
        // Only an enemy on the player's street that faces toward lower y (dir 3) fires. Facing up
        // (dir 1), or one street over, it holds fire.
        foreach (var (at, dir, fires) in new[] { (Node(4, 0) + mid, 3, true), (Node(4, 0) + mid, 1, false), (Node(5, 0) + mid, 3, false) })
        {
            var g = Play.New<IronGrid>();
            Rig.Set(g, "spawnT", 1e6f);
            Enemy(g, at, dir, 0);
            Play.Run(g, 1);
            Assert.Equal(fires, Play.List(g, "shells").Count == 1);
        }
    }

    [Fact]
    public void IronGridClearedWaveBringsTheNextWithMoreTanks()
    {
        using var rig = new Rig();
        var g = Play.New<IronGrid>();
        Assert.Equal(1, g.Level);
        int first = Rig.Get<int>(g, "toSpawn");
        Rig.Set(g, "toSpawn", 0);
        // One tank still on the grid holds the game at level 1. Once it is cleared, 100 frames
        // bring level 2 with more tanks to spawn.
        Enemy(g, Node(0, 6), 0, 99); // the last of the wave, still on the grid
        Play.Run(g, 120);
        Assert.Equal(1, g.Level);
        Play.List(g, "enemies").Clear();
        Play.Run(g, 100);
        Assert.Equal(2, g.Level);
        Assert.True(Rig.Get<int>(g, "toSpawn") > first);
    }
}
