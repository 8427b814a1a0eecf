// A plain stand-in for the Unity engine: objects, components, behaviours and the camera.
// Components are registered with the player loop (Host) as they are added.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        public HideFlags hideFlags;
    }

    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name) { this.name = name; }

        // The component joins the loop at once; a MonoBehaviour gets its Awake here.
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { name = name };
            c.gameObject = this;
            components.Add(c);
            Host.Added(c);
            return c;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in components)
                if (c is T t) found.Add(t);
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartRoutine(this, routine);
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2
    }

    // Cameras render in depth order; each clears its viewport to backgroundColor (there is no sky
    // here, so Skybox clears the same way) and then runs OnPostRender on its own GameObject.
    public sealed class Camera : Behaviour
    {
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask = -1;
        public float depth;
        public bool orthographic;
        // In viewport units: (0, 0, 1, 1) is the whole screen.
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height,
                                          rect.width * Screen.width, rect.height * Screen.height);
    }

    public sealed class AudioListener : Behaviour
    {
    }
}
