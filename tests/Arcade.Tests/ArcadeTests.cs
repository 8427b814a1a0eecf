/*
 * Drives the whole Arcade through a Rig that steps the loop frame by frame with scripted keys,
 * mouse and pad, and reads private fields such as sel, help and cur by reflection. Each test
 * starts in an empty folder, so settings begin unset. Storing a qh_ key with a card's index before
 * starting that card lets play run without the how-to card.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>The Arcade's own jobs, through the program as the player joins it.</summary>
public class ArcadeTests
{
    static Game[] Games(Rig r) => r.Get<Game[]>("games");
    static float T(Game g) => Rig.Get<float>(g, "time");

    /// <summary>
    /// Cards are 0-based: RightArrow then Tab reach index 2, and LeftArrow then Enter start
    /// games[1]. Help shows on a game's first start only, not when Space restarts it from the menu.
    /// </summary>
    [Fact]
    public void MenuChoosesACardAndStartsIt_HelpOnFirstStartOnly()
    {
        using var rig = new Rig();
        var games = Games(rig);
        rig.Press(Key.RightArrow); rig.Press(Key.Tab);
        Assert.Equal(2, rig.Get<int>("sel"));
        rig.Press(Key.LeftArrow); rig.Press(Key.Enter);
        Assert.Same(games[1], rig.Cur);
        Assert.True(rig.Get<bool>("help"));
        rig.Press(Key.Escape); rig.Press(Key.Escape); // the first closes the card, the second leaves
        Assert.True(rig.InMenu);
        rig.Press(Key.Space);
        Assert.False(rig.InMenu);
        Assert.Same(games[1], rig.Cur);
        Assert.False(rig.Get<bool>("help"));
        rig.Press(Key.Escape); rig.Press(Key.Digit4);
        Assert.Same(games[3], rig.Cur);
        Assert.True(rig.Get<bool>("help"));
        rig.Press(Key.Escape); rig.Press(Key.Escape);
        // Hovering over card 1 selects index 0 but keeps the menu up; only the tap starts the
        // game.
        Mouse.current.position.Set(new Vector2(112, 400)); // over card 1
        rig.Step();
        Assert.Equal(0, rig.Get<int>("sel"));
        Assert.True(rig.InMenu);
        Rig.Tap(Mouse.current.leftButton);
        Assert.Same(games[0], rig.Cur);
        Assert.False(rig.InMenu);
    }

    /// <summary>
    /// Every setting is expected in PlayerPrefs right after its key is pressed, matching the live
    /// value.
    /// </summary>
    [Fact]
    public void MenuKeysSetSoundSpeedLivesFullScreenAndHelp()
    {
        using var rig = new Rig();
        rig.Press(Key.M);
        Assert.False(Sfx.On);
        Assert.Equal(0, PlayerPrefs.GetInt("sound", 1));
        rig.Press(Key.M);
        Assert.True(Sfx.On);
        Assert.Equal(1, PlayerPrefs.GetInt("sound", 0));
        // F9 cycles the speed index 2, 0, 1 and F8 cycles lives 4, 5, 3, so a fresh start has
        // index 1 and 3 lives.
        foreach (int s in new[] { 2, 0, 1 })
        {
            rig.Press(Key.F9);
            Assert.Equal(s, rig.Get<int>("speedIdx"));
            Assert.Equal(s, PlayerPrefs.GetInt("speed", -1));
        }
        foreach (int n in new[] { 4, 5, 3 })
        {
            rig.Press(Key.F8);
            Assert.Equal(n, Game.StartLives);
            Assert.Equal(n, PlayerPrefs.GetInt("lives", 0));
        }
        rig.Press(Key.F11);
        Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
        rig.Press(Key.F11);
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        rig.Press(Key.F1); rig.Step(30);
        Assert.True(rig.Get<bool>("help"));
        rig.Press(Key.Tab); // only closes the card
        Assert.False(rig.Get<bool>("help"));
        Assert.Equal(0, rig.Get<int>("sel"));
    }

    /// <summary>
    /// 125 frames at 1/60 s is about 2.08 s, past the two-second window. So the third Escape only
    /// arms, and the fourth makes Press return false as the loop quits.
    /// </summary>
    [Fact]
    public void EscTwiceWithinTwoSecondsQuits()
    {
        using var rig = new Rig();
        Assert.True(rig.Press(Key.Escape));
        Assert.True(rig.Step(125));
        Assert.True(rig.Press(Key.Escape)); // the first has lapsed: this one only arms
        Assert.False(rig.Press(Key.Escape));
    }

    [Fact]
    public void PlayRunsAtTheSpeedPausesRestartsAndLeavesKeepingTheBest()
    {
        using var rig = new Rig();
        PlayerPrefs.SetInt("qh_0", 1);
        rig.Press(Key.F9); // FAST
        rig.Press(Key.Digit1);
        Game g = rig.Cur;
        float t0 = T(g);
        rig.Step(60);
        // At FAST, 60 frames of 1/60 s move the game clock 1.25 s, a speed factor of 1.25.
        Assert.Equal(1.25f, T(g) - t0, 3);
        rig.Press(Key.P);
        t0 = T(g);
        rig.Step(60);
        Assert.Equal(t0, T(g));
        rig.Press(Key.P);
        Assert.True(T(g) > t0);
        g.Score = 500;
        // F2 restarts with the score below 500 and the clock near zero, while 500 is kept as the
        // best under hi_ plus the title.
        rig.Press(Key.F2);
        Assert.True(g.Score < 500 && T(g) < 0.1f);
        Assert.Equal(500, g.High);
        Assert.Equal(500, PlayerPrefs.GetInt("hi_" + g.Title, 0));
        g.Score = 700;
        rig.Press(Key.Escape);
        Assert.True(rig.InMenu);
        Assert.Equal(700, g.High);
        Assert.Equal(700, PlayerPrefs.GetInt("hi_" + g.Title, 0));
    }

    /// <summary>
    /// A key pressed while unfocused must not restart the frozen clock, and neither may focus
    /// coming back on its own; only a key pressed once focus is back does.
    /// </summary>
    [Fact]
    public void LosingFocusPausesUntilAKeyOnceFocusIsBack()
    {
        using var rig = new Rig();
        PlayerPrefs.SetInt("qh_0", 1);
        rig.Press(Key.Digit1);
        Game g = rig.Cur;
        Host.SetFocus(false);
        rig.Step();
        float t0 = T(g);
        rig.Press(Key.Tab);
        rig.Step(30);
        Host.SetFocus(true);
        rig.Step(30);
        Assert.Equal(t0, T(g));
        rig.Press(Key.Tab);
        Assert.True(T(g) > t0);
    }

    // The BEST line of card 2 and around it, drawn at the same moment of the menu's clock.
    static Color[] Card2(Rig rig)
    {
        // Zeroing menuT makes the animated menu draw the same way each time, so two captures
        // differ only if the card's content did.
        rig.Set("menuT", 0f);
        rig.Step();
        var tex = ScreenCapture.CaptureScreenshotAsTexture();
        // Index i maps to x = 262 + i % 100 and y = 318 + i / 100.
        return Enumerable.Range(0, 100 * 20).Select(i => tex.GetPixel(262 + i % 100, 318 + i / 100)).ToArray();
    }

    // White lines where NEW BEST SCORE stands under GAME OVER.
    static bool NewBestShown()
    {
        var tex = ScreenCapture.CaptureScreenshotAsTexture();
        // Any pixel in the 200 by 16 block with all three channels above 0.9 counts.
        return Enumerable.Range(0, 200 * 16).Any(i => tex.GetPixel(412 + i % 200, 373 + i / 200) is var c && c.r > 0.9f && c.g > 0.9f && c.b > 0.9f);
    }

    /// <summary>
    /// Enter pressed 32 frames (about 0.53 s) after game over is ignored; pressed after 77 frames
    /// (about 1.28 s), it restarts with a lower score.
    /// </summary>
    [Fact]
    public void GameOverSavesAndShowsTheBest_EnterPlaysAgainOnlyAfterTheWait()
    {
        using var rig = new Rig();
        PlayerPrefs.SetInt("qh_1", 1);
        rig.Press(Key.RightArrow);
        var before = Card2(rig);
        rig.Press(Key.Enter);
        Game g = rig.Cur;
        g.Score = 1234;
        g.Over = true;
        rig.Step(30);
        Assert.Equal(1234, g.High);
        Assert.Contains("hi_" + g.Title + "=1234", File.ReadAllLines(Path.Combine(rig.Dir, "PlayerPrefs.txt")));
        Assert.True(NewBestShown());
        rig.Press(Key.Enter);
        Assert.True(g.Over);
        rig.Step(45);
        rig.Press(Key.Enter);
        Assert.False(g.Over);
        Assert.True(g.Score < 1234);
        g.Score = 1234; // a tie with the best is no new best
        g.Over = true;
        rig.Step(2);
        Assert.False(NewBestShown());
        rig.Press(Key.Escape);
        Assert.NotEqual(before, Card2(rig));
    }

    /// <summary>
    /// Sfx.On and StartLives are reset by hand before Start, so the asserts pass only if the values
    /// were reloaded from PlayerPrefs.txt: sound off, speed 2, lives 4, best 900 and card 3
    /// selected.
    /// </summary>
    [Fact]
    public void BestScoresAndSettingsSurviveARestart()
    {
        using var rig = new Rig();
        PlayerPrefs.SetInt("qh_2", 1);
        rig.Press(Key.Digit3);
        rig.Cur.Score = 900;
        rig.Press(Key.Escape);
        rig.Press(Key.M); rig.Press(Key.F9); rig.Press(Key.F8);
        rig.Press(Key.Escape);
        Assert.False(rig.Press(Key.Escape));
        Sfx.On = true;
        Game.StartLives = 3;
        rig.Start();
        Assert.False(Sfx.On);
        Assert.Equal(2, rig.Get<int>("speedIdx"));
        Assert.Equal(4, Game.StartLives);
        Assert.Equal(900, Games(rig)[2].High);
        Assert.Equal(2, rig.Get<int>("sel"));
    }

    /// <summary>
    /// A stick held at 0.9 for 10 frames moves the selection by one card, not one per frame. The
    /// south button starts the game and then fires.
    /// </summary>
    [Fact]
    public void ControllerStickChoosesAndSouthButtonStartsAndFires()
    {
        using var rig = new Rig();
        PlayerPrefs.SetInt("qh_0", 1);
        var pad = Gamepad.Attach();
        pad.leftStick.Set(new Vector2(0.9f, 0));
        rig.Step(10); // held: one step only
        Assert.Equal(1, rig.Get<int>("sel"));
        pad.leftStick.Set(new Vector2(-0.9f, 0));
        rig.Step(10);
        Assert.Equal(0, rig.Get<int>("sel"));
        pad.leftStick.Set(Vector2.zero);
        Rig.Tap(pad.buttonSouth);
        Assert.Same(Games(rig)[0], rig.Cur);
        rig.Step(10);
        Rig.Tap(pad.buttonSouth);
        Assert.True(rig.Cur.ShotsFired > 0);
    }

    /// <summary>
    /// Each name must start some AudioSource, and none may play while Sfx.On is false. Exactly one
    /// source loops, so Single finds the one that Loop drives.
    /// </summary>
    [Fact]
    public void SoundsAreSynthesizedPlayOnlyWhileOnAndTheThrustLoopStartsAndStops()
    {
        using var rig = new Rig();
        var src = rig.Arcade.gameObject.GetComponents<AudioSource>();
        Func<bool> any = () => src.Any(s => s.isPlaying);
        foreach (string n in ("pew pew2 zap launch boom bigboom pop hit warp blip click die thrust hum step "
                              + "extra start wave").Split(' '))
        {
            foreach (var s in src) s.Stop();
            Sfx.Play(n);
            Assert.True(any(), n);
        }
        foreach (var s in src) s.Stop();
        Sfx.On = false;
        Sfx.Play("boom");
        Assert.False(any());
        Sfx.On = true;
        var loop = src.Single(s => s.loop);
        Sfx.Loop("thrust", true);
        Assert.True(loop.isPlaying);
        Sfx.Loop("thrust", false);
        Assert.False(loop.isPlaying);
    }
}
