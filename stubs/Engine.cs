// Stand-in for the Unity engine (not the real thing): the frame loop, scene loading, time,
// input, logging and the application. The host program drives it through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's handle on the engine: register scene builders, load a scene, run frames, and
    /// clear everything for a fresh start.
    /// </summary>
    public static class Engine
    {
        /// <summary>Unscaled seconds per frame.</summary>
        public const float FrameStep = 0.02f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(GameObject target, float time)> destroyQueue = new List<(GameObject, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static string pendingScene;
        static bool building;

        internal static string activeScene = "";
        /// <summary>Counts scene loads, so that each loaded scene has its own handle.</summary>
        internal static int sceneHandle;
        internal static int frameCount;

        /// <summary>Every live object, inactive ones and prefabs included, in creation order.</summary>
        public static IReadOnlyList<GameObject> Objects => objects;

        public static void RegisterScene(string name, Action build) => sceneBuilders[name] = build;

        /// <summary>Destroys every object and clears time, input, scene and settings.</summary>
        public static void Reset()
        {
            DestroyAll();
            activeScene = "";
            pendingScene = null;
            frameCount = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.timeScale = 1f;
            Input.Reset();
            // Unity seeds Random differently on each start, but every Reset here returns to the
            // same fixed seed, so a run replays the same random values.
            Random.InitState(Random.DefaultSeed);
            Application.quitRequested = false;
            RenderSettings.skybox = null;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        /// <summary>
        /// Destroys every object and builds the named scene at once. Awake runs after the whole
        /// scene is built, so all objects and field values exist before any Awake.
        /// </summary>
        public static void LoadScene(string name)
        {
            if (!sceneBuilders.TryGetValue(name, out Action build))
            {
                throw new ArgumentException("No scene named " + name);
            }
            DestroyAll();
            activeScene = name;
            sceneHandle++;
            building = true;
            try
            {
                build();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject o in objects.ToArray())
            {
                if (o.transform.parent == null) Awaken(o);
            }
        }

        internal static void RequestScene(string name)
        {
            if (!sceneBuilders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded: it is not in the build");
                return;
            }
            pendingScene = name;
        }

        /// <summary>
        /// One frame: Start where due, Update, coroutines and invokes, physics and navigation,
        /// LateUpdate, then destroys and a requested scene load.
        /// </summary>
        public static void Frame()
        {
            frameCount++;
            Time.deltaTime = FrameStep * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.BeginFrame();

            RunStarts();
            foreach (MonoBehaviour b in LiveBehaviours()) Send(b, "Update");
            RunCoroutines();
            RunInvokes();
            RunStarts();
            // One physics step per frame, after Update, coroutines and invokes. Unity instead runs
            // its fixed physics steps before Update, at a fixed rate that can mean several steps
            // or none in one frame.
            Physics.Step(Time.deltaTime);
            foreach (MonoBehaviour b in LiveBehaviours()) Send(b, "LateUpdate");
            RunDestroys();

            Input.EndFrame();
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadScene(scene);
            }
        }

        internal static void Register(GameObject o) => objects.Add(o);

        internal static GameObject FindObject(Predicate<GameObject> match)
        {
            foreach (GameObject o in objects)
            {
                if (o.activeInHierarchy && match(o)) return o;
            }
            return null;
        }

        internal static T FindFirst<T>() where T : class => FindObject(o => o.GetComponent<T>() != null)?.GetComponent<T>();

        /// <summary>Active behaviours that are awake, as they are at this moment.</summary>
        public static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> result = new List<MonoBehaviour>();
            foreach (GameObject o in objects)
            {
                if (!o.activeInHierarchy) continue;
                foreach (Component c in o.components)
                {
                    if (c is MonoBehaviour b && b.awoken) result.Add(b);
                }
            }
            return result;
        }

        /// <summary>Awake for every component of the object and its children that is active now.</summary>
        internal static void Awaken(GameObject o)
        {
            if (building || !o.activeInHierarchy) return;
            foreach (Component c in o.components.ToArray())
            {
                if (c.awoken) continue;
                c.awoken = true;
                Send(c, "Awake");
            }
            foreach (Transform child in o.transform.children.ToArray()) Awaken(child.gameObject);
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour b in LiveBehaviours())
            {
                if (b.started) continue;
                b.started = true;
                Send(b, "Start");
            }
        }

        /// <summary>
        /// Calls a message by name, private ones and those of base classes included. An exception
        /// is logged and the frame goes on, as in the engine.
        /// </summary>
        internal static void Send(Component target, string message, params object[] args)
        {
            if (target.destroyed || (target is MonoBehaviour && !target.gameObject.activeInHierarchy && message != "Awake")) return;
            MethodInfo method = FindMessage(target.GetType(), message);
            if (method == null || method.GetParameters().Length != args.Length) return;
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        static MethodInfo FindMessage(Type type, string message)
        {
            if (messages.TryGetValue((type, message), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == message) found = m;
                }
            }
            messages[(type, message)] = found;
            return found;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            Advance(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            if (!c.routine.MoveNext())
            {
                c.done = true;
                return;
            }
            c.resumeFrame = frameCount + 1;
            // Only WaitForSeconds delays by time; any other yielded value resumes on the next
            // frame, whereas Unity waits for a yielded Coroutine to finish.
            c.resumeTime = c.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                // A coroutine ends with its object, and when the object is deactivated.
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) c.done = true;
                if (c.done || frameCount < c.resumeFrame || Time.time < c.resumeTime) continue;
                try
                {
                    Advance(c);
                }
                catch (Exception e)
                {
                    c.done = true;
                    Debug.LogError(e);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time) => invokes.Add((owner, method, Time.time + time));

        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            invokes.RemoveAll(i => i.owner == owner && i.method == method);

        static void RunInvokes()
        {
            foreach (var due in invokes.FindAll(i => i.time <= Time.time))
            {
                invokes.Remove(due);
                if (due.owner.destroyed) continue;
                MethodInfo method = FindMessage(due.owner.GetType(), due.method);
                if (method == null)
                {
                    Debug.LogError("Trying to Invoke method: " + due.method + " couldn't be called.");
                    continue;
                }
                Send(due.owner, due.method);
            }
        }

        internal static void Destroy(GameObject target, float time)
        {
            if (target != null) destroyQueue.Add((target, Time.time + time));
        }

        static void RunDestroys()
        {
            foreach (var due in destroyQueue.FindAll(d => d.time <= Time.time))
            {
                destroyQueue.Remove(due);
                DestroyNow(due.target);
            }
        }

        static void DestroyNow(GameObject o)
        {
            if (o.destroyed) return;
            foreach (Transform child in o.transform.children.ToArray()) DestroyNow(child.gameObject);
            o.transform.parent = null;
            o.destroyed = true;
            // No OnDisable or OnDestroy message is sent, unlike Unity, where OnDestroy runs for
            // the behaviours of a destroyed object.
            foreach (Component c in o.components) c.destroyed = true;
            objects.Remove(o);
        }

        static void DestroyAll()
        {
            foreach (GameObject o in objects.ToArray()) DestroyNow(o);
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            Physics.contacts.Clear();
        }

        /// <summary>
        /// Copies the object and its children with a new instance of each component: public and
        /// [SerializeField] fields are copied, with every reference into the original's own
        /// hierarchy pointed at the copy. The copy is active and named "NAME(Clone)".
        /// </summary>
        internal static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            bool wasBuilding = building;
            building = true;
            GameObject clone = CloneTree(original, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            }
            building = wasBuilding;
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            // The clone is always activated, unlike Unity, where the clone of an inactive original
            // stays inactive.
            clone.SetActive(true);
            Awaken(clone);
            return clone;
        }

        static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            copy.SetActive(original.activeSelf);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.components)
            {
                if (c is Transform) continue;
                Component added = (Component)Activator.CreateInstance(c.GetType());
                copy.Attach(added);
                map[c] = added;
            }
            foreach (Transform child in original.transform.children)
            {
                CloneTree(child.gameObject, map).transform.parent = copy.transform;
            }
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            // Any other reference, such as a plain class instance or a dictionary, comes back
            // unchanged, so original and clone share it; Unity gives a clone its own copy of
            // serializable class fields.
            return value;
        }
    }

    /// <summary>
    /// Time advances by the fixed FrameStep per Frame rather than by measured real time as in
    /// Unity, so the same commands always give the same times.
    /// </summary>
    public static class Time
    {
        /// <summary>Scaled seconds since the start.</summary>
        public static float time { get; internal set; }

        /// <summary>Engine.FrameStep times timeScale.</summary>
        public static float deltaTime { get; internal set; }

        public static float timeScale { get; set; } = 1f;
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only these keys exist, unlike Unity's full KeyCode list, so the host rejects any other
        /// key name.
        /// </summary>
        None, A, D, E, S, W, Escape, LeftShift, LeftControl, Mouse0, Mouse1
    }

    /// <summary>The host sets the keys held and the mouse position before each frame.</summary>
    public static class Input
    {
        public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        /// <summary>
        /// A writable field here; in Unity mousePosition is read-only and follows the real pointer.
        /// </summary>
        public static Vector3 mousePosition;

        static HashSet<KeyCode> previous = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);

        /// <summary>True in the first frame that the key is held.</summary>
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        /// <summary>"Horizontal" from A and D, "Vertical" from S and W.</summary>
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                // Only A and D here, and W and S below; Unity's default axes also read the arrow
                // keys.
                case "Horizontal": return (GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.A) ? 1f : 0f);
                case "Vertical": return (GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.S) ? 1f : 0f);
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        internal static void BeginFrame()
        {
            down = new HashSet<KeyCode>(held);
            down.ExceptWith(previous);
        }

        internal static void EndFrame() => previous = new HashSet<KeyCode>(held);

        internal static void Reset()
        {
            held.Clear();
            previous.Clear();
            down.Clear();
            mousePosition = Vector3.zero;
        }
    }

    /// <summary>Writes to standard error.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class Application
    {
        /// <summary>Set by Quit, for the host.</summary>
        public static bool quitRequested;

        /// <summary>
        /// Only sets the flag, which ends the host's loop; in Unity this would close the player.
        /// </summary>
        public static void Quit() => quitRequested = true;
    }

    public enum CursorLockMode
    {
        None, Locked, Confined
    }

    /// <summary>
    /// Only stores the two values, which Unity applies to the system cursor.
    /// </summary>
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
        public int handle;
    }

    public static class SceneManager
    {
        /// <summary>At the end of the frame every object is destroyed and the scene is built.</summary>
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);

        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene, handle = Engine.sceneHandle };
    }
}
