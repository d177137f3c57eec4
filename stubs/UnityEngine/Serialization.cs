// Stand-in for the Unity engine's serialization of object fields: Prepare fills a new object's
// serialized fields from data-file values and then, for what stays null, as a scene would hold it
// (child objects, blank art and audio placeholders); Cloner copies objects for Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Prepare records the object's type on a per-thread chain and writes the data file's values
    /// through ApplyFields and Convert, remembering which fields the data named. AutoFill then
    /// gives the remaining null serialized fields default values, recursing into nested
    /// serializable classes while the chain stays within MaxDepth and does not already hold the
    /// type. References to objects that do not exist yet when read are queued as fixups in the
    /// LoadContext, so RunFixups must run once the whole file is built. Cloner works in two passes:
    /// CloneTree builds the full object and component tree while filling a source-to-copy map, and
    /// only then do CopyFields and DeepCopy write field values, so references into the source
    /// hierarchy can be redirected to their copies.
    /// </summary>
    internal static class SerializedFields
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Unity stops at ten levels of nested serialized classes, but this stub goes to sixteen.
        /// Past that depth Prepare still applies data values and skips only the auto-fill.
        /// </summary>
        const int MaxDepth = 16;
        static readonly Assembly StubsAssembly = typeof(SerializedFields).Assembly;
        static readonly HashSet<string> PlaceholderNames = new HashSet<string> { "TMP_FontAsset", "TMP_SpriteAsset", "TMP_ColorGradient", "TMP_StyleSheet" };

        /// <summary>The types being filled further up the chain (recursion guard).</summary>
        [ThreadStatic] static List<Type> _chain;

        /// <summary>State of one data file's load: its top objects and the references resolved at its end.</summary>
        internal sealed class LoadContext
        {
            public string source;
            public GameObject root;              // a GameObject asset's root
            public List<GameObject> sceneRoots;  // a scene's roots
            public readonly List<Action> fixups = new List<Action>();
            public void RunFixups()
            {
                foreach (var f in fixups.ToList()) f();
                fixups.Clear();
            }
            public IEnumerable<GameObject> Tops() => sceneRoots ?? (root != null ? new List<GameObject> { root } : new List<GameObject>());
        }

        internal static void Prepare(object obj, JObject data) => Prepare(obj, data, null, (obj as Component)?.gameObject);

        /// <summary>Applies the data's values, then fills each null serialized field the data did not name.</summary>
        internal static void Prepare(object obj, JObject data, LoadContext ctx, GameObject owner)
        {
            var chain = _chain ??= new List<Type>();
            chain.Add(obj.GetType());
            try
            {
                var named = new HashSet<string>();
                if (data != null) ApplyFields(obj, data, ctx, owner, named);
                if (chain.Count <= MaxDepth) AutoFill(obj, ctx, owner, named, chain);
            }
            finally { chain.RemoveAt(chain.Count - 1); }
        }

        // ---- which fields ----

        internal static IEnumerable<FieldInfo> AllFields(Type t, Type stopAt = null)
        {
            for (; t != null && t != typeof(object) && t != stopAt; t = t.BaseType)
                foreach (var f in t.GetFields(Declared)) yield return f;
        }

        static bool HasAttr(MemberInfo m, string name) => m.GetCustomAttributes(true).Any(a => a.GetType().Name == name);

        /// <summary>Unity's rule: public or [SerializeField] (or Odin's [OdinSerialize]); not static, const, readonly or [NonSerialized].</summary>
        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized &&
            (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true) || HasAttr(f, "OdinSerializeAttribute"));

        static bool IsInjected(FieldInfo f) => f.GetCustomAttributes(true).Any(a => a.GetType().Name.StartsWith("Inject"));

        static MemberInfo FindMember(Type t, string name)
        {
            foreach (var f in AllFields(t)) if (f.Name == name || f.Name == "<" + name + ">k__BackingField") return f;
            for (var b = t; b != null && b != typeof(object); b = b.BaseType)
            {
                var p = b.GetProperty(name, Declared);
                if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        // ---- data values ----

        static void ApplyFields(object obj, JObject data, LoadContext ctx, GameObject owner, HashSet<string> named)
        {
            foreach (var p in data.Properties())
            {
                if (p.Name.StartsWith("$")) continue;
                var m = FindMember(obj.GetType(), p.Name);
                if (m == null) { Debug.LogWarning($"Data file {ctx?.source}: {obj.GetType().FullName} has no field '{p.Name}'"); continue; }
                var f = m as FieldInfo;
                var pi = m as PropertyInfo;
                Type type = f?.FieldType ?? pi.PropertyType;
                Action<object> set = v => { if (f != null) f.SetValue(obj, v); else pi.SetValue(obj, v); };
                object current = f != null ? f.GetValue(obj) : (pi.CanRead ? SafeGet(pi, obj) : null);
                try
                {
                    var v = Convert(p.Value, type, ctx, owner, current, p.Name, set);
                    set(v);
                }
                catch (Exception e) { Debug.LogWarning($"Data file {ctx?.source}: {obj.GetType().Name}.{p.Name}: {e.Message}"); }
                named.Add(f?.Name ?? pi.Name);
            }
        }

        static object SafeGet(PropertyInfo p, object o) { try { return p.GetValue(o); } catch { return null; } }

        /// <summary>A JSON value as a value of the type; late receives a reference resolved at the file's end.</summary>
        internal static object Convert(JToken tok, Type t, LoadContext ctx, GameObject owner, object current, string hint, Action<object> late)
        {
            if (tok == null || tok.Type == JTokenType.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            var under = Nullable.GetUnderlyingType(t);
            if (under != null) return Convert(tok, under, ctx, owner, null, hint, late);
            if (t.IsEnum)
                return tok.Type == JTokenType.String ? Enum.Parse(t, (string)tok, true) : Enum.ToObject(t, tok.Value<long>());
            if (t == typeof(string) || t.IsPrimitive || t == typeof(decimal)) return tok.ToObject(t);
            if (typeof(Object).IsAssignableFrom(t)) return ConvertObject(tok, t, ctx, owner, hint, late);

            if (t.IsArray || IsGeneric(t, typeof(List<>)))
            {
                var elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                int n = tok is JArray ja ? ja.Count : tok.Value<int>();
                IList target = t.IsArray ? Array.CreateInstance(elem, n) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < n; i++)
                {
                    int idx = i;
                    if (!t.IsArray) target.Add(elem.IsValueType ? Activator.CreateInstance(elem) : null);
                    target[i] = tok is JArray arr
                        ? Convert(arr[i], elem, ctx, owner, null, hint + i, o => target[idx] = o)
                        : AutoValue(elem, ctx, owner, hint + i, _chain ?? new List<Type>());
                }
                return target;
            }
            if (t.IsGenericType && t.GetGenericArguments().Length == 2 && typeof(IDictionary).IsAssignableFrom(t))
            {
                var args = t.GetGenericArguments();
                var dict = (IDictionary)Activator.CreateInstance(t);
                foreach (var p in ((JObject)tok).Properties())
                {
                    var key = args[0].IsEnum ? Enum.Parse(args[0], p.Name, true) : System.Convert.ChangeType(p.Name, args[0], System.Globalization.CultureInfo.InvariantCulture);
                    dict[key] = Convert(p.Value, args[1], ctx, owner, null, hint + "." + p.Name, o => dict[key] = o);
                }
                return dict;
            }
            if (tok is JArray vals && t.IsValueType)
            {
                // A struct from its fields in order: [x, y, z], [r, g, b, a], [x, y, width, height].
                var box = Activator.CreateInstance(t);
                var fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public).OrderBy(f => f.MetadataToken).ToList();
                for (int i = 0; i < vals.Count && i < fields.Count; i++) fields[i].SetValue(box, vals[i].ToObject(fields[i].FieldType));
                return box;
            }
            if (tok is JObject o && (t.IsValueType || t.IsClass) && t != typeof(object) && !typeof(Delegate).IsAssignableFrom(t))
            {
                var concrete = t;
                if (o["$type"] != null)
                {
                    concrete = AssetLoader.FindType((string)o["$type"]);
                    if (concrete == null || !t.IsAssignableFrom(concrete)) throw new ArgumentException($"$type '{o["$type"]}' is not a {t.Name}");
                }
                if (concrete.IsAbstract || concrete.IsInterface) throw new ArgumentException($"{t.Name} is abstract: give \"$type\"");
                var inst = current != null && current.GetType() == concrete && !t.IsValueType ? current : New(concrete);
                Prepare(inst, o, ctx, owner);
                return inst;
            }
            return tok.ToObject(t);
        }

        static bool IsGeneric(Type t, Type def) => t.IsGenericType && t.GetGenericTypeDefinition() == def;

        internal static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException)
            {
                var o = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                if (o is Object uo) { uo.NewIdentity(); uo.name = ""; }
                return o;
            }
        }

        static bool IsSceneObjectType(Type t) => t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);

        /// <summary>A UnityEngine.Object value: "res:PATH" (Resources), "bundle:BUNDLE/NAME", a path to an object
        /// of the file, a placeholder's name, or an inline object.</summary>
        static object ConvertObject(JToken tok, Type t, LoadContext ctx, GameObject owner, string hint, Action<object> late)
        {
            if (tok.Type == JTokenType.String)
            {
                var s = (string)tok;
                if (s.StartsWith("res:")) return AssetLoader.Adapt(AssetLoader.Load(s.Substring(4), IsSceneObjectType(t) ? typeof(GameObject) : t), t);
                if (s.StartsWith("bundle:"))
                {
                    var rest = s.Substring(7); int slash = rest.IndexOf('/');
                    return AssetLoader.Adapt(AssetBundle.Get(rest.Substring(0, slash)).LoadAsset(rest.Substring(slash + 1), IsSceneObjectType(t) ? typeof(GameObject) : t), t);
                }
                if (IsSceneObjectType(t))
                {
                    var go = Resolve(s, owner, ctx);
                    if (go != null) return AssetLoader.Adapt(go, t);
                    if (ctx != null && late != null)
                        ctx.fixups.Add(() =>
                        {
                            var g = Resolve(s, owner, ctx);
                            if (g == null) Debug.LogWarning($"Data file {ctx.source}: no object '{s}' for {hint}");
                            else late(AssetLoader.Adapt(g, t));
                        });
                    else Debug.LogWarning($"Data file {ctx?.source}: no object '{s}' for {hint}");
                    return null;
                }
                if (IsPlaceholderType(t)) return CreatePlaceholder(t, s);
                return AssetLoader.Adapt(AssetLoader.Load(s, t), t);
            }
            var o = (JObject)tok;
            if (IsSceneObjectType(t))
            {
                var go = AssetLoader.BuildGameObject(o, owner?.transform, ctx, hint);
                if (t == typeof(GameObject)) return go;
                if (typeof(Transform).IsAssignableFrom(t)) return go.transform;
                var c = go.GetComponent(t);
                if (c == null && !t.IsAbstract) { c = EngineLoop.AddComponent(go, t, _ => { }); Prepare(c, null, ctx, go); }
                return c;
            }
            var type = o["$type"] != null || o["type"] != null ? AssetLoader.FindType((string)(o["$type"] ?? o["type"])) : t;
            if (type == null || !t.IsAssignableFrom(type)) throw new ArgumentException($"type '{o["$type"] ?? o["type"]}' is not a {t.Name}");
            return AssetLoader.CreateAsset(type, o["fields"] as JObject ?? o, ctx, (string)o["name"] ?? hint);
        }

        /// <summary>Finds an object by path: "." the owner, "a/b" below the owner ("..": up), "/a/b" from the
        /// file's top (a scene's first segment names a root), else the first object of the file so named.</summary>
        static GameObject Resolve(string path, GameObject owner, LoadContext ctx)
        {
            if (path.StartsWith("/") && ctx != null)
            {
                var parts = path.Substring(1).Split(new[] { '/' }, 2);
                if (ctx.sceneRoots != null)
                {
                    var r = ctx.sceneRoots.FirstOrDefault(g => g.name == parts[0]);
                    if (r == null) return null;
                    return parts.Length == 1 ? r : r.transform.Find(parts[1])?.gameObject;
                }
                if (ctx.root != null) return path == "/" ? ctx.root : ctx.root.transform.Find(path.Substring(1))?.gameObject;
            }
            if (owner != null)
            {
                Transform cur = owner.transform;
                foreach (var part in path.Split('/'))
                {
                    if (cur == null) break;
                    cur = part == "." ? cur : part == ".." ? cur.parent : cur.Find(part);
                }
                if (cur != null) return cur.gameObject;
            }
            var tops = ctx?.Tops().ToList() ?? new List<GameObject>();
            if (owner != null) tops.Add(owner.transform.root.gameObject);
            var last = path.Split('/').Last();
            foreach (var top in tops)
                foreach (var t in top.transform.SelfAndDescendants())
                    if (t.gameObject.name == path || t.gameObject.name == last) return t.gameObject;
            return null;
        }

        // ---- auto-fill ----

        static void AutoFill(object obj, LoadContext ctx, GameObject owner, HashSet<string> named, List<Type> chain)
        {
            foreach (var f in AllFields(obj.GetType()))
            {
                if (f.DeclaringType.Assembly == StubsAssembly || !IsSerialized(f) || named.Contains(f.Name) || IsInjected(f)) continue;
                var cur = f.GetValue(obj);
                if (cur != null)
                {
                    var ct = cur.GetType();
                    if (ct.IsClass && ct.IsSerializable && !(cur is Object) && !(cur is IEnumerable) && !chain.Contains(ct) && chain.Count < MaxDepth)
                        Prepare(cur, null, ctx, owner);
                    continue;
                }
                var v = AutoValue(f.FieldType, ctx, owner, f.Name, chain);
                if (v != null) f.SetValue(obj, v);
            }
        }

        static readonly Dictionary<Type, Type> DefaultConcrete = new Dictionary<Type, Type>
        {
            { typeof(TMPro.TMP_Text), typeof(TMPro.TextMeshProUGUI) },
            { typeof(UnityEngine.UI.Graphic), typeof(UnityEngine.UI.Image) },
            { typeof(UnityEngine.UI.MaskableGraphic), typeof(UnityEngine.UI.Image) },
            { typeof(UnityEngine.UI.Selectable), typeof(UnityEngine.UI.Button) },
        };

        /// <summary>What a scene would hold for a null serialized field of this type.</summary>
        static object AutoValue(Type t, LoadContext ctx, GameObject owner, string name, List<Type> chain)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsGeneric(t, typeof(List<>))) return Activator.CreateInstance(t);
            if (t.IsValueType) return null;
            // Unity leaves an unassigned GameObject, Transform or component field null after
            // loading. This stub instead creates a child object under the owner, named after the
            // field, and for components adds the component to it. Only the string, array, list,
            // value-type and plain serializable-class cases match Unity's filling of nulls.
            if (t == typeof(GameObject)) return GameObject.CreateChild(name, owner?.transform);
            if (typeof(Transform).IsAssignableFrom(t)) return GameObject.CreateChild(name, owner?.transform).transform;
            if (typeof(Component).IsAssignableFrom(t))
            {
                // A scene holds the usual concrete component for the engine's abstract UI types.
                if (DefaultConcrete.TryGetValue(t, out var concrete)) t = concrete;
                if (t.IsAbstract || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) return null;
                if (chain.Any(c => t.IsAssignableFrom(c))) return null;
                var child = GameObject.CreateChild(name, owner?.transform);
                return EngineLoop.AddComponent(child, t, null);
            }
            if (IsPlaceholderType(t)) return CreatePlaceholder(t, name);
            if (t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && !typeof(IEnumerable).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly
                && t.GetConstructor(Type.EmptyTypes) != null && !chain.Contains(t))
            {
                var inst = Activator.CreateInstance(t);
                Prepare(inst, null, ctx, owner);
                return inst;
            }
            return null;
        }

        /// <summary>Art and audio assets (not text or ScriptableObject assets): a blank placeholder stands in.</summary>
        internal static bool IsPlaceholderType(Type t) =>
            typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && !IsSceneObjectType(t) && t != typeof(Object) && t != typeof(TextAsset)
            && t != typeof(AssetBundle) && (PlaceholderNames.Contains(t.Name) || t.Assembly == StubsAssembly && !typeof(ScriptableObject).IsAssignableFrom(t));

        internal static Object CreatePlaceholder(Type t, string name)
        {
            var o = (Object)New(t);
            o.name = name ?? "";
            return o;
        }
    }

    /// <summary>Instantiate: copies a GameObject hierarchy (or a component's) or an asset.</summary>
    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly StubsAssembly = typeof(Cloner).Assembly;
        static readonly object Keep = new object();

        internal static Object Clone(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy.NewIdentity();
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) { EngineLoop.InvokeMessage(copy, "Awake"); EngineLoop.InvokeMessage(copy, "OnEnable"); }
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            var root = CloneTree(srcGo, map, pairs);
            root.name = srcGo.name + "(Clone)";
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map);

            if (parent != null)
            {
                root.transform.parentRef = parent;
                parent.children.Add(root.transform);
                root.sceneRef = parent.root.gameObject.sceneRef;
            }
            else
            {
                root.sceneRef = SceneManagement.SceneManager.GetActiveScene();
                root.sceneRef.Data?.roots.Add(root);
                if (srcGo.transform.parent != null) { root.transform.position = srcGo.transform.position; root.transform.rotation = srcGo.transform.rotation; }
            }
            EngineLoop.RegisterHierarchy(root);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, false) { tag = src.tag, layer = src.layer, activeSelfRaw = src.activeSelf };
            go.hideFlags = src.hideFlags;
            map[src] = go;
            map[src.transform] = go.transform;
            pairs.Add((src.transform, go.transform));
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObjectRef = go;
                go.components.Add(nc);
                map[c] = nc;
                pairs.Add((c, nc));
            }
            foreach (var ch in src.transform.children)
            {
                if (ch.destroyed) continue;
                var cgo = CloneTree(ch.gameObject, map, pairs);
                cgo.transform.parentRef = go.transform;
                go.transform.children.Add(cgo.transform);
            }
            return go;
        }

        /// <summary>Serialized fields (and the built-in components' state) are copied deeply with references into the
        /// copied hierarchy remapped; other fields keep their values when these are plain values or engine objects.</summary>
        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            bool odin = false;
            for (var bt = src.GetType(); bt != null; bt = bt.BaseType) odin |= bt.Name == "SerializedMonoBehaviour";
            foreach (var f in SerializedFields.AllFields(src.GetType(), typeof(Component)))
            {
                if (f.IsInitOnly || f.IsLiteral || f.Name == nameof(Transform.parentRef)) continue;
                var v = f.GetValue(src);
                object nv;
                if (SerializedFields.IsSerialized(f) || f.DeclaringType.Assembly == StubsAssembly) nv = DeepCopy(v, map, odin);
                else if (v == null || v is string || v.GetType().IsValueType) nv = v;
                else if (v is Object o) nv = map.TryGetValue(o, out var m) ? m : o;
                else nv = Keep;
                if (!ReferenceEquals(nv, Keep)) f.SetValue(dst, nv);
            }
        }

        /// <summary>A copy of a serialized value: collections and [Serializable] classes (any plain class under Odin) are
        /// copied, engine objects remapped, other objects shared.</summary>
        static object DeepCopy(object v, Dictionary<object, object> map, bool odin)
        {
            if (v == null || v is string) return v;
            var t = v.GetType();
            if (t.IsValueType) return v;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Object) return v;
            if (v is Delegate) return Keep;
            if (IsUnityEvent(t))
            {
                // As Unity's: the copy keeps the persistent (scene-wired) calls, aimed into the copy; not the runtime listeners.
                var calls = typeof(Events.UnityEventBase).GetField("m_PersistentCalls", BindingFlags.Instance | BindingFlags.NonPublic);
                var ne = Activator.CreateInstance(t, true);
                map[v] = ne;
                calls.SetValue(ne, DeepCopy(calls.GetValue(v), map, odin));
                return ne;
            }
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) { var e = DeepCopy(a.GetValue(i), map, odin); na.SetValue(ReferenceEquals(e, Keep) ? null : e, i); }
                return na;
            }
            if (v is IDictionary d && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                map[v] = nd;
                foreach (DictionaryEntry e in d) { var x = DeepCopy(e.Value, map, odin); nd[DeepCopy(e.Key, map, odin)] = ReferenceEquals(x, Keep) ? null : x; }
                return nd;
            }
            if (v is IList l && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var e in l) { var x = DeepCopy(e, map, odin); nl.Add(ReferenceEquals(x, Keep) ? null : x); }
                return nl;
            }
            if ((t.IsSerializable || odin) && !(v is IEnumerable) && !(v is Delegate))
            {
                var n = SerializedFields.New(t);
                map[v] = n;
                foreach (var f in SerializedFields.AllFields(t))
                {
                    var x = DeepCopy(f.GetValue(v), map, odin);
                    if (!ReferenceEquals(x, Keep)) f.SetValue(n, x);
                }
                return n;
            }
            return v;
        }

        static bool IsUnityEvent(Type t)
        {
            for (; t != null; t = t.BaseType) if (t.Name.StartsWith("UnityEvent")) return true;
            return false;
        }
    }
}
