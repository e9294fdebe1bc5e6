// Stand-in for Unity's player loop (not Unity API): StandIn.Engine is how the host, the tests and the other
// stand-ins drive the engine: scene builders, frames, lifecycle calls, coroutines, Invoke and destruction.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Engine
    {
        /// <summary>Frames driven by RunUntil/RunFor last at least this long (real seconds).</summary>
        private const double FrameSeconds = 0.01;

        /// <summary>Unity's cap on one frame's deltaTime.</summary>
        private const float MaximumDeltaTime = 1f / 3f;

        internal static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        internal static readonly List<string> s_Scenes = new List<string>();
        internal static string s_ActiveScene;

        private static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        private static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly List<Component> s_Components = new List<Component>();
        private static Component[] s_Sorted;
        private static long s_NextSerial;
        private static int s_DeferDepth;
        private static readonly List<Component> s_Pending = new List<Component>();
        private static readonly List<Object> s_ToDestroy = new List<Object>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, float time)> s_Invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly List<(AsyncOperation op, string scene, LoadSceneMode mode)> s_Loads = new List<(AsyncOperation, string, LoadSceneMode)>();
        private static readonly Dictionary<Type, Messages> s_Messages = new Dictionary<Type, Messages>();
        private static double s_LastFrame;
        private static float s_FixedTime;

        public static bool QuitRequested { get; internal set; }

        public static string ResourcesRoot { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static string DataPath { get; set; } = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_DATA_DIR"))
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "tilegame")
            : Environment.GetEnvironmentVariable("GAME_DATA_DIR");

        /// <summary>Every Debug.Log*/LogWarning/LogError and every caught exception; raised on the logging thread.</summary>
        public static event Action<LogType, string> Logged;

        public static void RegisterScene(string name, Action build) => s_Builders[name] = build;

        /// <summary>Thread-safe; the action runs on the main thread at the start of the next frame.</summary>
        public static void Post(Action action) => s_Posted.Enqueue(action);

        /// <summary>An asset-like object: in no scene, no lifecycle calls, not found by Find*/FindObjectOfType.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            go.m_IsPrefab = true;
            foreach (Type type in components)
                go.AddComponent(type);
            return go;
        }

        /// <summary>Sets a public or [SerializeField] field (inherited private ones too) by name.</summary>
        public static void SetField(object target, string field, object value)
        {
            FieldInfo f = UnitySerialization.FindField(target.GetType(), field);
            if (f == null)
                throw new ArgumentException("No serialized field '" + field + "' on " + target.GetType().Name);
            f.SetValue(target, value);
        }

        /// <summary>Steps frames until condition() holds or seconds of real time pass; returns condition().</summary>
        public static bool RunUntil(Func<bool> condition, double seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds >= seconds)
                    return condition();
                PacedStep();
            }
            return true;
        }

        public static void RunFor(double seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
                PacedStep();
        }

        private static void PacedStep()
        {
            double start = s_Clock.Elapsed.TotalSeconds;
            Step();
            double left = FrameSeconds - (s_Clock.Elapsed.TotalSeconds - start);
            if (left > 0)
                Thread.Sleep(TimeSpan.FromSeconds(left));
        }

        /// <summary>One frame: Start, Update, FixedUpdate, posted actions, coroutines and Invokes, LateUpdate,
        /// end-of-frame destroys, pending async scene loads.</summary>
        public static void Step()
        {
            double now = s_Clock.Elapsed.TotalSeconds;
            float unscaled = Math.Min((float)(now - s_LastFrame), MaximumDeltaTime);
            s_LastFrame = now;
            Time.s_UnscaledDeltaTime = unscaled;
            Time.s_DeltaTime = unscaled * Time.timeScale;
            Time.s_Time += Time.s_DeltaTime;
            Time.s_FrameCount++;

            Component[] sorted = Sorted();
            foreach (Component c in sorted)
                if (c.m_EnabledSent && !c.m_Started && !c.m_Destroyed)
                {
                    c.m_Started = true;
                    Call(c, MessagesOf(c).Start);
                }
            // Update runs before any FixedUpdate of the same frame, and all of the frame's fixed
            // steps follow together. In Unity's player loop, FixedUpdate comes before Update.
            CallEach(Sorted(), m => m.Update);

            s_FixedTime += Time.s_DeltaTime;
            Time.s_InFixedUpdate = true;
            for (; s_FixedTime >= Time.fixedDeltaTime; s_FixedTime -= Time.fixedDeltaTime)
            {
                Time.s_FixedStepCount++;
                CallEach(Sorted(), m => m.FixedUpdate);
            }
            Time.s_InFixedUpdate = false;

            // Posted work (web replies) runs where Unity resumes the coroutine that waited for the
            // request: after Update, so an object that came with a loaded scene has started.
            for (int n = s_Posted.Count; n > 0 && s_Posted.TryDequeue(out Action action); n--)
                Run(action);
            RunCoroutines();
            RunInvokes();
            CallEach(Sorted(), m => m.LateUpdate);

            while (s_ToDestroy.Count > 0)
            {
                Object[] doomed = s_ToDestroy.ToArray();
                s_ToDestroy.Clear();
                foreach (Object o in doomed)
                    DestroyNow(o);
            }

            foreach (var load in s_Loads.ToArray())
            {
                if (!load.op.allowSceneActivation)
                {
                    load.op.m_Progress = 0.9f;
                    break;
                }
                s_Loads.Remove(load);
                LoadSceneNow(load.scene, load.mode);
                load.op.m_Progress = 1f;
                load.op.m_IsDone = true;
            }
        }

        /// <summary>Destroys every scene object, unloads the scenes, drops queued work, the PlayerPrefs cache and
        /// sceneLoaded handlers, clears QuitRequested and restarts time; keeps the scene builders and the loaded
        /// assets, which the game's static singletons (WorldProps) go on referring to.</summary>
        public static void Reset()
        {
            // Prefabs are assets, not scene objects: they stay, as loaded assets may still refer to them.
            foreach (GameObject go in s_Objects.ToArray())
                if (go.m_Transform.m_Parent == null && !go.m_IsPrefab)
                    DestroyNow(go);
            s_Objects.RemoveAll(go => !IsLivePrefab(go));
            s_Components.RemoveAll(c => !IsLivePrefab(c.m_GameObject));
            s_Sorted = null;
            s_Pending.Clear();
            s_DeferDepth = 0;
            s_ToDestroy.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_Loads.Clear();
            while (s_Posted.TryDequeue(out _))
            {
            }
            s_Scenes.Clear();
            s_ActiveScene = null;
            SceneManager.ClearSceneLoaded();
            Act.Reset();
            PlayerPrefs.Drop();
            QuitRequested = false;
            Time.s_Time = 0f;
            Time.s_FrameCount = 0;
            Time.timeScale = 1f;
            s_FixedTime = 0f;
            s_LastFrame = s_Clock.Elapsed.TotalSeconds;
        }

        internal static void RaiseLogged(LogType type, string text) => Logged?.Invoke(type, text);

        // ---- objects and lookups ----

        internal static void RegisterObject(GameObject go) => s_Objects.Add(go);

        internal static void RegisterComponent(Component c)
        {
            c.m_Serial = s_NextSerial++;
            s_Components.Add(c);
            s_Sorted = null;
        }

        private static bool IsLivePrefab(GameObject go) => !go.m_Destroyed && go.m_Transform.root.m_GameObject.m_IsPrefab;

        private static bool InScene(GameObject go) => !go.m_Destroyed && !go.m_Transform.root.m_GameObject.m_IsPrefab;

        /// <summary>Live objects of the loaded scenes (DontDestroyOnLoad ones included), in creation order.</summary>
        internal static IEnumerable<GameObject> SceneObjects() => s_Objects.Where(InScene).ToArray();

        /// <summary>Scene objects and their components (transforms too) of that type, in creation order.</summary>
        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive) => SceneObjects()
            .Where(go => includeInactive || go.activeInHierarchy)
            .SelectMany(go => go.m_Components.Prepend<Object>(go))
            .Where(type.IsInstanceOfType)
            .ToArray();

        // ---- lifecycle ----

        private sealed class Messages
        {
            internal int Order;
            internal MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy;
        }

        private static Messages MessagesOf(Component c)
        {
            Type type = c.GetType();
            if (!s_Messages.TryGetValue(type, out Messages m))
            {
                DefaultExecutionOrder order = type.GetCustomAttribute<DefaultExecutionOrder>(true);
                s_Messages[type] = m = new Messages
                {
                    Order = order?.order ?? 0,
                    Awake = FindMethod(type, "Awake"),
                    OnEnable = FindMethod(type, "OnEnable"),
                    Start = FindMethod(type, "Start"),
                    Update = FindMethod(type, "Update"),
                    FixedUpdate = FindMethod(type, "FixedUpdate"),
                    LateUpdate = FindMethod(type, "LateUpdate"),
                    OnDisable = FindMethod(type, "OnDisable"),
                    OnDestroy = FindMethod(type, "OnDestroy")
                };
            }
            return m;
        }

        /// <summary>The most derived instance method of that name without parameters, of any visibility.</summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null)
                    return m;
            }
            return null;
        }

        internal static void CallMessage(object target, string name) => Call(target, FindMethod(target.GetType(), name));

        private static void Call(object target, MethodInfo method)
        {
            if (method == null)
                return;
            try
            {
                // Any return value is dropped. An IEnumerator Start() therefore gets an enumerator
                // that is never advanced, and its body never runs. Unity runs such a Start as a
                // coroutine.
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static Component[] Sorted() => s_Sorted ??= s_Components
            .OrderBy(c => MessagesOf(c).Order).ThenBy(c => c.m_Serial).ToArray();

        private static void CallEach(Component[] components, Func<Messages, MethodInfo> message)
        {
            foreach (Component c in components)
            {
                MethodInfo m = message(MessagesOf(c));
                if (m != null && c.m_Started && c.m_EnabledSent && !c.m_Destroyed)
                    Call(c, m);
            }
        }

        internal static void BeginDefer() => s_DeferDepth++;

        internal static void EndDefer()
        {
            if (--s_DeferDepth > 0)
                return;
            List<Component> pending = new List<Component>(s_Pending);
            s_Pending.Clear();
            Activate(pending);
        }

        /// <summary>Brings the components' Awake/OnEnable/OnDisable state in line with their object's activity and
        /// enabled flag (queued while a scene builder or an Instantiate runs).</summary>
        internal static void Refresh(List<Component> components)
        {
            if (s_DeferDepth > 0)
                s_Pending.AddRange(components);
            else
                Activate(components);
        }

        private static void Activate(List<Component> components)
        {
            Component[] ordered = components.Where(c => !c.m_Destroyed).Distinct()
                .OrderBy(c => MessagesOf(c).Order).ThenBy(c => c.m_Serial).ToArray();
            // Every Awake in the batch runs before any OnEnable. Unity calls each component's
            // OnEnable straight after that component's own Awake, before the next component wakes.
            foreach (Component c in ordered)
                if (!c.m_Awoken && !c.m_Destroyed && InScene(c.m_GameObject) && c.m_GameObject.activeInHierarchy)
                {
                    c.m_Awoken = true;
                    Call(c, MessagesOf(c).Awake);
                }
            foreach (Component c in ordered)
            {
                bool want = c.m_Awoken && !c.m_Destroyed && InScene(c.m_GameObject) && c.m_GameObject.activeInHierarchy
                            && (!(c is Behaviour b) || b.m_Enabled);
                if (want && !c.m_EnabledSent)
                {
                    c.m_EnabledSent = true;
                    Call(c, MessagesOf(c).OnEnable);
                }
                else if (!want && c.m_EnabledSent)
                {
                    c.m_EnabledSent = false;
                    Call(c, MessagesOf(c).OnDisable);
                }
            }
        }

        /// <summary>After SetActive or SetParent: lifecycle calls for the subtree; an inactive object's coroutines stop.</summary>
        internal static void HierarchyChanged(GameObject go)
        {
            List<Component> components = new List<Component>();
            foreach (GameObject g in Subtree(go))
                components.AddRange(g.m_Components);
            foreach (Coroutine co in s_Coroutines)
                if (components.Contains(co.m_Owner) && !co.m_Owner.m_GameObject.activeInHierarchy)
                    co.m_Done = true;
            Refresh(components);
        }

        private static List<GameObject> Subtree(GameObject go)
        {
            List<GameObject> list = new List<GameObject> { go };
            for (int i = 0; i < list.Count; i++)
                foreach (Transform child in list[i].m_Transform.m_Children)
                    list.Add(child.m_GameObject);
            return list;
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object o) => s_ToDestroy.Add(o);

        /// <summary>OnDisable, then OnDestroy (for awoken components), then the objects compare equal to null.</summary>
        internal static void DestroyNow(Object o)
        {
            // Destroying a Transform returns here without a message. Unity also refuses to destroy
            // it but logs an error.
            if (o.m_Destroyed || o is Transform)
                return;
            List<GameObject> objects = o is GameObject go ? Subtree(go) : new List<GameObject>();
            List<Component> components = o is Component single ? new List<Component> { single } : objects.SelectMany(g => g.m_Components).ToList();
            foreach (Component c in components)
                if (c.m_EnabledSent)
                {
                    c.m_EnabledSent = false;
                    Call(c, MessagesOf(c).OnDisable);
                }
            foreach (Component c in components)
                if (c.m_Awoken)
                    Call(c, MessagesOf(c).OnDestroy);
            // For an Object that is neither a GameObject nor a Component, the component list is
            // empty, so only this flag is set. A ScriptableObject gets no OnDisable or OnDestroy
            // here, unlike Unity, which calls both.
            o.m_Destroyed = true;
            foreach (Component c in components)
            {
                c.m_Destroyed = true;
                s_Components.RemoveAll(x => ReferenceEquals(x, c));
                foreach (Coroutine co in s_Coroutines)
                    if (co.m_Owner == (object)c)
                        co.m_Done = true;
            }
            foreach (GameObject g in objects)
            {
                g.m_Destroyed = true;
                s_Objects.RemoveAll(x => ReferenceEquals(x, g));
            }
            if (o is Component component)
                component.m_GameObject.m_Components.RemoveAll(x => ReferenceEquals(x, component));
            if (o is GameObject root)
                root.m_Transform.m_Parent?.m_Children.RemoveAll(x => ReferenceEquals(x, root.m_Transform));
            s_Sorted = null;
        }

        // ---- coroutines and Invoke ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!InScene(owner.m_GameObject) || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in s_Coroutines)
                if (co.m_Owner == (object)owner && (routine == null || co.m_Routine == routine))
                    co.m_Done = true;
        }

        /// <summary>Runs the routine to its next yield; a yielded IEnumerator (WaitUntil too) runs nested on top.</summary>
        private static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    co.m_Done = true;
                    Debug.LogException(e);
                    return;
                }
                if (co.m_Done)
                    return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    co.m_Done = co.m_Stack.Count == 0;
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Wait = yielded;
                co.m_Frame = Time.s_FrameCount;
                if (yielded is WaitForSeconds wait)
                    co.m_ResumeTime = Time.s_Time + wait.m_Seconds;
                return;
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done || co.m_Frame == Time.s_FrameCount)
                    continue;
                // Any other yielded value, such as WaitForEndOfFrame or WaitForFixedUpdate,
                // resumes on the next frame here. Unity resumes those at the end of the same frame
                // or after the next FixedUpdate.
                bool ready = co.m_Wait switch
                {
                    WaitForSeconds _ => Time.s_Time >= co.m_ResumeTime,
                    Coroutine other => other.m_Done,
                    AsyncOperation op => op.m_IsDone,
                    _ => true
                };
                if (ready)
                    Advance(co);
            }
            s_Coroutines.RemoveAll(co => co.m_Done);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time) =>
            s_Invokes.Add((owner, method, Time.s_Time + time));

        private static void RunInvokes()
        {
            foreach (var call in s_Invokes.ToArray())
            {
                if (Time.s_Time < call.time)
                    continue;
                s_Invokes.Remove(call);
                if (call.owner.m_Destroyed)
                    continue;
                MethodInfo m = FindMethod(call.owner.GetType(), call.method);
                if (m == null)
                    Debug.LogError("Trying to Invoke method: " + call.owner.GetType().Name + "." + call.method + " couldn't be called.");
                else
                    Call(call.owner, m);
            }
        }

        // ---- scenes ----

        /// <summary>Runs the scene's builder with lifecycle calls deferred until it returns; Single first
        /// destroys every object not kept by DontDestroyOnLoad. Raises sceneLoaded.</summary>
        internal static void LoadSceneNow(string name, LoadSceneMode mode)
        {
            if (!s_Builders.TryGetValue(name, out Action build))
            {
                LogUnknownScene(name);
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in s_Objects.ToArray())
                    if (go.m_Transform.m_Parent == null && !go.m_IsPrefab && !go.m_DontDestroyOnLoad)
                        DestroyNow(go);
                s_Scenes.Clear();
                s_ActiveScene = null;
            }
            s_Scenes.Add(name);
            s_ActiveScene ??= name;
            int queued = s_ToDestroy.Count;
            BeginDefer();
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                EndDefer();
            }
            // What the scene's own Awake destroyed (a duplicate singleton) goes now and never starts.
            foreach (Object o in s_ToDestroy.Skip(queued).ToArray())
            {
                s_ToDestroy.Remove(o);
                DestroyNow(o);
            }
            Run(() => SceneManager.RaiseSceneLoaded(new Scene(name), mode));
        }

        internal static AsyncOperation QueueSceneLoad(string name, LoadSceneMode mode)
        {
            if (!s_Builders.ContainsKey(name))
            {
                LogUnknownScene(name);
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            s_Loads.Add((op, name, mode));
            return op;
        }

        private static void LogUnknownScene(string name) => Debug.LogError("Scene '" + name +
            "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
    }
}
