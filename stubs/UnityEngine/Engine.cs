// Stand-in for the rest of UnityEngine's runtime: Time, Input, KeyCode, Application, Camera,
// Screen, Material, MeshRenderer, AudioSource, AudioDistortionFilter, and PlayerLoop, the frame
// that the host runs (behaviours, coroutines, then one OnGUI pass).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        internal static int frameCount;
        /// <summary>
        /// Every frame counts as 0.02 seconds in this stub, so realtimeSinceStartup is simply the
        /// frame count times 0.02, while Unity measures the time each frame really takes.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float unscaledDeltaTime => 0.02f;
        public static float realtimeSinceStartup => frameCount * 0.02f;
    }

    public enum KeyCode
    {
        None, Return, Space, LeftShift, Delete, Insert, Home, End,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public static class Input
    {
        /// <summary>Frames left for each held key or axis; set by the host before a frame.</summary>
        internal static readonly Dictionary<KeyCode, int> held = new Dictionary<KeyCode, int>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, (float value, int frames)> axes = new Dictionary<string, (float, int)>();
        internal static int mouseDown = -1;

        public static bool GetKey(KeyCode key) => held.ContainsKey(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static float GetAxis(string name) => axes.TryGetValue(name, out var a) ? a.value : 0f;
        public static bool GetMouseButtonDown(int button) => mouseDown == button;

        /// <summary>Counts down what was handed in once a frame has used it.</summary>
        internal static void EndFrame()
        {
            down.Clear();
            mouseDown = -1;
            foreach (var k in held.Keys.ToList())
                if (--held[k] <= 0) held.Remove(k);
            foreach (var k in axes.Keys.ToList())
                if (axes[k].frames <= 1) axes.Remove(k);
                else axes[k] = (axes[k].value, axes[k].frames - 1);
        }
    }

    public static class Application
    {
        public static string loadedLevelName = "GAME";
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080 here, while Unity reports the actual window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Camera : Behaviour
    {
        public static Camera main => GameObject.all.Where(g => g.InScene && g.tag == "MainCamera")
            .SelectMany(g => g.components.OfType<Camera>()).FirstOrDefault(c => c.Live);
    }

    public class Material : Object
    {
        public Material(string name) { this.name = name; }
    }

    public class MeshRenderer : Component
    {
        public Material material;
    }

    public class AudioSource : Behaviour
    {
        public float spatialBlend;
    }

    public class AudioDistortionFilter : Behaviour
    {
        public float distortionLevel;
    }

    /// <summary>One frame of the engine: Start, FixedUpdate, the mods' Update, Update, coroutines, OnGUI.</summary>
    internal static class PlayerLoop
    {
        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public int readyFrame;
        }

        static readonly List<Routine> routines = new List<Routine>();

        internal static void Reset()
        {
            foreach (var g in GameObject.all.ToList()) Object.Destroy(g);
            routines.Clear();
            Time.frameCount = 0;
            Application.loadedLevelName = "GAME";
            Input.held.Clear();
            Input.EndFrame();
            Input.axes.Clear();
            GUI.Reset();
        }

        internal static void Start(MonoBehaviour owner, IEnumerator steps)
        {
            var r = new Routine { owner = owner, steps = steps };
            if (Step(r)) routines.Add(r);
        }

        static bool Step(Routine r)
        {
            if (!r.steps.MoveNext()) return false;
            r.readyFrame = Time.frameCount + 1;
            return true;
        }

        static void Resume(Func<object, bool> waitingFor)
        {
            foreach (var r in routines.ToList())
            {
                if (!r.owner || !r.owner.gameObject.activeInHierarchy) routines.Remove(r);
                else if (r.readyFrame <= Time.frameCount && waitingFor(r.steps.Current) && !Step(r)) routines.Remove(r);
            }
        }

        static void Send(string message)
        {
            foreach (var b in GameObject.all.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
                if (b.Live) b.Send(message);
        }

        /// <summary>
        /// Each frame sends FixedUpdate exactly once, has no LateUpdate and runs one OnGUI pass,
        /// while Unity runs a varying number of fixed steps per frame, calls LateUpdate after
        /// Update and calls OnGUI several times per frame, once per GUI event.
        /// </summary>
        internal static void Frame(Action modsUpdate, Action modsGui)
        {
            Time.frameCount++;
            foreach (var b in GameObject.all.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
            {
                if (!b.Live || b.started) continue;
                b.started = true;
                if (b.Send("Start") is IEnumerator steps) Start(b, steps);
            }
            Send("FixedUpdate");
            Resume(w => w is WaitForFixedUpdate);
            modsUpdate();
            Send("Update");
            Resume(w => w == null);
            GUI.BeginPass();
            modsGui();
            GUI.EndPass();
            Input.EndFrame();
        }
    }
}
