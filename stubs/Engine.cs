// Stand-in for the Unity engine's player loop and its static services (Time, Input, Application, Debug,
// scenes, coroutines, UnityEvents). Engine is what the Unity player does: it builds registered scenes,
// calls the scripts' messages in Unity's order and runs one frame per Step(). Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal class SceneEntry { public int index; public string name; public Action build; }

        internal static readonly List<GameObject> AllObjects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Action> resetters = new List<Action>();
        internal static readonly List<Exception> exceptions = new List<Exception>();
        static readonly List<Component> pending = new List<Component>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<SceneEntry> scenes = new List<SceneEntry>();
        static readonly List<SceneLoadOperation> loads = new List<SceneLoadOperation>();
        static int suspended;

        internal static float frameTime = 1f / 60f;
        internal static int frameCount;
        internal static double time, unscaledTime, fixedTime, fixedAccumulator;
        internal static float deltaTime;
        internal static bool inFixedUpdate, focused = true, quitRequested;
        internal static Scene activeScene = new Scene(-1, "");

        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            scenes.RemoveAll(s => s.index == buildIndex);
            scenes.Add(new SceneEntry { index = buildIndex, name = name, build = build });
        }

        internal static SceneEntry FindScene(int index, string name)
        {
            return scenes.Find(s => name != null ? s.name == name : s.index == index);
        }

        // Loads a scene at once (the player's first scene); LoadSceneAsync goes through the frame loop.
        public static void LoadScene(int buildIndex)
        {
            Load(FindScene(buildIndex, null));
        }

        internal static void Load(SceneEntry scene)
        {
            foreach (var go in AllObjects.ToArray())
            {
                if (go.transform.parent == null && !go.persistent)
                {
                    DestroyNow(go);
                }
            }
            activeScene = new Scene(scene.index, scene.name);
            suspended++;
            try { scene.build(); }
            finally { suspended--; }
            WakePending();
            SceneManager.RaiseSceneLoaded(activeScene);
        }

        // One frame of the player loop.
        public static void Step()
        {
            frameCount++;
            Input.NextFrame();
            deltaTime = frameTime * Time.timeScale;
            time += deltaTime;
            unscaledTime += frameTime;

            foreach (var op in loads.ToArray())
            {
                if (op.frame >= frameCount) continue;
                op.m_Progress = 0.9f;
                if (op.allowSceneActivation)
                {
                    loads.Remove(op);
                    Load(op.scene);
                    op.m_Progress = 1f;
                    op.done = true;
                    break;
                }
            }

            foreach (var c in components.ToArray())
            {
                if (!c.destroyed && c.awoken && c.enabledState && !c.started)
                {
                    c.started = true;
                    Call(c.messages.Start);
                }
            }

            fixedAccumulator += deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                fixedTime += Time.fixedDeltaTime;
                inFixedUpdate = true;
                Run(m => m.FixedUpdate);
                inFixedUpdate = false;
            }

            Run(m => m.Update);
            foreach (var co in coroutines.ToArray())
            {
                if (!co.finished && co.yieldFrame < frameCount && co.Ready())
                {
                    co.Resume();
                }
            }
            coroutines.RemoveAll(co => co.finished);
            Run(m => m.LateUpdate);

            while (destroyQueue.Count > 0)
            {
                var o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
        }

        static void Run(Func<Messages, Action> message)
        {
            foreach (var c in components.ToArray())
            {
                var m = message(c.messages);
                if (m != null && c.started && c.enabledState && !c.destroyed)
                {
                    Call(m);
                }
            }
        }

        internal static void Call(Action message)
        {
            if (message == null) return;
            try { message(); }
            catch (Exception e) { Fail(e); }
        }

        internal static void Fail(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            exceptions.Add(e);
            Log(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        internal static void Log(string line)
        {
            Console.Out.WriteLine(line);
        }

        // A fresh world: every object is gone (fake null) without messages, clocks and input start again.
        public static void Reset()
        {
            foreach (var go in AllObjects)
            {
                go.destroyed = true;
                foreach (var c in go.m_Components) c.destroyed = true;
            }
            AllObjects.Clear();
            components.Clear();
            pending.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            loads.Clear();
            exceptions.Clear();
            frameCount = 0;
            time = unscaledTime = fixedTime = fixedAccumulator = 0;
            deltaTime = 0;
            Time.timeScale = 1f;
            focused = true;
            quitRequested = false;
            activeScene = new Scene(-1, "");
            SceneManager.ClearSceneLoaded();
            Input.Clear();
            foreach (var reset in resetters) reset();
        }

        internal static IEnumerable<T> FindComponents<T>()
        {
            foreach (var c in components.ToArray())
            {
                if (c is T t && !c.destroyed && c.gameObject.activeInHierarchy) yield return t;
            }
        }

        // --- object life ---

        internal static void Register(GameObject go)
        {
            AllObjects.Add(go);
        }

        internal static void Added(Component c)
        {
            c.messages = Messages.For(c);
            components.Add(c);
            if (suspended > 0)
            {
                pending.Add(c);
            }
            else
            {
                Wake(c);
            }
        }

        static void WakePending()
        {
            while (suspended == 0 && pending.Count > 0)
            {
                var batch = pending.ToArray();
                pending.Clear();
                foreach (var c in batch) Wake(c);
            }
        }

        internal static void Wake(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c.messages.Awake);
                if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            }
            if (IsEnabled(c) && !c.enabledState)
            {
                c.enabledState = true;
                Call(c.messages.OnEnable);
            }
        }

        internal static void Disable(Component c)
        {
            if (c.enabledState)
            {
                c.enabledState = false;
                Call(c.messages.OnDisable);
            }
        }

        static bool IsEnabled(Component c)
        {
            return !(c is Behaviour b) || b.enabled;
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (suspended > 0 || b.destroyed || !b.awoken || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Wake(b);
            else Disable(b);
        }

        // Runs a change of the hierarchy or of an active flag, then sends the messages of what it switched on or off.
        internal static void ChangeActive(GameObject root, Action change)
        {
            var subtree = new List<GameObject>();
            Collect(root.transform, subtree);
            var before = subtree.ConvertAll(g => g.activeInHierarchy);
            change();
            for (int i = 0; i < subtree.Count; i++)
            {
                if (before[i] && !subtree[i].activeInHierarchy)
                {
                    foreach (var c in subtree[i].m_Components.ToArray()) Disable(c);
                    coroutines.ForEach(co => { if (co.owner.gameObject == subtree[i]) co.finished = true; });
                }
            }
            for (int i = 0; i < subtree.Count; i++)
            {
                if (!before[i] && subtree[i].activeInHierarchy)
                {
                    foreach (var c in subtree[i].m_Components.ToArray())
                    {
                        if (suspended > 0) pending.Add(c);
                        else Wake(c);
                    }
                }
            }
        }

        internal static void Collect(Transform t, List<GameObject> list)
        {
            list.Add(t.gameObject);
            foreach (var child in t.m_Children.ToArray()) Collect(child, list);
        }

        internal static void Destroy(Object o)
        {
            if (o is object && !destroyQueue.Contains(o)) destroyQueue.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject go)
            {
                var subtree = new List<GameObject>();
                Collect(go.transform, subtree);
                foreach (var g in subtree)
                {
                    foreach (var c in g.m_Components.ToArray()) Disable(c);
                }
                foreach (var g in subtree)
                {
                    foreach (var c in g.m_Components.ToArray()) Remove(c);
                    g.destroyed = true;
                    AllObjects.Remove(g);
                }
                go.transform.Detach();
            }
            else if (o is Component c)
            {
                Disable(c);
                Remove(c);
                c.gameObject.m_Components.Remove(c);
            }
            else
            {
                o.destroyed = true;
                o.OnDestroyObject();
            }
        }

        static void Remove(Component c)
        {
            if (c.awoken) Call(c.messages.OnDestroy);
            c.destroyed = true;
            components.Remove(c);
            pending.Remove(c);
            foreach (var co in coroutines)
            {
                if (co.owner == c) co.finished = true;
            }
            c.OnDestroyObject();
        }

        internal static void MarkPersistent(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.persistent = true;
        }

        // --- Instantiate: clones a hierarchy the way Unity does ---

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = original.Clone();
                copy.destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            suspended++;
            GameObject clone;
            try
            {
                clone = CloneHierarchy(source, map);
                foreach (var pair in map)
                {
                    if (pair.Key is Component from && !(from is Transform))
                    {
                        CopyFields(from, pair.Value, typeof(Component), map, 0);
                    }
                }
                clone.name = source.name + "(Clone)";
                if (position.HasValue)
                {
                    clone.transform.SetParent(parent, false);
                    clone.transform.position = position.Value;
                    clone.transform.rotation = rotation.Value;
                }
                else if (parent != null)
                {
                    var pose = source.transform;
                    clone.transform.SetParent(parent, false);
                    if (worldPositionStays)
                    {
                        clone.transform.position = pose.position;
                        clone.transform.rotation = pose.rotation;
                    }
                }
            }
            finally { suspended--; }
            WakePending();
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var from = source.transform;
            var clone = new GameObject(source.name, from.GetType());
            clone.tag = source.tag;
            clone.layer = source.layer;
            clone.m_Active = source.m_Active;
            var to = clone.transform;
            to.m_LocalPosition = from.m_LocalPosition;
            to.m_LocalRotation = from.m_LocalRotation;
            to.m_LocalScale = from.m_LocalScale;
            if (from is RectTransform rf)
            {
                ((RectTransform)to).sizeDelta = rf.sizeDelta;
                ((RectTransform)to).pivot = rf.pivot;
            }
            map[source] = clone;
            map[from] = to;
            foreach (var c in source.m_Components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                map[c] = copy;
                clone.Attach(copy);
            }
            foreach (var child in from.m_Children)
            {
                var childClone = CloneHierarchy(child.gameObject, map);
                childClone.transform.m_Parent = to;
                to.m_Children.Add(childClone.transform);
            }
            return clone;
        }

        static void CopyFields(object from, object to, Type stop, Dictionary<object, object> map, int depth)
        {
            for (var type = from.GetType(); type != null && type != stop && type != typeof(object); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || !Serializable(f.FieldType))
                    {
                        continue;
                    }
                    f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsValueType) return true;
            return t.IsClass && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = value.GetType();
            if (t.IsValueType || value is string) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                return copy;
            }
            if (value is IList list)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in list) copy.Add(CopyValue(item, map, depth));
                return copy;
            }
            if (depth > 10) return null;
            var instance = Activator.CreateInstance(t, true);
            CopyFields(value, instance, typeof(object), map, depth + 1);
            return instance;
        }

        // --- coroutines ---

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            co.Resume();
            if (!co.finished) coroutines.Add(co);
            return co;
        }

        internal static void QueueLoad(SceneLoadOperation op)
        {
            loads.Add(op);
        }
    }

    // The messages a component's class declares, found as Unity finds them (any access, most derived first).
    internal class Messages
    {
        public Action Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;
        static readonly Dictionary<Type, MethodInfo[]> cache = new Dictionary<Type, MethodInfo[]>();
        static readonly string[] names = { "Awake", "OnEnable", "Start", "FixedUpdate", "Update", "LateUpdate", "OnDisable", "OnDestroy" };

        public static Messages For(Component c)
        {
            var type = c.GetType();
            if (!cache.TryGetValue(type, out var methods))
            {
                methods = new MethodInfo[names.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    for (var t = type; t != null && t != typeof(Component) && methods[i] == null; t = t.BaseType)
                    {
                        var m = t.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                        if (m != null && m.ReturnType == typeof(void)) methods[i] = m;
                    }
                }
                cache[type] = methods;
            }
            Action Bind(int i) => methods[i] == null ? null : (Action)methods[i].CreateDelegate(typeof(Action), c);
            return new Messages
            {
                Awake = Bind(0), OnEnable = Bind(1), Start = Bind(2), FixedUpdate = Bind(3),
                Update = Bind(4), LateUpdate = Bind(5), OnDisable = Bind(6), OnDestroy = Bind(7)
            };
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        Func<bool> ready = () => true;
        internal bool finished;
        internal int yieldFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready()
        {
            return ready();
        }

        internal void Resume()
        {
            while (!finished)
            {
                bool moved;
                try { moved = stack.Peek().MoveNext(); }
                catch (Exception e) { Engine.Fail(e); finished = true; return; }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) finished = true;
                    continue;
                }
                object current = stack.Peek().Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                yieldFrame = Engine.frameCount;
                switch (current)
                {
                    case WaitForSeconds wait:
                        double until = Engine.time + wait.seconds;
                        ready = () => Engine.time >= until;
                        break;
                    case AsyncOperation op:
                        ready = () => op.isDone;
                        break;
                    case Coroutine other:
                        ready = () => other.finished;
                        break;
                    default:
                        ready = () => true;
                        break;
                }
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal float m_Progress;
        internal bool done;
        public virtual bool isDone => done;
        public virtual float progress => m_Progress;
        public bool allowSceneActivation { get; set; } = true;
    }

    internal class SceneLoadOperation : AsyncOperation
    {
        internal Engine.SceneEntry scene;
        internal int frame = Engine.frameCount;
    }

    public class Time
    {
        /// <summary>
        /// Always the scaled frame clock, even inside FixedUpdate, unlike Unity, which returns
        /// Time.fixedTime when read from FixedUpdate.
        /// </summary>
        public static float time => (float)Engine.time;
        /// <summary>
        /// Outside FixedUpdate this is always the fixed frame length of 1/60 s times timeScale,
        /// unlike Unity, which measures the real duration of the last frame.
        /// </summary>
        public static float deltaTime => Engine.inFixedUpdate ? fixedDeltaTime : Engine.deltaTime;
        public static float unscaledTime => (float)Engine.unscaledTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => Engine.frameCount;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, LeftBracket = 91, RightBracket = 93,
        A = 97, B = 98, D = 100, E = 101, F = 102, I = 105, K = 107, M = 109, Q = 113, R = 114, S = 115, W = 119,
        X = 120, Y = 121, Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306
    }

    // Keys, axes and buttons are what the player holds for the coming frames; unknown names read as 0 / false.
    public class Input
    {
        internal static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();
        internal static readonly HashSet<string> heldButtons = new HashSet<string>();
        internal static readonly Dictionary<string, float> heldAxes = new Dictionary<string, float>();
        internal static string typedText = "";
        static HashSet<KeyCode> keys = new HashSet<KeyCode>(), lastKeys = new HashSet<KeyCode>();
        static HashSet<string> buttons = new HashSet<string>(), lastButtons = new HashSet<string>();
        static Dictionary<string, float> axes = new Dictionary<string, float>();
        static string text = "";

        internal static void NextFrame()
        {
            lastKeys = keys;
            keys = new HashSet<KeyCode>(heldKeys);
            lastButtons = buttons;
            buttons = new HashSet<string>(heldButtons);
            axes = new Dictionary<string, float>(heldAxes);
            text = typedText;
        }

        internal static void Clear()
        {
            heldKeys.Clear();
            heldButtons.Clear();
            heldAxes.Clear();
            typedText = "";
            NextFrame();
            NextFrame();
        }

        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key) && !lastKeys.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !keys.Contains(key) && lastKeys.Contains(key);
        public static bool GetButton(string name) => buttons.Contains(name);
        public static bool GetButtonDown(string name) => buttons.Contains(name) && !lastButtons.Contains(name);
        public static bool GetButtonUp(string name) => !buttons.Contains(name) && lastButtons.Contains(name);
        /// <summary>
        /// The held value is returned as it is, with no smoothing, unlike Unity, which moves
        /// keyboard-driven axes gradually toward their target and throws for an axis name not set
        /// up in the Input Manager.
        /// </summary>
        public static float GetAxis(string name) => axes.TryGetValue(name, out float v) ? v : 0f;
        public static string inputString => text;
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, Android = 11, LinuxPlayer = 13, LinuxEditor = 16
    }

    public class Application
    {
        /// <summary>
        /// Built from the process's current working directory, unlike Unity, where dataPath points
        /// at the player's own data folder wherever it is launched from.
        /// </summary>
        internal static string m_DataPath = System.IO.Directory.GetCurrentDirectory().Replace('\\', '/') + "/Program_Data";
        public static string dataPath => m_DataPath;
        public static string streamingAssetsPath => m_DataPath + "/StreamingAssets";
        public static bool isFocused => Engine.focused;
        /// <summary>
        /// Always LinuxPlayer in this stub, whatever system it runs on, unlike Unity, which reports
        /// the platform actually running the player.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static void Quit()
        {
            // Only raises a flag; nothing stops and the loop keeps stepping, unlike a Unity
            // player, which shuts down.
            Engine.quitRequested = true;
        }
    }

    public class Debug
    {
        public static void Log(object message)
        {
            Engine.Log(message == null ? "Null" : message.ToString());
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly int index;
        readonly string sceneName;

        internal Scene(int index, string name)
        {
            this.index = index;
            sceneName = name;
        }

        public int buildIndex => index;
        public string name => sceneName;
    }

    public enum LoadSceneMode { Single, Additive }

    public class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void RaiseSceneLoaded(Scene scene)
        {
            sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        }

        internal static void ClearSceneLoaded()
        {
            sceneLoaded = null;
        }

        public static Scene GetActiveScene() => Engine.activeScene;

        // A root object leaves the objects kept across loads for the active scene, the stand-in's only other scene.
        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.persistent = false;

        public static AsyncOperation LoadSceneAsync(string sceneName) => Queue(Engine.FindScene(-1, sceneName));

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Queue(Engine.FindScene(sceneBuildIndex, null));

        static AsyncOperation Queue(Engine.SceneEntry scene)
        {
            var op = new SceneLoadOperation { scene = scene };
            Engine.QueueLoad(op);
            return op;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // A listener wired in a scene: target and method name, with an optional fixed argument.
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public bool hasArgument;
        public Object objectArgument;
        public string stringArgument;
        public float floatArgument;
        public int intArgument;
        public bool boolArgument;
        public int argumentKind;

        internal object Argument()
        {
            switch (argumentKind)
            {
                case 1: return intArgument;
                case 2: return floatArgument;
                case 3: return stringArgument;
                case 4: return boolArgument;
                default: return objectArgument;
            }
        }

        internal void Invoke(object[] dynamicArguments)
        {
            if (target == null) return;
            object[] args = hasArgument ? new[] { Argument() } : dynamicArguments;
            // The overload taking the argument; else the one without parameters.
            foreach (var m in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                var ps = m.GetParameters();
                if (m.Name == methodName && ps.Length == 1 && args.Length == 1 && (args[0] == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(args[0])))
                {
                    m.Invoke(target, args);
                    return;
                }
            }
            foreach (var m in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (m.Name == methodName && m.GetParameters().Length == 0)
                {
                    m.Invoke(target, null);
                    return;
                }
            }
            throw new MissingMethodException(target.GetType().Name, methodName);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField]
        List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public abstract void RemoveAllListeners();

        public void AddPersistentListener(Object target, string methodName)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            var call = new PersistentCall { target = target, methodName = methodName, hasArgument = true };
            switch (argument)
            {
                case int i: call.argumentKind = 1; call.intArgument = i; break;
                case float f: call.argumentKind = 2; call.floatArgument = f; break;
                case string s: call.argumentKind = 3; call.stringArgument = s; break;
                case bool b: call.argumentKind = 4; call.boolArgument = b; break;
                default: call.objectArgument = argument as Object; break;
            }
            m_PersistentCalls.Add(call);
        }

        protected void InvokePersistent(params object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                try { call.Invoke(args); }
                catch (Exception e) { Engine.Fail(e); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);
        public override void RemoveAllListeners() => calls.Clear();

        public void Invoke()
        {
            InvokePersistent();
            foreach (var call in calls.ToArray()) call();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public override void RemoveAllListeners() => calls.Clear();

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (var call in calls.ToArray()) call(arg0);
        }
    }
}
