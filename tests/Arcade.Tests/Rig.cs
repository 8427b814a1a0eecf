using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The game's state is static (Inp, Sfx, Draw, PlayerPrefs), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Joins the program as the player does: a GameObject with Arcade on the stand-in's loop, in a
/// fresh folder of its own, so PlayerPrefs start empty.
/// </summary>
public class Rig : IDisposable
{
    public const float Frame = 1f / 60f;
    public readonly string Dir;
    public Arcade Arcade;

    public Rig()
    {
        Dir = Path.Combine(Path.GetTempPath(), "arcade-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Dir);
        Environment.CurrentDirectory = Dir;
        Start();
    }

    /// <summary>Starts the program afresh in the same folder, as a restart would.</summary>
    public void Start()
    {
        Host.Reset();
        Inp.Scripted = false;
        Inp.Inject();
        Inp.EndFrame();
        Arcade = new GameObject("Arcade").AddComponent<Arcade>();
        Step();
    }

    /// <summary>Runs n frames; false once the program quit.</summary>
    public bool Step(int n = 1, float dt = Frame)
    {
        bool on = true;
        for (int i = 0; i < n; i++) on = Host.Step(dt);
        return on;
    }

    /// <summary>Holds a key for one frame, then lets it go for one.</summary>
    public bool Press(Key k)
    {
        Keyboard.current[k].Set(1);
        Step();
        Keyboard.current[k].Set(0);
        return Step();
    }

    public static void Tap(UnityEngine.InputSystem.Controls.ButtonControl b)
    {
        b.Set(1);
        Host.Step(Frame);
        b.Set(0);
        Host.Step(Frame);
    }

    public T Get<T>(string field) => Get<T>(Arcade, field);
    public void Set(string field, object value) => Set(Arcade, field, value);
    public Game Cur => Get<Game>("cur");
    public bool InMenu => Get<bool>("inMenu");

    public static FieldInfo Field(Type t, string name)
    {
        for (; t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null) return f;
        }
        throw new ArgumentException("no field " + name);
    }
    public static T Get<T>(object o, string field) => (T)Field(o as Type ?? o.GetType(), field).GetValue(o is Type ? null : o);
    public static void Set(object o, string field, object value) => Field(o as Type ?? o.GetType(), field).SetValue(o is Type ? null : o, value);
    public static object Call(object o, string method, params object[] args) =>
        o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);

    public void Dispose()
    {
        Host.Reset();
        Environment.CurrentDirectory = Path.GetTempPath();
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
