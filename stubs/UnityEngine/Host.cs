// A plain stand-in for the Unity engine: the player loop, coroutines and the host side that
// drives them (Run, Step, Reset, SetFocus). Nothing here opens a window; frames are recorded and
// drawn only when a capture asks for them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        // True while waiting for the end of the frame, false while waiting for the next Update.
        internal bool endOfFrame;
        // The phase count when it yielded: it resumes only in a later phase.
        internal int mark;
    }

    public sealed class WaitForEndOfFrame
    {
    }

    public static class Host
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Camera> cameras = new List<Camera>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly Dictionary<Type, MethodInfo[]> messages = new Dictionary<Type, MethodInfo[]>();
        static readonly string[] MessageNames = { "Awake", "Start", "Update", "OnPostRender" };
        const int Awake = 0, Start = 1, Update = 2, OnPostRender = 3;
        static int updates, ends;
        internal static bool quit;
        static bool ended;

        // The paced loop: real elapsed time as the delta, 60 frames a second while vSyncCount > 0.
        public static void Run()
        {
            var clock = Stopwatch.StartNew();
            double last = 0, next = 0;
            bool going = true;
            while (going)
            {
                double now = clock.Elapsed.TotalSeconds;
                going = Step((float)(now - last));
                last = now;
                if (QualitySettings.vSyncCount <= 0) continue;
                next += 1.0 / 60.0;
                double wait = next - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                // Far behind (a stall, or pacing just switched on): start counting from now.
                else if (wait < -0.1) next = clock.Elapsed.TotalSeconds;
            }
        }

        // One whole frame. False once Application.Quit() has been called: the frame that called it (or
        // the next, when it was called between frames) still runs, then PlayerPrefs are saved.
        public static bool Step(float dt)
        {
            if (ended) return false;
            Time.unscaledDeltaTime = dt;
            Time.time += dt;
            InputSystem.InputDevice.LatchAll();
            GL.NewFrame();

            foreach (MonoBehaviour b in behaviours.ToArray())
                if (!b.started) { b.started = true; Send(b, Start); }
            updates++;
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.started) Send(b, Update);
            Resume(false, updates);

            foreach (Camera cam in cameras.OrderBy(c => c.depth).ToArray())
            {
                GL.camera = cam;
                if (cam.clearFlags == CameraClearFlags.SolidColor || cam.clearFlags == CameraClearFlags.Skybox)
                    GL.Clear(cam.pixelRect, cam.backgroundColor);
                foreach (Component c in cam.gameObject.components.ToArray())
                    if (c is MonoBehaviour b) Send(b, OnPostRender);
                Rendering.RenderPipelineManager.EndCamera(cam);
                GL.camera = null;
            }
            ends++;
            Resume(true, ends);

            if (!quit) return true;
            ended = true;
            PlayerPrefs.Save();
            return false;
        }

        // Starts afresh: no objects, no recorded frame, devices released and settings back to their
        // defaults. PlayerPrefs reload from the file on next use.
        public static void Reset()
        {
            behaviours.Clear();
            cameras.Clear();
            routines.Clear();
            updates = ends = 0;
            quit = ended = false;
            Time.time = Time.unscaledDeltaTime = 0f;
            Application.isFocused = true;
            Application.runInBackground = false;
            InputSystem.InputDevice.ResetAll();
            GL.NewFrame();
            PlayerPrefs.Unload();
            Screen.SetResolution(1024, 768, FullScreenMode.Windowed);
            QualitySettings.vSyncCount = 0;
            Cursor.visible = true;
        }

        public static void SetFocus(bool focused) { Application.isFocused = focused; }

        internal static void Added(Component c)
        {
            if (c is Camera cam) cameras.Add(cam);
            if (c is MonoBehaviour b)
            {
                behaviours.Add(b);
                Send(b, Awake);
            }
        }

        // Runs the routine to its first yield, then keeps it until it ends.
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            if (Advance(co)) routines.Add(co);
            return co;
        }

        static void Resume(bool endOfFrame, int phase)
        {
            foreach (Coroutine co in routines.ToArray())
                if (co.endOfFrame == endOfFrame && co.mark < phase && !Advance(co))
                    routines.Remove(co);
        }

        // Steps the routine once; false when it has finished or thrown. Anything yielded other than
        // WaitForEndOfFrame waits for the next Update.
        static bool Advance(Coroutine co)
        {
            try
            {
                if (!co.routine.MoveNext()) return false;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
            co.endOfFrame = co.routine.Current is WaitForEndOfFrame;
            co.mark = co.endOfFrame ? ends : updates;
            return true;
        }

        // Messages are found by name whatever their access, in the class or a base class.
        static void Send(MonoBehaviour b, int message)
        {
            Type type = b.GetType();
            if (!messages.TryGetValue(type, out MethodInfo[] found))
            {
                found = new MethodInfo[MessageNames.Length];
                for (int i = 0; i < found.Length; i++)
                    for (Type t = type; t != typeof(MonoBehaviour) && found[i] == null; t = t.BaseType)
                        found[i] = t.GetMethod(MessageNames[i], BindingFlags.Instance | BindingFlags.Public
                            | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[type] = found;
            }
            if (found[message] == null) return;
            try
            {
                found[message].Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
    }
}
