// A plain stand-in for the Unity engine: settings and global state (PlayerPrefs, Screen, Time,
// Application, QualitySettings, Cursor, Debug). Host sets the values the engine would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    // Kept in PlayerPrefs.txt in the current folder, one key=value a line; loaded on first use,
    // written by Save and when the loop quits.
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";
        static Dictionary<string, int> values;

        static Dictionary<string, int> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, int>();
                if (File.Exists(FileName))
                    foreach (string line in File.ReadAllLines(FileName))
                    {
                        int eq = line.LastIndexOf('=');
                        if (eq > 0 && int.TryParse(line.Substring(eq + 1), out int v)) values[line.Substring(0, eq)] = v;
                    }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue) =>
            Values.TryGetValue(key, out int v) ? v : defaultValue;

        public static void SetInt(string key, int value) { Values[key] = value; }

        public static void Save()
        {
            File.WriteAllLines(FileName, Values.OrderBy(kv => kv.Key, StringComparer.Ordinal)
                .Select(kv => kv.Key + "=" + kv.Value));
        }

        internal static void Unload() { values = null; }
    }

    public enum FullScreenMode
    {
        FullScreenWindow = 1,
        Windowed = 3
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1024;
        public static int height { get; private set; } = 768;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;

        // The window's size in pixels, as a player resizing it would set it; the frame buffer follows.
        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = mode;
        }
    }

    public static class Time
    {
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Application
    {
        public static bool runInBackground { get; set; }
        public static bool isFocused { get; internal set; } = true;

        // The loop ends after the current frame.
        public static void Quit() { Host.quit = true; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class Debug
    {
        public static void LogException(Exception exception) { Console.Error.WriteLine(exception); }
    }
}
