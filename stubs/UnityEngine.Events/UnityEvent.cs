// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    /// <summary>Listeners are called in the order added; one added or removed during Invoke takes effect next time.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] readonly List<Delegate> _listeners = new List<Delegate>();

        /// <summary>The listeners a scene wires in its data: the component named by type on the target
        /// object, its method, and a fixed argument (else the event's own argument, if the method takes one).</summary>
        [Serializable]
        public class PersistentCall
        {
            public GameObject target;
            public string type;
            public string method;
            public string argument;
        }

        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        protected void InvokePersistent(object arg)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                if (call.target == null) continue;
                foreach (var c in call.target.GetComponents<Component>())
                {
                    var t = c.GetType();
                    while (t != null && t.Name != call.type) t = t.BaseType;
                    if (t == null) continue;
                    // As Unity binds a call without an argument on a plain UnityEvent to the overload without
                    // parameters, and any other call to the one-parameter overload.
                    int want = call.argument == null && this is UnityEvent ? 0 : 1;
                    var ms = Array.FindAll(c.GetType().GetMethods(), x => x.Name == call.method && x.ReturnType == typeof(void) && x.GetParameters().Length <= 1);
                    var m = Array.Find(ms, x => x.GetParameters().Length == want) ?? (ms.Length > 0 ? ms[0] : null);
                    if (m == null) continue;
                    var ps = m.GetParameters();
                    object[] args = ps.Length == 0 ? null : new[] { call.argument != null
                        ? Convert.ChangeType(call.argument, ps[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) : arg };
                    try { m.Invoke(c, args); }
                    catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    break;
                }
            }
        }

        protected void AddDelegate(Delegate d) { if (d != null) _listeners.Add(d); }
        protected void RemoveDelegate(Delegate d)
        {
            int i = _listeners.FindIndex(x => x.Equals(d));
            if (i >= 0) _listeners.RemoveAt(i);
        }
        protected Delegate[] Snapshot() => _listeners.ToArray();

        public void RemoveAllListeners() => _listeners.Clear();
        public int GetPersistentEventCount() => m_PersistentCalls.Count;
        internal int ListenerCount => _listeners.Count;
        public override string ToString() => base.ToString() + " " + GetType().FullName;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);
        public void Invoke() { InvokePersistent(null); foreach (UnityAction d in Snapshot()) d(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (UnityAction<T0> d in Snapshot()) d(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveDelegate(call);
        /// <summary>
        /// Unlike Unity, this event and the three-argument one never run the persistent calls wired
        /// in scene data; only listeners added at runtime are called.
        /// </summary>
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> d in Snapshot()) d(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> d in Snapshot()) d(arg0, arg1, arg2); }
    }
}
