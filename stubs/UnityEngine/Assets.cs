// Stand-in for the Unity engine's asset loading: Resources, AssetBundle and the scene files, read from
// the game's data files beside the build output (or the folder named by STUBS_ASSETS_DIR):
//   Resources/<path>.json           Resources.Load(path)
//   AssetBundles/<bundle>/<name>.json   AssetBundle.LoadFromFile(streamingAssetsPath + "/" + bundle).LoadAsset(name)
//   Scenes/<name>.json              SceneManager.LoadScene(name)
// Any other file (or a .json file that is none of the forms below, or any file asked for as a TextAsset)
// loads as a TextAsset: Resources.Load("a.json") reads Resources/a.json.txt, Resources/a.json or a.json.*.
//
// The data format (plain JSON):
//   GameObject asset: {"name": "N", "active": true, "tag": "T", "layer": 0,
//                      "components": [{"type": "Full.Type.Name", "enabled": true, "fields": {...}}, ...],
//                      "children": [<GameObject>, ...]}
//     (one of "components"/"children"/"active" marks the form; the transform is the component
//      "UnityEngine.RectTransform", whose "fields" may set anchorMin, sizeDelta, ...)
//   Other asset (ScriptableObject, AudioMixer, AudioClip...): {"type": "Full.Type.Name", "fields": {...}}
//   Scene: {"roots": [<GameObject>, ...]}
// Type names are full names (nested types with '+'), or a bare class name. "fields" maps a field (or a
// settable property) name, of the class or its bases, to a value:
//   numbers, strings, booleans; enums by name ("Guard"); structs as [x, y, z] / [r, g, b, a] or {"x": 1};
//   arrays and lists as JSON arrays, or a number N for N auto-filled elements; dictionaries as objects
//   (keys: enum names, numbers, strings); a plain class as an object whose keys are its fields, with
//   "$type": "Full.Type.Name" choosing a concrete subclass for an abstract or base-typed field;
//   references: "res:PATH" (a Resources asset/prefab), "bundle:BUNDLE/NAME" (an asset bundle's),
//   for GameObject/Component fields a path: "." (the owner), "a/b" below the owner (".." goes up),
//   "/a/b" from the file's top (a scene: first segment = a root's name), else the first object of the
//   file with that name; an inline GameObject object makes a new child of the owner;
//   for art/audio fields (Sprite, AudioClip...) a string is a blank placeholder's name, an object
//   sets its properties ({"name": "click", "length": 0.4}); ScriptableObject fields: a Resources path
//   or an inline {"type", "fields"}; null leaves a field empty (no auto-fill); a UnityEvent field (a
//   button's onClick, a slider's onValueChanged) takes the calls the scene wires to it:
//   {"m_PersistentCalls": [{"target": PATH, "type": "ClassName", "method": "Name", "argument": "x"}]}.
// Fields not named are auto-filled (Serialization.cs). Without a data file, a GameObject asset or a scene
// named N is an object N carrying the MonoBehaviour whose class is named N; a missing art or audio asset
// is a blank placeholder; a missing text or ScriptableObject asset is null. Loaded assets are templates:
// outside every scene and never run; Instantiate makes the live copies. A scene load makes live objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static partial class AssetLoader
    {
        static string DataRoot => Environment.GetEnvironmentVariable("STUBS_ASSETS_DIR") is string s && s.Length > 0 ? s : AppContext.BaseDirectory;
        internal static string ResourcesRoot => Path.Combine(DataRoot, "Resources");
        internal static string BundlesRoot => Path.Combine(DataRoot, "AssetBundles");
        internal static string ScenesRoot => Path.Combine(DataRoot, "Scenes");

        static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        static Dictionary<string, List<Type>> _bySimpleName;

        internal static void ResetCaches() { _cache.Clear(); AssetBundle.ResetAll(); }

        internal static Object Load(string path, Type type) => LoadFrom(ResourcesRoot, path, type ?? typeof(Object), "res:");

        /// <summary>Loads the asset named name from the folder (data file, else the fallbacks) as the type.</summary>
        internal static Object LoadFrom(string folder, string name, Type type, string cachePrefix)
        {
            bool wantText = type == typeof(TextAsset);
            string key = cachePrefix + folder + "|" + name + (wantText ? "|text" : "");
            if (_cache.TryGetValue(key, out var cached) && cached) return Adapt(cached, type);
            Object obj = null;
            var file = FindFile(folder, name, wantText);
            string simple = name.Split('/').Last();
            if (file != null)
            {
                JObject json = null;
                if (!wantText && file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                    try { json = JToken.Parse(File.ReadAllText(file)) as JObject; } catch (Exception e) { Debug.LogError($"Data file {file}: {e.Message}"); }
                var ctx = new SerializedFields.LoadContext { source = file };
                if (json != null && (json["components"] != null || json["children"] != null || json["active"] != null))
                {
                    obj = BuildGameObject(json, null, ctx, simple);
                    ctx.RunFixups();
                }
                else if (json != null && json["type"] != null && json["roots"] == null)
                {
                    var t = FindType((string)json["type"]);
                    if (t == null) Debug.LogError($"Data file {file}: no type {json["type"]}");
                    else { obj = CreateAsset(t, json["fields"] as JObject, ctx, simple); ctx.RunFixups(); }
                }
                else if (type == typeof(Object) || type.IsAssignableFrom(typeof(TextAsset)))
                    obj = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
            }
            else if (IsSceneType(type) || type == typeof(Object))
            {
                var mb = FindBehaviourType(simple);
                if (mb != null)
                {
                    var go = GameObject.CreateTemplate(simple);
                    EngineLoop.AddComponent(go, mb, null);
                    obj = go;
                }
            }
            else if (SerializedFields.IsPlaceholderType(type)) obj = SerializedFields.CreatePlaceholder(type, simple);
            if (obj != null) _cache[key] = obj;
            return Adapt(obj, type);
        }

        static bool IsSceneType(Type t) => t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);

        /// <summary>The object as the type asked for: a GameObject's component for a component type.</summary>
        internal static Object Adapt(Object obj, Type type)
        {
            if (obj == null || type == null || type.IsInstanceOfType(obj)) return obj;
            if (obj is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        static string FindFile(string folder, string name, bool wantText)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var full = Path.Combine(folder, name.Replace('\\', '/'));
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var leaf = Path.GetFileName(full);
            var files = Directory.GetFiles(dir);
            string Match(Func<string, bool> f) => files.FirstOrDefault(x => f(Path.GetFileName(x)));
            return (wantText ? null : Match(f => f.Equals(leaf + ".json", StringComparison.OrdinalIgnoreCase)))
                ?? Match(f => f.Equals(leaf, StringComparison.OrdinalIgnoreCase))
                ?? Match(f => Path.GetFileNameWithoutExtension(f).Equals(leaf, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A ScriptableObject or other asset of the type with its fields from the data (Awake/OnEnable for a ScriptableObject).</summary>
        internal static Object CreateAsset(Type type, JObject fields, SerializedFields.LoadContext ctx, string name)
        {
            var obj = (Object)SerializedFields.New(type);
            obj.name = name ?? type.Name;
            SerializedFields.Prepare(obj, fields, ctx, null);
            if (obj is ScriptableObject) { EngineLoop.InvokeMessage(obj, "Awake"); EngineLoop.InvokeMessage(obj, "OnEnable"); }
            return obj;
        }

        /// <summary>Builds a GameObject from its data (a template when parent is null or a template): first
        /// the hierarchy and components, then their field values.</summary>
        internal static GameObject BuildGameObject(JObject spec, Transform parent, SerializedFields.LoadContext ctx, string defaultName)
        {
            var filled = new List<(Component c, JObject data)>();
            var go = Build(spec, parent, ctx, defaultName, filled);
            if (ctx != null && ctx.root == null && ctx.sceneRoots == null && parent == null) ctx.root = go;
            foreach (var (c, data) in filled) SerializedFields.Prepare(c, data, ctx, c.gameObject);
            return go;
        }

        static GameObject Build(JObject spec, Transform parent, SerializedFields.LoadContext ctx, string defaultName, List<(Component, JObject)> filled)
        {
            var go = GameObject.CreateChild((string)spec["name"] ?? defaultName ?? "GameObject", parent);
            if (spec["active"] != null) go.activeSelfRaw = (bool)spec["active"];
            if (spec["tag"] != null) go.tag = (string)spec["tag"];
            if (spec["layer"] != null) go.layer = (int)spec["layer"];
            var claimed = new HashSet<Component>();
            foreach (var cs in (spec["components"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var t = FindType((string)cs["type"]);
                if (t == null || !typeof(Component).IsAssignableFrom(t)) { Debug.LogError($"Data file {ctx?.source}: no component type {cs["type"]}"); continue; }
                var c = go.components.FirstOrDefault(x => x.GetType() == t && !claimed.Contains(x)) ?? EngineLoop.AddComponent(go, t, _ => { });
                claimed.Add(c);
                if (cs["enabled"] != null && c is Behaviour b) b.enabledRaw = (bool)cs["enabled"];
                filled.Add((c, cs["fields"] as JObject));
            }
            foreach (var ch in (spec["children"] as JArray ?? new JArray()).OfType<JObject>())
                Build(ch, go.transform, ctx, null, filled);
            return go;
        }

        // ---- types ----

        /// <summary>A type by full name (or bare class name) across the loaded assemblies and the game's.</summary>
        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (_types.TryGetValue(name, out var t)) return t;
            t = Type.GetType(name) ?? Search(name);
            if (t == null) { TryLoadGame(); t = Search(name); }
            if (t == null && !name.Contains('.')) t = BySimpleName(name).FirstOrDefault();
            if (t != null) _types[name] = t;
            return t;
        }

        static Type Search(string name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = a.GetType(name);
                if (t != null) return t;
            }
            return null;
        }

        static bool _triedGame;
        static void TryLoadGame()
        {
            if (_triedGame) return;
            _triedGame = true;
            try { Assembly.Load("Game"); } catch { }
            _bySimpleName = null;
        }

        static IEnumerable<Type> BySimpleName(string name)
        {
            if (_bySimpleName == null)
            {
                TryLoadGame();
                _bySimpleName = new Dictionary<string, List<Type>>();
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                    foreach (var t in types)
                    {
                        var n = t.IsGenericTypeDefinition ? t.Name.Split('`')[0] : t.Name;
                        if (!_bySimpleName.TryGetValue(n, out var l)) _bySimpleName[n] = l = new List<Type>();
                        l.Add(t);
                    }
                }
            }
            return _bySimpleName.TryGetValue(name, out var list) ? list : Enumerable.Empty<Type>();
        }

        /// <summary>The concrete MonoBehaviour class with this simple name (the game's first).</summary>
        internal static Type FindBehaviourType(string name) =>
            BySimpleName(name).Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition)
                .OrderBy(t => t.Assembly == typeof(AssetLoader).Assembly ? 1 : 0).FirstOrDefault();

        // ---- scenes ----

        /// <summary>The roots of the scene named name, built as templates (null when there is no such scene).</summary>
        internal static List<GameObject> BuildScene(string name)
        {
            var file = FindFile(ScenesRoot, name, false);
            if (file != null && file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                var json = JObject.Parse(File.ReadAllText(file));
                var ctx = new SerializedFields.LoadContext { source = file, sceneRoots = new List<GameObject>() };
                var filled = new List<(Component c, JObject data)>();
                foreach (var r in (json["roots"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    var go = Build(r, null, ctx, null, filled);
                    go.template = true;
                    ctx.sceneRoots.Add(go);
                }
                foreach (var (c, data) in filled) SerializedFields.Prepare(c, data, ctx, c.gameObject);
                ctx.RunFixups();
                return ctx.sceneRoots;
            }
            var mb = FindBehaviourType(name);
            if (mb == null) return null;
            var root = GameObject.CreateTemplate(name);
            EngineLoop.AddComponent(root, mb, null);
            return new List<GameObject> { root };
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static partial class Resources
    {
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { asset = Load(path, type) };
            EngineLoop.AtEndOfFrame(r.Complete);
            return r;
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type type)
        {
            var dir = Path.Combine(AssetLoader.ResourcesRoot, path ?? "");
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir).Select(f => Path.GetFileName(f)).Select(f => f.EndsWith(".json") ? f.Substring(0, f.Length - 5) : f)
                .Distinct().Select(n => Load(string.IsNullOrEmpty(path) ? n : path.TrimEnd('/') + "/" + n, type)).Where(o => o != null).ToArray();
        }
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            EngineLoop.AtEndOfFrame(op.Complete);
            return op;
        }
        public static void UnloadAsset(Object assetToUnload) { }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        public Object[] allAssets => asset != null ? new[] { asset } : new Object[0];
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    /// <summary>A folder AssetBundles/&lt;name&gt; of data files; loading a bundle that has no folder gives an empty bundle
    /// whose assets come from the fallbacks.</summary>
    public class AssetBundle : Object
    {
        static readonly Dictionary<string, AssetBundle> _loaded = new Dictionary<string, AssetBundle>(StringComparer.OrdinalIgnoreCase);
        string _folder;
        AssetBundle() { }

        internal static void ResetAll() => _loaded.Clear();
        internal static AssetBundle Get(string bundleName) => LoadFromFile(Path.Combine(AssetLoader.BundlesRoot, bundleName));

        public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0, 0);
        public static AssetBundle LoadFromFile(string path, uint crc) => LoadFromFile(path, crc, 0);
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            var name = Path.GetFileName(path.TrimEnd('/', '\\'));
            if (_loaded.TryGetValue(name, out var b)) return b;
            var folder = Directory.Exists(path) ? path : Path.Combine(AssetLoader.BundlesRoot, name);
            b = new AssetBundle { name = name, _folder = folder };
            _loaded[name] = b;
            return b;
        }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => LoadFromFileAsync(path, 0);
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc)
        {
            var r = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
            EngineLoop.AtEndOfFrame(r.Complete);
            return r;
        }
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => _loaded.Values.ToList();
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in _loaded.Values.ToList()) b.Unload(unloadAllObjects); }

        static string AssetName(string name)
        {
            name = name.Replace('\\', '/').Split('/').Last();
            var ext = Path.GetExtension(name);
            return ext == ".prefab" || ext == ".asset" || ext == ".mixer" || ext == ".wav" || ext == ".ogg" || ext == ".mp3" || ext == ".png" ? Path.GetFileNameWithoutExtension(name) : name;
        }

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name, Type type) => AssetLoader.LoadFrom(_folder, AssetName(name), type ?? typeof(Object), "bundle:");
        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var r = new AssetBundleRequest { asset = LoadAsset(name, type) };
            EngineLoop.AtEndOfFrame(r.Complete);
            return r;
        }
        public bool Contains(string name) => Directory.Exists(_folder) && Directory.GetFiles(_folder).Any(f => Path.GetFileNameWithoutExtension(f).Equals(AssetName(name), StringComparison.OrdinalIgnoreCase));
        public string[] GetAllAssetNames() => Directory.Exists(_folder) ? Directory.GetFiles(_folder).Select(Path.GetFileNameWithoutExtension).ToArray() : new string[0];
        public void Unload(bool unloadAllLoadedObjects) { _loaded.Remove(name); }
    }
}
