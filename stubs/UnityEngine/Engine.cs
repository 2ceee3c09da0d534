// Stand-in of the Unity engine: objects, components, messages and a frame loop that the host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        public static void DestroyImmediate(Object o)
        {
            o.destroyed = true;
            if (o is GameObject g)
            {
                GameObject.live.Remove(g);
                foreach (var c in g.components) c.destroyed = true;
                foreach (var child in g.transform.children.ToArray()) DestroyImmediate(child.gameObject);
            }
        }

        /// <summary>
        /// Does nothing here; in Unity it keeps the object through scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }

        public static T FindObjectOfType<T>() where T : Object =>
            GameObject.live.Where(g => g.activeSelf).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public readonly string name;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<RectTransform>();
            live.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            if (activeSelf && c is MonoBehaviour b) b.Enable();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // Awake (once) and OnEnable run when the object becomes active.
        public void SetActive(bool value)
        {
            // Unlike Unity, turning an object off sends no OnDisable, and a child of an inactive
            // object still counts as active for Update and FindObjectOfType.
            if (value == activeSelf) return;
            activeSelf = value;
            if (value) foreach (var b in components.OfType<MonoBehaviour>().ToArray()) b.Enable();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// Adds the transform to the new parent without removing it from an old one, where Unity
        /// moves it.
        /// </summary>
        public void SetParent(Transform parent) => parent.children.Add(this);
        /// <summary>
        /// Matches direct children by name only, where Unity also takes paths such as "a/b".
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);
        public Transform GetChild(int index) => children[index];
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class MonoBehaviour : Component
    {
        bool awoken;

        internal void Enable()
        {
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
            if (this) Send("OnEnable");
        }

        internal void Send(string message)
        {
            try { Call(message); }
            catch (Exception e) { Engine.Log(e); }
        }

        object Call(string method, params object[] args) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);

        public void StartCoroutine(IEnumerator routine) => Engine.Start(this, null, routine);
        public void StartCoroutine(string methodName) => Engine.Start(this, methodName, (IEnumerator)Call(methodName));
        public void StartCoroutine(string methodName, object value) => Engine.Start(this, methodName, (IEnumerator)Call(methodName, value));
        public void StopCoroutine(string methodName) => Engine.Stop(this, methodName);
    }

    // What a coroutine may wait on besides null: done once it may go on.
    internal interface IWait
    {
        bool done { get; }
    }

    public class WaitForSeconds : IWait
    {
        readonly DateTime until;
        public WaitForSeconds(float seconds) { until = DateTime.Now.AddSeconds(seconds); }
        /// <summary>
        /// Counts wall-clock time, where Unity counts scaled game time.
        /// </summary>
        bool IWait.done => DateTime.Now >= until;
    }

    // The frame loop: each frame resumes the coroutines whose wait is over, then calls Update.
    public static class Engine
    {
        class Routine
        {
            public MonoBehaviour owner;
            public string name;
            public IEnumerator steps;
            public object wait;
            public bool stopped;
        }

        static readonly List<Routine> routines = new List<Routine>();

        internal static void Log(Exception e) => Debug.Log(e.GetType().Name + ": " + e.Message);

        internal static void Start(MonoBehaviour owner, string name, IEnumerator steps)
        {
            var r = new Routine { owner = owner, name = name, steps = steps };
            routines.Add(r);
            Step(r);
        }

        internal static void Stop(MonoBehaviour owner, string name)
        {
            foreach (var r in routines.Where(r => r.owner == owner && r.name == name)) r.stopped = true;
        }

        static void Step(Routine r)
        {
            try
            {
                if (r.steps.MoveNext())
                {
                    r.wait = r.steps.Current;
                    return;
                }
            }
            catch (Exception e) { Log(e); }
            routines.Remove(r);
        }

        // One frame; true while a coroutine waits on anything but a timer.
        public static bool Frame()
        {
            foreach (var r in routines.ToArray())
            {
                if (r.stopped || !r.owner) routines.Remove(r);
                else if (!(r.wait is IWait w) || w.done) Step(r);
            }
            foreach (var b in GameObject.live.Where(g => g.activeSelf).SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray())
                b.Send("Update");
            return routines.Any(r => !(r.wait is WaitForSeconds));
        }

        // Runs frames for the given seconds, or, when untilIdle, only until nothing but timers is left.
        public static void Run(double seconds, bool untilIdle = true)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while ((Frame() || !untilIdle) && DateTime.Now < end) Thread.Sleep(5);
        }
    }
}
