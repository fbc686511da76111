// Stand-in for the Unity engine: the host API that plays the engine's part (Engine: scenes,
// frame loop, lifecycle calls, clicks), coroutines, Time, Input and SceneManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// What the engine does between the scripts: the host registers scene builders, loads a
    /// scene, steps frames, presses keys and clicks objects.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static int frame;
        private static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static bool building, inFrame;
        private static string pendingScene;

        /// <summary>
        /// Every live object, in creation order.
        /// </summary>
        public static IEnumerable<GameObject> Objects => objects.ToArray();

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>
        /// Input.GetKeyDown(key) is true during the next Step.
        /// </summary>
        public static void PressKey(KeyCode key) => pressed.Add(key);

        /// <summary>
        /// Pointer down, up and click on the object's active and enabled handlers.
        /// </summary>
        public static void Click(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            var data = new EventSystems.PointerEventData(EventSystems.EventSystem.current);
            foreach (var h in Handlers<EventSystems.IPointerDownHandler>(go)) Run(() => h.OnPointerDown(data));
            foreach (var h in Handlers<EventSystems.IPointerUpHandler>(go)) Run(() => h.OnPointerUp(data));
            foreach (var h in Handlers<EventSystems.IPointerClickHandler>(go)) Run(() => h.OnPointerClick(data));
        }

        private static T[] Handlers<T>(GameObject go) =>
            go.components.Where(c => c is T && (c is not Behaviour b || b.isActiveAndEnabled)).Cast<T>().ToArray();

        /// <summary>
        /// One frame: time, pending Starts, coroutines, Update, LateUpdate, destroys, then a scene
        /// load that was asked for.
        /// </summary>
        public static void Step(float deltaTime)
        {
            inFrame = true;
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            keysDown = pressed;
            pressed = new HashSet<KeyCode>();

            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.lifeOn || mb.lifeStarted) continue;
                mb.lifeStarted = true;
                Call(mb, "Start");
            }
            foreach (Coroutine c in coroutines.ToArray())
                if (c.Ready()) c.Advance();
            coroutines.RemoveAll(c => c.done);
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.lifeOn && mb.lifeStarted) Call(mb, "Update");
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.lifeOn && mb.lifeStarted) Call(mb, "LateUpdate");
            while (toDestroy.Count > 0)
            {
                Object o = toDestroy[0];
                toDestroy.RemoveAt(0);
                DestroyNow(o);
            }
            keysDown.Clear();
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadNow(scene);
            }
            inFrame = false;
        }

        /// <summary>
        /// For tests: destroys every object at once and sets time, input, coroutines and pending
        /// loads back. Scene builders stay registered.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(o => o.transform.parentTransform is null).ToArray()) DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            toDestroy.Clear();
            pressed.Clear();
            keysDown.Clear();
            pendingScene = null;
            building = inFrame = false;
            frame = 0;
            Time.time = Time.deltaTime = 0;
        }

        internal static void LoadScene(string name)
        {
            if (inFrame) pendingScene = name;
            else LoadNow(name);
        }

        /// <summary>
        /// Destroys the scene's objects, builds the named scene with Awake and OnEnable deferred,
        /// then runs them for the active objects in creation order.
        /// </summary>
        private static void LoadNow(string name)
        {
            Action build = scenes[name];
            foreach (GameObject go in objects.Where(o => o.transform.parentTransform is null).ToArray()) DestroyNow(go);
            building = true;
            try { build(); }
            finally { building = false; }
            foreach (GameObject go in objects.ToArray()) Refresh(go, false);
        }

        private static MonoBehaviour[] Behaviours() =>
            objects.ToArray().SelectMany(o => o.components.ToArray()).OfType<MonoBehaviour>().ToArray();

        internal static void Refresh(GameObject go, bool recursive)
        {
            if (building || go.destroyed) return;
            foreach (Component c in go.components.ToArray()) Refresh(c);
            if (recursive)
                foreach (Transform child in go.transform.children.ToArray()) Refresh(child.gameObject, true);
        }

        /// <summary>
        /// Brings a script's calls up to its state: Awake once its object is first active,
        /// OnEnable or OnDisable when active-and-enabled changes; an inactive object's coroutines
        /// stop.
        /// </summary>
        internal static void Refresh(Component c)
        {
            if (building || c.destroyed || c is not MonoBehaviour mb) return;
            bool active = mb.gameObject.activeInHierarchy;
            if (!active) StopCoroutines(mb);
            if (active && !mb.lifeAwoken)
            {
                mb.lifeAwoken = true;
                Call(mb, "Awake");
            }
            bool on = mb.enabledField && mb.gameObject.activeInHierarchy && !mb.destroyed;
            if (on == mb.lifeOn) return;
            mb.lifeOn = on;
            Call(mb, on ? "OnEnable" : "OnDisable");
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                Transform[] tree = go.transform.GetComponentsInChildren<Transform>(true);
                foreach (Transform t in tree) Disable(t.gameObject.components);
                foreach (Transform t in tree)
                    foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>().ToArray())
                        if (mb.lifeAwoken) Call(mb, "OnDestroy");
                foreach (Transform t in tree)
                {
                    foreach (Component c in t.gameObject.components) c.destroyed = true;
                    t.gameObject.destroyed = true;
                    objects.Remove(t.gameObject);
                }
                go.transform.Reparent(null);
            }
            else if (o is Component c)
            {
                Disable(new[] { c });
                if (c is MonoBehaviour mb && mb.lifeAwoken) Call(mb, "OnDestroy");
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        private static void Disable(IEnumerable<Component> components)
        {
            foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToArray())
            {
                StopCoroutines(mb);
                if (!mb.lifeOn) continue;
                mb.lifeOn = false;
                Call(mb, "OnDisable");
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            c.Advance();
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner == (object)owner) c.done = true;
        }

        /// <summary>
        /// Calls a script's parameterless method of that name, public or not; an exception is
        /// logged and the frame goes on, as in the engine.
        /// </summary>
        private static void Call(MonoBehaviour mb, string name)
        {
            Type type = mb.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, name)] = m;
            }
            if (m != null) Run(() => m.Invoke(mb, null));
        }

        private static void Run(Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
            catch (Exception e) { Debug.LogError(e); }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation
    {
        internal Task task;

        public bool isDone => task.IsCompleted;
    }

    /// <summary>
    /// A running routine: a stack of enumerators, the innermost on top, and what it waits for.
    /// </summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal bool done;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitFor;
        private float resumeAt;
        private int yieldFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready() => !done && Engine.frame > yieldFrame && waitFor switch
        {
            WaitForSeconds => Time.time >= resumeAt,
            AsyncOperation op => op.isDone,
            Coroutine c => c.done,
            _ => true
        };

        internal void Advance()
        {
            while (stack.Count > 0)
            {
                IEnumerator e = stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                    break;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                waitFor = e.Current;
                yieldFrame = Engine.frame;
                if (waitFor is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (waitFor is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
            done = true;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Seconds since the start, advanced by Engine.Step.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
    }

    public enum KeyCode
    {
        Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// Inside a frame the load happens at the frame's end, outside one at once.
        /// </summary>
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
    }
}
