/*
 * Sets up a letterboxed vector display with two cameras and loads sound, speed, lives, best scores
 * and the last selection from PlayerPrefs. Each frame it either runs the game-picker menu or steps
 * and renders the current game. Draw is cleared at the start of Update and flushed once the main
 * camera has drawn. Command-line flags can start a game directly, save a screenshot, or run a
 * scripted self-test. The self-test sets testing, which makes Update skip the menu, pause and
 * global keys and step the game by the fixed U.DT.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>Tiny renderer component that flushes vector lines after the camera has drawn.</summary>
public class VectorRenderer : MonoBehaviour
{
    /// <summary>
    /// Called after the camera this sits on has rendered, so everything queued during Update lands
    /// on top of that camera's cleared frame.
    /// </summary>
    void OnPostRender() { Draw.Flush(); }
}

/// <summary>
/// Main program: builds the camera rig on startup, then runs a game-picker menu and
/// the five vector games (one object, switched by state).
/// </summary>
public class Arcade : MonoBehaviour
{
    public const string Version = "1.01";

    Camera cam;
    Game[] games;
    int sel;
    int curIdx;
    Game cur;
    /// <summary>
    /// autoPaused marks a pause caused by losing window focus, which any key may end, unlike a
    /// pause made with P.
    /// </summary>
    bool inMenu = true, paused, help, autoPaused;
    /// <summary>
    /// Seconds since game over; zero means the first game-over frame has not yet been handled,
    /// which is when the best score is saved.
    /// </summary>
    float overT;
    // The best score when the current game started; only a score above it is a new best.
    int startHigh;
    /// <summary>
    /// menuT drives the menu animation; quitT counts down, and while it is above zero a second Back
    /// press quits.
    /// </summary>
    float menuT, quitT;
    string shotPath, testPath;
    /// <summary>
    /// Zero-based game index from --game, or -1 when the flag is absent.
    /// </summary>
    int argGame = -1;
    bool testing;
    Vector2[] stars;

    void Awake()
    {
        // Keeps Update running while unfocused, which the focus auto-pause check and background
        // screenshot or test runs rely on.
        Application.runInBackground = true;
        QualitySettings.vSyncCount = 1;
        ParseArgs();

        // Background border camera (draws first) and main vector camera (draws on top).
        var bg = new GameObject("BorderCam").AddComponent<Camera>();
        bg.clearFlags = CameraClearFlags.SolidColor;
        bg.backgroundColor = new Color(0.015f, 0.015f, 0.03f, 1f);
        // Culling mask 0 renders no objects, so this camera only clears the whole screen to the
        // border colour, under the main camera at depth 0.
        bg.cullingMask = 0;
        bg.depth = -2;
        bg.orthographic = true;

        cam = new GameObject("MainCam").AddComponent<Camera>();
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = Color.black;
        // Fit shrinks this camera's viewport each frame, so the border camera's colour shows as
        // the letterbox bars.
        cam.cullingMask = 0;
        cam.depth = 0;
        cam.orthographic = true;
        cam.gameObject.AddComponent<VectorRenderer>();
        cam.gameObject.AddComponent<AudioListener>();

        // Custom render pipelines (URP/HDRP) ignore OnPostRender and never call Draw.Flush.
        if (UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline != null)
            UnityEngine.Rendering.RenderPipelineManager.endCameraRendering +=
                (ctx, c) => { if (c == cam) Draw.Flush(); };

        Sfx.Init(gameObject);
        Sfx.On = PlayerPrefs.GetInt("sound", 1) == 1;
        // The clamp keeps a stale or edited pref from indexing outside SpeedNames and Speeds.
        speedIdx = Mathf.Clamp(PlayerPrefs.GetInt("speed", 1), 0, SpeedNames.Length - 1);
        // Clamped to 3–5, the same range the F8 key cycles through.
        Game.StartLives = Mathf.Clamp(PlayerPrefs.GetInt("lives", 3), 3, 5);

        games = new Game[] {
            new MeteorDrift(), new SporeField(), new Skyshield(), new IronGrid(), new RimRunner() };
        // Best scores are keyed by each game's Title, so a game's saved best follows its title
        // string.
        foreach (var g in games) g.High = PlayerPrefs.GetInt("hi_" + g.Title, 0);
        sel = Mathf.Clamp(PlayerPrefs.GetInt("sel", 0), 0, games.Length - 1);

        // The fixed seed gives the same star layout every run, and System.Random leaves
        // UnityEngine.Random's seeding for the games untouched.
        var rnd = new System.Random(3);
        stars = new Vector2[90];
        for (int i = 0; i < stars.Length; i++)
            stars[i] = new Vector2((float)rnd.NextDouble() * U.W, (float)rnd.NextDouble() * U.H);
    }

    void ParseArgs()
    {
        string[] args = Environment.GetCommandLineArgs();
        // Index 0 is the executable path. Each flag takes the next argument through ++i, and a
        // flag with nothing after it is ignored. --game 3 gives index 2, --game 9 is clamped to 4,
        // and a non-number is skipped.
        for (int i = 1; i < args.Length; i++)
        {
            if (args[i] == "--screenshot" && i + 1 < args.Length) shotPath = args[++i];
            else if (args[i] == "--self-test" && i + 1 < args.Length) testPath = args[++i];
            else if (args[i] == "--game" && i + 1 < args.Length
                 && int.TryParse(args[++i], out int g)) argGame = Mathf.Clamp(g - 1, 0, 4);
        }
    }

    void Start()
    {
        // Shot and SelfTest can both run; Shot then leaves quitting to SelfTest.
        if (shotPath != null) StartCoroutine(Shot());
        // A self-test takes precedence over --game, because it starts each game itself.
        if (testPath != null) StartCoroutine(SelfTest());
        else if (argGame >= 0) StartGame(argGame, false);
    }

    void Fit()
    {
        // Max(1, …) avoids dividing by zero when the window reports a zero size.
        float sw = Mathf.Max(1, Screen.width), sh = Mathf.Max(1, Screen.height);
        const float aspect = (float)U.W / U.H;
        float vw = sw, vh = sh;
        // Whichever side is too long is shrunk, and the rest is centred. With a 4:3 target on a
        // 1920x1080 screen, 1.78 > 1.33, so vw = 1440 and the rect is x 0.125, width 0.75, full
        // height.
        if (sw / sh > aspect) vw = sh * aspect; else vh = sw / aspect;
        cam.rect = new Rect((sw - vw) * 0.5f / sw, (sh - vh) * 0.5f / sh, vw / sw, vh / sh);
    }

    void Update()
    {
        // Runs every frame so a resized window or a full screen toggle is followed at once.
        Fit();
        Draw.Clear();
        Inp.Update(cam.pixelRect);
        // Caps a single step at 50 ms, so a stall such as a window drag cannot make the games
        // jump.
        float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);

        // Test frames use the fixed U.DT, ignore pause, help and the menu, and are rendered so
        // Draw.TextCount can be read.
        if (testing)
        {
            if (cur != null) { cur.Step(U.DT); cur.Render(); }
            Inp.EndFrame();
            return;
        }

        Globals();
        if (inMenu) MenuUpdate(dt); else PlayUpdate(dt);
        Inp.EndFrame();
    }

    // Full screen toggle and sound toggle work everywhere.
    void Globals()
    {
        if (Inp.Down(Key.F11))
            Screen.fullScreenMode = Screen.fullScreenMode == FullScreenMode.Windowed
                ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        if (Inp.Down(Key.M))
        {
            Sfx.On = !Sfx.On;
            PlayerPrefs.SetInt("sound", Sfx.On ? 1 : 0);
            if (!Sfx.On) Sfx.StopLoop();
        }
    }

    // ------------------------------------------------------------------ menu

    static float CardX(int i) => 112 + i * 200;

    /// <summary>
    /// SpeedNames and Speeds are parallel arrays indexed by speedIdx; the factor scales only the dt
    /// passed to a running, unpaused game.
    /// </summary>
    static readonly string[] SpeedNames = { "SLOW", "NORMAL", "FAST" };
    static readonly float[] Speeds = { 0.75f, 1f, 1.25f };
    int speedIdx = 1;

    void MenuUpdate(float dt)
    {
        menuT += dt;
        quitT -= dt;
        Cursor.visible = true;

        if (help)
        {
            if (Inp.AnyKeyDown) help = false;
        }
        else
        {
            // Pick a game.
            if (Inp.LeftDown || Inp.UpDown) { sel = (sel + games.Length - 1) % games.Length; Sfx.Play("click", 0.4f); }
            if (Inp.RightDown || Inp.DownDown || Inp.Down(Key.Tab))
            { sel = (sel + 1) % games.Length; Sfx.Play("click", 0.4f); }
            // Relies on Digit1…Digit5 and Numpad1…Numpad5 being consecutive Key values, so keys
            // 1–5 start games 0–4.
            for (int i = 0; i < games.Length; i++)
                if (Inp.Down(Key.Digit1 + i) || Inp.Down(Key.Numpad1 + i))
                { sel = i; StartGame(i, true); return; }
            for (int i = 0; i < games.Length; i++)
            {
                // Must match the card rectangle in DrawMenu. CardX gives centres 112, 312 … 912,
                // so card 0 spans x 24–200.
                Rect card = new Rect(CardX(i) - 88, 300, 176, 230);
                if (card.Contains(Inp.MousePos))
                {
                    // Hover changes the selection only when the mouse moves, so a still cursor
                    // does not undo arrow-key choices.
                    if (Inp.MouseMoved && sel != i) { sel = i; Sfx.Play("click", 0.3f); }
                    if (Inp.MouseDown(0)) { sel = i; StartGame(i, true); return; }
                }
            }
            if (Inp.Confirm || Inp.FireDown) { StartGame(sel, true); return; }

            if (Inp.Down(Key.F1)) help = true;
            if (Inp.Down(Key.F9)) { speedIdx = (speedIdx + 1) % SpeedNames.Length; PlayerPrefs.SetInt("speed", speedIdx); }
            if (Inp.Down(Key.F8))
            { Game.StartLives = Game.StartLives >= 5 ? 3 : Game.StartLives + 1; PlayerPrefs.SetInt("lives", Game.StartLives); }

            // The first Back opens a two-second window, shown in DrawMenu; a second Back inside it
            // quits.
            if (Inp.Back)
            {
                if (quitT > 0) Application.Quit();
                quitT = 2f;
            }
        }

        // The help card is drawn after the menu so it overlays it.
        DrawMenu();
        if (help) DrawHelp(games[sel]);
    }

    void DrawMenu()
    {
        float t = menuT;
        // Drifting starfield — same stars every run, scrolling downward.
        foreach (var s in stars)
        {
            // Alpha swings between 0 and 0.5 with a phase set by x. Repeat wraps y so each star
            // falls 12 units per second and reappears at the top.
            float a = 0.25f + 0.25f * Mathf.Sin(t * 1.7f + s.x * 0.05f);
            Draw.Dot(new Vector2(s.x, Mathf.Repeat(s.y - t * 12, U.H)), new Color(0.6f, 0.7f, 1f, a), 2f);
        }

        Color c1 = U.Hsv(0.55f + 0.05f * Mathf.Sin(t), 0.7f, 1);
        Color c2 = U.Hsv(0.90f + 0.05f * Mathf.Sin(t * 1.3f), 0.8f, 1);
        // Both widths use the same 52/6 factor, so the two words and the underline are centred
        // together as one title.
        float w1 = VectorFont.Width("ARCADE ") * 52f / 6f, w2 = VectorFont.Width("3000") * 52f / 6f;
        float x0 = U.W * 0.5f - (w1 + w2) * 0.5f;
        Draw.Text("ARCADE", new Vector2(x0, 640), 52, c1, Align.Left, 4f);
        Draw.Text("3000", new Vector2(x0 + w1 + 6, 640), 52, c2, Align.Left, 4f);
        Draw.Line(new Vector2(x0, 626), new Vector2(x0 + w1 + w2 + 6, 626), U.A(c1, 0.6f));
        Draw.Text("FIVE GAMES  ONE CABINET", new Vector2(U.W * 0.5f, 596), 13, new Color(0.8f, 0.85f, 1f, 0.8f));
        Draw.Text("VERSION " + Version, new Vector2(U.W - 14, 10), 8, new Color(0.6f, 0.65f, 0.8f, 0.6f), Align.Right);

        for (int i = 0; i < games.Length; i++)
        {
            Game g = games[i];
            bool on = i == sel;
            // The selected card's border pulses between 0.5 and 1 alpha; the others stay at 0.35.
            float pulse = on ? 0.75f + 0.25f * Mathf.Sin(t * 5) : 0.35f;
            float cx = CardX(i);
            Rect card = new Rect(cx - 88, 300, 176, 230);
            Draw.Rect(card, U.A(g.Accent, pulse), on ? 3 : 2);
            if (on) Draw.FillRect(card, U.A(g.Accent, 0.06f));
            Draw.Text((i + 1).ToString(), new Vector2(card.xMin + 8, card.yMax - 22), 12, U.A(g.Accent, 0.7f), Align.Left);
            g.DrawIcon(new Vector2(cx, 445), 62f, t + i * 0.7f);
            Draw.Text(g.Title, new Vector2(cx, 352), 11, on ? Color.white : new Color(0.8f, 0.8f, 0.85f));
            Draw.Text("BEST " + g.High, new Vector2(cx, 322), 9, U.A(g.Accent, 0.8f));
        }

        Game cg = games[sel];
        Draw.Text(cg.Tagline, new Vector2(U.W * 0.5f, 256), 13, cg.Accent);
        var txt = new Color(0.75f, 0.78f, 0.9f, 0.85f);
        Draw.Text("SOUND " + (Sfx.On ? "ON" : "OFF") + " (M)     SPEED " + SpeedNames[speedIdx] + " (F9)"
                  + "     LIVES " + Game.StartLives + " (F8)", new Vector2(U.W * 0.5f, 196), 11, txt);
        Draw.Text("ARROWS CHOOSE   ENTER PLAY   F1 HOW TO PLAY   ESC QUIT", new Vector2(U.W * 0.5f, 92), 11, txt);
        Draw.Text("IN A GAME:  P PAUSE   F2 NEW GAME   ESC MENU   F11 FULL SCREEN",
                  new Vector2(U.W * 0.5f, 64), 10, U.A(txt, 0.6f));
        Draw.Text("CONTROLLER:  STICK CHOOSES   A PLAY   START PAUSE   BACK MENU",
                  new Vector2(U.W * 0.5f, 40), 10, U.A(txt, 0.6f));
        if (quitT > 0) Draw.Text("PRESS ESC AGAIN TO QUIT", new Vector2(U.W * 0.5f, 140), 13, new Color(1f, 0.5f, 0.4f));
    }

    // ------------------------------------------------------------------ play

    void StartGame(int i, bool quickHelp)
    {
        curIdx = i;
        sel = i;
        PlayerPrefs.SetInt("sel", i);
        cur = games[i];
        // Seeds from the tick count plus the index, so each start, including a restart of the same
        // game, gets a new sequence.
        UnityEngine.Random.InitState(Environment.TickCount + i);
        cur.Start();
        // Read after cur.Start, and compared later so the new-best banner survives SaveHigh
        // raising High.
        startHigh = cur.High;
        inMenu = false;
        paused = false;
        overT = 0;
        autoPaused = false;
        // Show the how-to-play card the first time each game is opened.
        help = quickHelp && PlayerPrefs.GetInt("qh_" + i, 0) == 0;
        if (help) PlayerPrefs.SetInt("qh_" + i, 1);
        // Stops any loop left from the previous game or pause before the start sound.
        Sfx.StopLoop();
        Sfx.Play("start");
    }

    void SaveHigh()
    {
        // Only raises the stored best, and saves prefs at once so a crash cannot lose it.
        if (cur != null && cur.Score > cur.High)
        {
            cur.High = cur.Score;
            PlayerPrefs.SetInt("hi_" + cur.Title, cur.High);
            PlayerPrefs.Save();
        }
    }

    void PlayUpdate(float dt)
    {
        Cursor.visible = false;
        // Auto-pause when the window loses focus (except during screenshot runs).
        bool unfocused = !Application.isFocused && shotPath == null;
        // Only a live, unpaused game is auto-paused; an existing manual pause stays manual.
        if (unfocused && !cur.Over && !paused) { paused = true; autoPaused = true; }

        if (help)
        {
            if (Inp.AnyKeyDown) help = false;
        }
        else
        {
            // Back saves the best, silences loops and draws the menu in place of the game this
            // frame; returning skips cur.Render.
            if (Inp.Back)
            {
                // Back to the menu.
                SaveHigh();
                inMenu = true;
                Sfx.StopLoop();
                DrawMenu();
                return;
            }
            if (Inp.Down(Key.F1)) help = true;
            // Restarts in place; the rest of this frame then runs on the fresh game.
            if (Inp.Down(Key.F2)) { SaveHigh(); StartGame(curIdx, false); }
            if (Inp.Down(Key.P) && !cur.Over) { paused = !paused; autoPaused = false; }
            // Any key ends an automatic pause, but only once focus has come back.
            if (autoPaused && !unfocused && Inp.AnyKeyDown) { paused = false; autoPaused = false; }

            // Game over steps at unscaled dt so its effects keep moving. Play steps at the speed
            // factor. While paused, nothing steps and loops are stopped every frame.
            if (cur.Over)
            {
                if (overT == 0) { SaveHigh(); Sfx.StopLoop(); }
                overT += dt;
                cur.Step(dt);
                // The 1.2 s delay keeps a confirm press made at the moment of death from
                // restarting at once.
                if (overT > 1.2f && (Inp.Confirm || Inp.MouseDown(0))) StartGame(curIdx, false);
            }
            else if (!paused) cur.Step(dt * Speeds[speedIdx]);
            else Sfx.StopLoop();
        }

        cur.Render();
        if (cur.Over)
        {
            Draw.Text("GAME OVER", new Vector2(U.W * 0.5f, 420), 40, U.Hsv(Time.time * 0.2f, 0.6f, 1f), Align.Center, 3.5f);
            // Compared with the best at the start, as SaveHigh raises High on the first game-over
            // frame; a tie or a zero score never counts.
            if (cur.Score > startHigh && cur.Score > 0)
                Draw.Text("NEW BEST SCORE", new Vector2(U.W * 0.5f, 380), 14, Color.white);
            if (overT > 1.2f)
                Draw.Text("ENTER PLAY AGAIN    ESC MENU", new Vector2(U.W * 0.5f, 340), 12, new Color(0.8f, 0.85f, 1f));
        }
        else if (paused && !help)
        {
            Draw.Dim(0.55f);
            Draw.Text("PAUSED", new Vector2(U.W * 0.5f, 400), 36, Color.white, Align.Center, 3f);
            Draw.Text(autoPaused ? "PRESS ANY KEY TO GO ON" : "PRESS P TO GO ON",
                      new Vector2(U.W * 0.5f, 360), 12, new Color(0.8f, 0.85f, 1f));
        }
        if (help) DrawHelp(cur);
    }

    // ------------------------------------------------------------------ help card

    void DrawHelp(Game g)
    {
        Draw.Dim(0.8f);
        // Fixed card in game units. Help lines are laid out from yMax − 110 at 26-unit steps.
        Rect r = new Rect(172, 150, 680, 470);
        Draw.Rect(r, U.A(g.Accent, 0.9f), 3f);
        Draw.Text(g.Title, new Vector2(U.W * 0.5f, r.yMax - 44), 24, g.Accent, Align.Center, 2.5f);
        Draw.Text("HOW TO PLAY", new Vector2(U.W * 0.5f, r.yMax - 70), 11, U.A(Color.white, 0.7f));
        float y = r.yMax - 110;
        foreach (var line in g.Help) { Draw.Text(line, new Vector2(r.xMin + 40, y), 12, new Color(0.9f, 0.92f, 1f), Align.Left); y -= 26; }
        Draw.Text("PRESS ANY KEY", new Vector2(U.W * 0.5f, r.yMin + 20), 11, U.A(g.Accent, U.Blink(Time.time, 1.5f) ? 1f : 0.4f));
    }

    // ------------------------------------------------------------------ modes

    IEnumerator Shot()
    {
        // Waits one frame, then 120 more, calling WinUtil.SendToBack at the start and again at
        // frames 10 and 40. WaitForEndOfFrame makes the capture see a fully rendered frame.
        yield return null;
        WinUtil.SendToBack();
        for (int i = 0; i < 120; i++) { if (i == 10 || i == 40) WinUtil.SendToBack(); yield return null; }
        yield return new WaitForEndOfFrame();
        Texture2D tex = ScreenCapture.CaptureScreenshotAsTexture();
        try
        {
            // GetFullPath resolves a relative path so its folder can be created. Errors are logged
            // rather than thrown, so the run still ends.
            string dir = Path.GetDirectoryName(Path.GetFullPath(shotPath));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllBytes(shotPath, tex.EncodeToPNG());
        }
        catch (Exception e) { Debug.LogException(e); }
        if (testPath == null) Application.Quit();
    }

    // Runs every game for 180 frames on scripted input and writes a JSON report
    // on three things:
    //   move — each game's probe point moved
    //   act  — shots were fired
    //   hud  — score and lives were drawn
    IEnumerator SelfTest()
    {
        yield return null;
        // From here Update takes the fixed-step test path, and input comes from each game's
        // TestInput.
        testing = true;
        Inp.Scripted = true;
        var moveD = new List<string>();
        var actD = new List<string>();
        var hudD = new List<string>();
        var per = new StringBuilder();
        bool allMove = true, allAct = true, allHud = true;
        for (int i = 0; i < games.Length; i++)
        {
            StartGame(i, false);
            Vector2 p0 = cur.Probe;
            float maxD = 0;
            int texts = 0;
            // Each yield lets Update step and render once. maxD keeps the farthest the probe got
            // from its start, and texts keeps the most text calls seen in any frame.
            for (int f = 0; f < 180; f++)
            {
                cur.TestInput(f);
                yield return null;
                maxD = Mathf.Max(maxD, (cur.Probe - p0).magnitude);
                texts = Mathf.Max(texts, Draw.TextCount);
            }
            Inp.Inject();
            // A game passes move only if its probe got more than 10 units away, and passes hud
            // only if it reports HudDrawn and drew some text.
            bool mv = maxD > 10;
            bool ac = cur.ShotsFired > 0;
            bool hd = cur.HudDrawn && texts > 0;
            // &= lets any single failing game fail the aggregate step.
            allMove &= mv; allAct &= ac; allHud &= hd;
            string n = cur.Title;
            moveD.Add(n + " moved " + maxD.ToString("0") + " units");
            actD.Add(n + " fired " + cur.ShotsFired + " shots, " + cur.Hits + " hit, score " + cur.Score);
            hudD.Add(n + " score and lives drawn " + (hd ? "yes" : "no"));
            // Each entry starts with a comma because it follows the hud entry, which StepEntry
            // writes without a trailing comma.
            per.Append(",\n    {\"step\": \"move: " + n + "\", \"passed\": " + (mv ? "true" : "false")
                       + ", \"detail\": \"moved " + maxD.ToString("0") + " units\"}");
            per.Append(",\n    {\"step\": \"act: " + n + "\", \"passed\": " + (ac ? "true" : "false")
                       + ", \"detail\": \"fired " + cur.ShotsFired + " shots, " + cur.Hits + " hit\"}");
        }
        // The report holds the move, act and hud aggregates, then a move and an act entry for each
        // game; hud has no per-game entries.
        var sb = new StringBuilder();
        sb.Append("{\"version\": 1, \"steps\": [\n");
        sb.Append(StepEntry("move", allMove, moveD)).Append(",\n");
        sb.Append(StepEntry("act", allAct, actD)).Append(",\n");
        sb.Append(StepEntry("hud", allHud, hudD));
        sb.Append(per);
        sb.Append("\n]}\n");
        try
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(testPath));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(testPath, sb.ToString());
        }
        catch (Exception e) { Debug.LogException(e); }
        // Quits even if writing the report failed.
        Application.Quit();
    }

    /// <summary>
    /// Builds one JSON step object whose detail joins the per-game lines with "; ".
    /// </summary>
    internal static string StepEntry(string step, bool ok, List<string> d) =>
        "    {\"step\": \"" + step + "\", \"passed\": " + (ok ? "true" : "false")
        + ", \"detail\": \"" + string.Join("; ", d) + "\"}";
}
