// Stand-in for the Unity player's loop, headless: simulated frames of a fixed 1/60 s, the
// MonoBehaviour messages found by name (private ones too), coroutines with every yield form src
// uses, and the end-of-frame destroy queue. The player program and the tests drive it with Step().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameStep = 1f / 60f;

        class State
        {
            public bool awoken, started, enableCalled;
        }

        static readonly Dictionary<MonoBehaviour, State> _states = new Dictionary<MonoBehaviour, State>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> _destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs after Update and the coroutines each frame (DOTween's update).</summary>
        public static event Action LateTick;
        /// <summary>Runs once a frame before the behaviours' Update (input state).</summary>
        public static event Action EarlyTick;
        /// <summary>Runs when the application quits, after OnApplicationQuit.</summary>
        public static event Action Quitting;

        public static bool IsQuitting { get; private set; }
        /// <summary>True while Step runs (scene loads asked for then wait for the frame's end).</summary>
        public static bool InFrame { get; private set; }
        static readonly List<Action> _endOfFrame = new List<Action>();

        /// <summary>Runs the action after this frame's destroy queue (or the next frame's, outside a frame).</summary>
        internal static void AtEndOfFrame(Action action) => _endOfFrame.Add(action);

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            InFrame = true;
            try { StepFrame(); }
            finally { InFrame = false; }
        }

        static void StepFrame()
        {
            Time.Advance();
            Input.NextFrame();
            EarlyTick?.Invoke();
            RunStarts();
            // FixedUpdate is sent exactly once per frame and fixedDeltaTime is never read, unlike
            // Unity, which calls it zero or more times a frame to keep a fixed physics step.
            foreach (var b in LiveBehaviours()) if (b.isActiveAndEnabled) Invoke(b, "FixedUpdate");
            foreach (var b in LiveBehaviours()) { RunStartIfNeeded(b); if (b.isActiveAndEnabled) Invoke(b, "Update"); }
            RunCoroutines(endOfFrame: false);
            LateTick?.Invoke();
            foreach (var b in LiveBehaviours()) if (b.isActiveAndEnabled) Invoke(b, "LateUpdate");
            RunCoroutines(endOfFrame: true);
            ProcessDestroyQueue();
            while (_endOfFrame.Count > 0)
            {
                var actions = _endOfFrame.ToList();
                _endOfFrame.Clear();
                foreach (var a in actions)
                {
                    try { a(); }
                    catch (Exception ex) { Debug.LogException(ex); }
                }
            }
        }

        /// <summary>Runs frames until the given simulated unscaled seconds have passed.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameStep - 1e-4));
            for (int i = 0; i < frames && !IsQuitting; i++) Step();
        }

        /// <summary>Runs frames until the condition holds or the simulated seconds run out.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end || IsQuitting) return false;
                Step();
            }
            return true;
        }

        /// <summary>Sends OnApplicationQuit to every behaviour, then the quit listeners.</summary>
        public static void Quit()
        {
            if (IsQuitting) return;
            IsQuitting = true;
            foreach (var b in LiveBehaviours()) Invoke(b, "OnApplicationQuit");
            PlayerPrefs.SaveIfLoaded();
            Quitting?.Invoke();
        }

        /// <summary>Sends OnApplicationFocus(focus) to every active behaviour.</summary>
        public static void SetFocus(bool focus)
        {
            Application.isFocused = focus;
            foreach (var b in LiveBehaviours()) if (b.isActiveAndEnabled) Invoke(b, "OnApplicationFocus", focus);
        }

        /// <summary>Destroys every object and clears all state (used between tests).</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.AllRoots().ToList()) go.DestroyNow();
            _states.Clear(); _behaviours.Clear(); _coroutines.Clear(); _destroyQueue.Clear(); _endOfFrame.Clear();
            LateTick = null; EarlyTick = null; Quitting = null;
            IsQuitting = false;
            Time.Reset();
            SceneManagement.SceneManager.ResetAll();
            Input.ResetState(); Screen.ResetState(); Application.ResetState();
            PlayerPrefs.Unload(); AssetLoader.ResetCaches();
            ResetHooks?.Invoke();
        }
        /// <summary>Other stand-ins clear their static state here on Reset.</summary>
        public static event Action ResetHooks;

        static List<MonoBehaviour> LiveBehaviours() => _behaviours.Where(b => !b.destroyed).ToList();

        // ---- components and messages ----

        internal static Component AddComponent(GameObject go, Type type, Action<Component> prepare)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (t != null && !t.IsAbstract && !t.IsInterface && go.GetComponent(t) == null) AddComponent(go, t, null);
            if (type.IsAbstract) throw new ArgumentException($"Cannot add abstract component {type}");
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectRef = go;
            go.components.Add(c);
            c.OnAttached();
            if (prepare != null) prepare(c); else SerializedFields.Prepare(c, null);
            if (c is MonoBehaviour mb && !go.inTemplate) Register(mb);
            return c;
        }

        /// <summary>Adds a behaviour to the loop and sends Awake/OnEnable as Unity does (unless activate is false).</summary>
        internal static void Register(MonoBehaviour mb, bool activate = true)
        {
            if (_states.ContainsKey(mb)) return;
            _states[mb] = new State();
            _behaviours.Add(mb);
            if (activate && mb.gameObject.activeInHierarchy) Activate(mb);
        }

        /// <summary>Brings a built hierarchy to life: registers its behaviours, then sends Awake/OnEnable to the active ones.</summary>
        internal static void RegisterHierarchy(GameObject root)
        {
            foreach (var t in root.transform.SelfAndDescendants())
                foreach (var c in t.gameObject.components.ToList())
                    if (c is MonoBehaviour mb && !mb.destroyed) Register(mb, false);
            if (root.activeInHierarchy) HierarchyActiveChanged(root, true);
        }

        static void Activate(MonoBehaviour mb)
        {
            var s = _states[mb];
            if (!s.awoken) { s.awoken = true; Invoke(mb, "Awake"); }
            if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabledRaw && !s.enableCalled) { s.enableCalled = true; Invoke(mb, "OnEnable"); }
        }

        static void Deactivate(MonoBehaviour mb, bool stopCoroutines)
        {
            if (!_states.TryGetValue(mb, out var s)) return;
            if (s.enableCalled) { s.enableCalled = false; Invoke(mb, "OnDisable"); }
            if (stopCoroutines) StopAllCoroutines(mb);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            foreach (var mb in ActiveSubtreeBehaviours(go.transform))
                if (active) Activate(mb); else Deactivate(mb, true);
        }

        static IEnumerable<MonoBehaviour> ActiveSubtreeBehaviours(Transform t)
        {
            foreach (var c in t.gameObject.components.ToList()) if (c is MonoBehaviour mb && _states.ContainsKey(mb)) yield return mb;
            foreach (var ch in t.children.ToList())
                if (ch.gameObject.activeSelf)
                    foreach (var mb in ActiveSubtreeBehaviours(ch)) yield return mb;
        }

        internal static void BehaviourEnabledChanged(Behaviour b, bool enabled)
        {
            if (!(b is MonoBehaviour mb) || !_states.ContainsKey(mb) || !mb.gameObject.activeInHierarchy) return;
            if (enabled) Activate(mb); else Deactivate(mb, false);
        }

        static void RunStarts()
        {
            foreach (var b in LiveBehaviours()) RunStartIfNeeded(b);
        }
        static void RunStartIfNeeded(MonoBehaviour b)
        {
            if (b.destroyed || !_states.TryGetValue(b, out var s) || s.started || !b.isActiveAndEnabled) return;
            s.started = true;
            var m = FindMethod(b.GetType(), "Start");
            if (m == null) return;
            if (m.ReturnType == typeof(IEnumerator))
            {
                IEnumerator e = null;
                try { e = (IEnumerator)m.Invoke(b, null); }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
                if (e != null) StartCoroutine(b, e);
            }
            else Invoke(b, "Start");
        }

        internal static void DestroyGameObject(GameObject go)
        {
            foreach (var ch in go.transform.children.ToList()) ch.gameObject.DestroyNow();
            bool wasActive = go.activeInHierarchy;
            foreach (var c in go.components.ToList())
            {
                if (c is Transform) continue;
                DestroyComponent(c, wasActive);
            }
            var tr = go.transform;
            if (tr.parentRef != null) tr.parentRef.children.Remove(tr);
            else go.sceneRef.Data?.roots.Remove(go);
            tr.destroyed = true;
            go.destroyed = true;
        }

        internal static void DestroyComponent(Component c) => DestroyComponent(c, c.gameObject != null && c.gameObject.activeInHierarchy);

        static void DestroyComponent(Component c, bool wasActive)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb && _states.TryGetValue(mb, out var s))
            {
                Deactivate(mb, true);
                if (s.awoken) Invoke(mb, "OnDestroy");
                _states.Remove(mb);
                _behaviours.Remove(mb);
            }
            c.gameObjectRef?.components.Remove(c);
            c.destroyed = true;
        }

        internal static void QueueDestroy(Object obj, float delay) => _destroyQueue.Add((obj, Time.time + delay));

        static void ProcessDestroyQueue()
        {
            var due = _destroyQueue.Where(d => d.time <= Time.time + 1e-6f).ToList();
            foreach (var d in due) _destroyQueue.Remove(d);
            foreach (var d in due) if (d.obj) d.obj.DestroyNow();
        }

        internal static MethodInfo FindMethod(Type type, string name, Type argType = null)
        {
            if (_methods.TryGetValue((type, name + argType), out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && (argType == null ? m.GetParameters().Length == 0
                        : m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(argType)));
            _methods[(type, name + argType)] = found;
            return found;
        }

        static void Invoke(object target, string name, object arg = null)
        {
            var m = FindMethod(target.GetType(), name, arg?.GetType());
            if (m == null) return;
            try
            {
                var r = m.Invoke(target, arg == null ? null : new[] { arg });
                if (r is IEnumerator e && target is MonoBehaviour mb && mb.isActiveAndEnabled) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
        }

        internal static void InvokeMessage(object target, string name) => Invoke(target, name);

        internal static void InvokeMessageInHierarchy(GameObject go, string name)
        {
            foreach (var c in go.components.ToList()) if (c is MonoBehaviour) Invoke(c, name);
        }

        internal static void SendMessage(GameObject go, string name, object value)
        {
            foreach (var c in go.components.ToList()) if (c is MonoBehaviour) Invoke(c, name, value);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co) { co.done = true; _coroutines.Remove(co); }
        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in _coroutines.Where(c => c.owner == owner && c.root == routine).ToList()) StopCoroutine(co);
        }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in _coroutines.Where(c => ReferenceEquals(c.owner, owner)).ToList()) StopCoroutine(co);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in _coroutines.ToList())
            {
                if (co.done || co.endOfFrame != endOfFrame) continue;
                if (co.owner.destroyed) { StopCoroutine(co); continue; }
                if (co.startFrame == Time.frameCount && !endOfFrame) continue;
                if (!Ready(co)) continue;
                Advance(co);
            }
        }

        internal static void ResumeWaitingOn(object awaited)
        {
            foreach (var co in _coroutines.ToList())
                if (!co.done && ReferenceEquals(co.waitingOn, awaited) && !co.owner.destroyed) Advance(co);
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waitingOn)
            {
                case null: return true;
                case WaitForSeconds w: return Time.time >= co.waitUntil - 1e-6f;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void Advance(Coroutine co)
        {
            co.waitingOn = null;
            co.endOfFrame = false;
            co.startFrame = Time.frameCount;
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    StopCoroutine(co);
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { StopCoroutine(co); return; }
                    continue;
                }
                var cur = top.Current;
                switch (cur)
                {
                    case null: return;
                    case WaitForSeconds w: co.waitingOn = w; co.waitUntil = Time.time + w.seconds; return;
                    case WaitForEndOfFrame _: co.endOfFrame = true; return;
                    case Coroutine c: if (c.done) continue; co.waitingOn = c; return;
                    case AsyncOperation op: if (op.isDone) continue; co.waitingOn = op; return;
                    case IEnumerator e: co.stack.Push(e); continue;
                    // Any other yield, WaitForFixedUpdate among them, resumes in the next frame's
                    // coroutine pass just as a null yield does, unlike Unity, which resumes
                    // WaitForFixedUpdate after the next physics step.
                    default: return;
                }
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float waitUntil;
        internal bool endOfFrame, done;
        internal int startFrame;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float _until;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; _until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < _until - 1e-6f;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => _predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Only 0 or 1 here, unlike Unity, which reports values in between while loading.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        /// <summary>
        /// A handler added after Complete is never called, unlike Unity, which calls it at once
        /// when the operation is already done.
        /// </summary>
        public event Action<AsyncOperation> completed;
        /// <summary>As in Unity, the coroutines waiting on the operation resume as it completes, before the
        /// Start of the objects it loaded.</summary>
        internal void Complete() { isDone = true; completed?.Invoke(this); EngineLoop.ResumeWaitingOn(this); }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        /// <summary>
        /// Just deltaTime here, without the smoothing Unity applies.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        /// <summary>
        /// Equal to time and never reset when a scene loads, unlike Unity.
        /// </summary>
        public static float timeSinceLevelLoad => time;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            // Every frame lasts exactly FrameStep of unscaled time whatever the wall clock does,
            // unlike Unity's measured frame time.
            unscaledDeltaTime = EngineLoop.FrameStep;
            // As Unity's: maximumDeltaTime bounds the scaled step, so a high timeScale speeds up less.
            deltaTime = Math.Min(EngineLoop.FrameStep * timeScale, maximumDeltaTime);
            time += deltaTime;
            unscaledTime += unscaledDeltaTime;
            // Advances by the simulated step rather than the wall clock, unlike Unity, so
            // WaitForSecondsRealtime also counts simulated time.
            realtimeSinceStartup += unscaledDeltaTime;
        }
        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0;
            timeScale = 1f; frameCount = 0;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type a, Type b) { m_Type0 = a; m_Type1 = b; }
        public RequireComponent(Type a, Type b, Type c) { m_Type0 = a; m_Type1 = b; m_Type2 = c; }
    }
}
