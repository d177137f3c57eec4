// Stand-in for the Unity engine's object model: Object (with Unity's null for destroyed objects),
// GameObject, Component, Behaviour, MonoBehaviour and ScriptableObject, run headless by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId = 1;
        int _id = _nextId++;
        string _name = "";
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value ?? ""; }
        public int GetInstanceID() => _id;
        public HideFlags hideFlags { get; set; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => _id;
        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }
        internal virtual void DestroyNow() { destroyed = true; }
        /// <summary>Gives a memberwise copy its own identity.</summary>
        internal void NewIdentity() { _id = _nextId++; destroyed = false; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null || go.transform.root.gameObject.template) return;
            go.transform.root.gameObject.MoveToScene(SceneManager.DontDestroyOnLoadScene);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent);
        /// <summary>
        /// The worldPositionStays argument is ignored here, unlike Unity, where false keeps the
        /// clone's local position and rotation relative to the new parent instead of its world
        /// placement.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var o = (T)Cloner.Clone(original, null);
            var tr = (o as GameObject)?.transform ?? (o as Component)?.transform;
            if (tr != null) { tr.position = position; tr.rotation = rotation; }
            return o;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var o = (T)Cloner.Clone(original, parent);
            var tr = (o as GameObject)?.transform ?? (o as Component)?.transform;
            if (tr != null) { tr.position = position; tr.rotation = rotation; }
            return o;
        }
        public static Object Instantiate(Object original) => Cloner.Clone(original, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent);
        /// <summary>
        /// The instantiateInWorldSpace argument is dropped here, unlike Unity, where false places
        /// the clone by its local values under the parent.
        /// </summary>
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Instantiate<Object>(original, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Instantiate<Object>(original, position, rotation, parent);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType<Object>().Where(type.IsInstanceOfType).ToArray();
        /// <summary>
        /// Only components found under the scene roots are collected here, so asking for GameObject
        /// or ScriptableObject types gives an empty array, unlike Unity, which also returns loaded
        /// GameObjects and other objects of the requested type.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (var go in GameObject.AllRoots().ToList())
                foreach (var c in go.GetComponentsInChildren<Component>(false))
                    if (c is T t) result.Add(t);
            return result.ToArray();
        }
    }

    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool _activeSelf = true;
        internal Scene sceneRef;
        /// <summary>A prefab or asset object: in no scene, never active, its behaviours not run.</summary>
        internal bool template;
        internal bool activeSelfRaw { set => _activeSelf = value; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool register)
        {
            this.name = name;
            sceneRef = SceneManager.GetActiveScene();
            // Every GameObject gets a RectTransform as its first component in this stub, unlike
            // Unity, where a new GameObject gets a plain Transform and only UI objects use
            // RectTransform.
            var tr = new RectTransform();
            tr.gameObjectRef = this;
            components.Add(tr);
            if (register) sceneRef.Data?.roots.Add(this);
        }
        /// <summary>A new root object outside every scene (a prefab template).</summary>
        internal static GameObject CreateTemplate(string name) => new GameObject(name, false) { template = true, sceneRef = default };
        /// <summary>A new object placed under parent (not a root, no messages).</summary>
        internal static GameObject CreateChild(string name, Transform parent)
        {
            if (parent == null) return CreateTemplate(name);
            var go = new GameObject(name, false);
            go.transform.parentRef = parent;
            parent.children.Add(go.transform);
            go.sceneRef = parent.root.gameObject.sceneRef;
            return go;
        }
        internal bool inTemplate => transform.root.gameObject.template;

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public Scene scene => transform.root.gameObject.sceneRef;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !destroyed && _activeSelf && (transform.parent == null ? !template : transform.parent.gameObject.activeInHierarchy);
        internal bool isRoot => transform.parent == null;

        internal void MoveToScene(Scene s)
        {
            if (sceneRef.Data == s.Data) return;
            sceneRef.Data?.roots.Remove(this);
            sceneRef = s;
            if (transform.parent == null) s.Data?.roots.Add(this);
        }

        internal static IEnumerable<GameObject> AllRoots() => SceneManager.AllSceneData().SelectMany(d => d.roots.ToList());

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive) EngineLoop.HierarchyActiveChanged(this, isActive);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => EngineLoop.AddComponent(this, type, null);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => ComponentsBelow<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => ComponentsBelow<T>(includeInactive).ToArray();
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parentRef)
                foreach (var c in t.gameObject.components) if (!c.destroyed && c is T found) return found;
            return default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            for (var t = transform; t != null; t = t.parentRef)
                if (includeInactive || t.gameObject.activeInTree) l.AddRange(t.gameObject.components.Where(c => !c.destroyed).OfType<T>());
            return l.ToArray();
        }

        /// <summary>Active by its own and its parents' flags (a prefab template's objects count as active here).</summary>
        internal bool activeInTree => !destroyed && _activeSelf && (transform.parentRef == null || transform.parentRef.gameObject.activeInTree);

        IEnumerable<T> ComponentsBelow<T>(bool includeInactive)
        {
            foreach (var t in transform.SelfAndDescendants())
            {
                if (t.destroyed || !includeInactive && !t.gameObject.activeInTree) continue;
                foreach (var c in t.gameObject.components.ToList()) if (!c.destroyed && c is T found) yield return found;
            }
        }

        public void SendMessage(string method) => EngineLoop.SendMessage(this, method, null);
        public void SendMessage(string method, object value) => EngineLoop.SendMessage(this, method, value);

        public static GameObject Find(string name)
        {
            foreach (var root in AllRoots())
                foreach (var t in root.transform.SelfAndDescendants())
                    if (t.gameObject.name == name && t.gameObject.activeInHierarchy) return t.gameObject;
            return null;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            EngineLoop.DestroyGameObject(this);
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectRef;
        public GameObject gameObject => gameObjectRef;
        public Transform transform => gameObjectRef?.transform;
        public override string name { get => gameObjectRef?.name ?? ""; set { if (gameObjectRef != null) gameObjectRef.name = value; } }
        public string tag { get => gameObjectRef.tag; set => gameObjectRef.tag = value; }

        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();
        public Component GetComponent(Type type) => gameObjectRef.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObjectRef.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObjectRef.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObjectRef.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObjectRef.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            result.AddRange(gameObjectRef.GetComponentsInChildren<T>(includeInactive));
        }
        public T GetComponentInParent<T>() => gameObjectRef.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObjectRef.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string method) => gameObjectRef.SendMessage(method);
        public void SendMessage(string method, object value) => gameObjectRef.SendMessage(method, value);

        /// <summary>Called when the component has been added to its GameObject (before its fields are filled).</summary>
        internal virtual void OnAttached() { }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Transform) { gameObjectRef?.DestroyNow(); return; }
            EngineLoop.DestroyComponent(this);
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                EngineLoop.BehaviourEnabledChanged(this, value);
            }
        }
        internal bool enabledRaw { get => _enabled; set => _enabled = value; }
        public bool isActiveAndEnabled => !destroyed && _enabled && gameObjectRef != null && gameObjectRef.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (gameObjectRef == null || !gameObjectRef.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine);
        }
        public Coroutine StartCoroutine(string methodName)
        {
            var m = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) EngineLoop.StopCoroutine(routine); }
        public void StopCoroutine(IEnumerator routine) { if (routine != null) EngineLoop.StopCoroutine(this, routine); }
        public void StopAllCoroutines() => EngineLoop.StopAllCoroutines(this);

        public void Invoke(string methodName, float time)
        {
            StartCoroutine(InvokeRoutine(methodName, time));
        }
        IEnumerator InvokeRoutine(string methodName, float time)
        {
            if (time > 0) yield return new WaitForSeconds(time);
            EngineLoop.InvokeMessage(this, methodName);
        }
        /// <summary>
        /// The body is empty in this stub, so calls already scheduled by Invoke still run, unlike
        /// Unity, where CancelInvoke stops all pending Invoke calls on this behaviour.
        /// </summary>
        public void CancelInvoke() { }

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = type.Name;
            SerializedFields.Prepare(so, null);
            EngineLoop.InvokeMessage(so, "Awake");
            EngineLoop.InvokeMessage(so, "OnEnable");
            return so;
        }
    }
}
