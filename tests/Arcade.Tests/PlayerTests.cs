/*
 * Runs the built player as two dotnet processes at once, each in its own folder, then checks what
 * each leaves behind. One leaves PlayerPrefs and a PNG screenshot, the other a JSON self-test
 * report.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using Xunit;

/// <summary>The built player program, run as a process with its options.</summary>
public class PlayerTests
{
    static Process Run(string dir, params string[] args)
    {
        Directory.CreateDirectory(dir);
        // The working folder receives PlayerPrefs.txt and the output files, keeping the two runs
        // apart.
        var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = dir };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "player.dll"));
        foreach (string a in args) psi.ArgumentList.Add(a);
        return Process.Start(psi);
    }

    static void Finish(Process p)
    {
        Assert.True(p.WaitForExit(120_000));
        Assert.Equal(0, p.ExitCode);
    }

    [Fact]
    public void PlayerStartsAGameTakesAScreenshotAndRunsTheSelfTest()
    {
        using var rig = new Rig();
        string shotDir = Path.Combine(rig.Dir, "shot"), testDir = Path.Combine(rig.Dir, "test");
        using var test = Run(testDir, "--self-test", "out.json");
        using var shot = Run(shotDir, "--game", "3", "--screenshot", "shot.png");
        Finish(shot);
        Finish(test);

        // --game 3 started SKYSHIELD, the third card, which the player saved on quitting.
        Assert.Contains("sel=2", File.ReadAllLines(Path.Combine(shotDir, "PlayerPrefs.txt")));
        byte[] png = File.ReadAllBytes(Path.Combine(shotDir, "shot.png"));
        // This is the fixed PNG signature; IHDR's type is at byte 12, the width at 16 and the
        // height at 20.
        Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png.Take(8));
        Assert.Equal("IHDR", System.Text.Encoding.ASCII.GetString(png, 12, 4));
        Assert.Equal(1024, Be(png, 16));
        Assert.Equal(768, Be(png, 20));
        // Join the IDAT chunks and inflate them: a frame of one colour would have only a few byte values.
        var idat = new MemoryStream();
        // A chunk is length, type, data and CRC, so the next chunk starts length + 12 bytes on,
        // and the IDAT data starts 8 bytes in.
        for (int at = 8; at < png.Length; at += Be(png, at) + 12)
            if (System.Text.Encoding.ASCII.GetString(png, at + 4, 4) == "IDAT") idat.Write(png, at + 8, Be(png, at));
        idat.Position = 0;
        var raw = new MemoryStream();
        using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
        // Each of the 768 rows is a filter byte plus 1024 × 4 bytes: 4097 × 768 = 3,146,496.
        Assert.Equal((1024 * 4 + 1) * 768, raw.Length);
        Assert.True(raw.ToArray().Distinct().Count() > 16);

        using var report = JsonDocument.Parse(File.ReadAllText(Path.Combine(testDir, "out.json")));
        var steps = report.RootElement.GetProperty("steps").EnumerateArray().ToList();
        Assert.All(steps, s => Assert.True(s.GetProperty("passed").GetBoolean(), s.ToString()));
        // 13 steps, all passed, starting with move, act and hud, with an act step for each game.
        Assert.Equal(13, steps.Count);
        var names = steps.Select(s => s.GetProperty("step").GetString()).ToList();
        foreach (string title in new[] { "METEOR DRIFT", "SPORE FIELD", "SKYSHIELD", "IRON GRID", "RIM RUNNER" })
            Assert.Contains("act: " + title, names);
        Assert.Equal(new[] { "move", "act", "hud" }, names.Take(3));
    }

    /// <summary>
    /// Big-endian 32-bit read: bytes 0, 0, 4, 0 give 1024.
    /// </summary>
    static int Be(byte[] b, int at) => b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];
}
