// Stand-in for UnityEngine.SceneManagement: scenes as named sets of root objects. A scene is loaded
// from the game's data file of that name, or else as an object carrying the MonoBehaviour whose
// class has that name (see stubs/UnityEngine/Assets.cs); additive loads keep what is there.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        public string name;
        public readonly List<GameObject> roots = new List<GameObject>();
        public bool isLoaded = true;
        public int buildIndex = -1;
    }

    public struct Scene
    {
        internal SceneData Data;
        internal Scene(SceneData d) { Data = d; }
        public string name => Data?.name;
        public bool isLoaded => Data != null && Data.isLoaded;
        public bool IsValid() => Data != null;
        public int rootCount => Data?.roots.Count(r => !r.destroyed) ?? 0;
        public int buildIndex => Data?.buildIndex ?? -1;
        public GameObject[] GetRootGameObjects() => Data?.roots.Where(r => !r.destroyed).ToArray() ?? new GameObject[0];
        public void GetRootGameObjects(List<GameObject> roots) { roots.Clear(); roots.AddRange(GetRootGameObjects()); }
        public static bool operator ==(Scene a, Scene b) => a.Data == b.Data;
        public static bool operator !=(Scene a, Scene b) => a.Data != b.Data;
        public override bool Equals(object o) => o is Scene s && s.Data == Data;
        public override int GetHashCode() => Data?.GetHashCode() ?? 0;
    }

    public static partial class SceneManager
    {
        static readonly List<SceneData> _scenes = new List<SceneData>();
        static SceneData _active;
        static readonly SceneData _dontDestroy = new SceneData { name = "DontDestroyOnLoad" };

        internal static Scene DontDestroyOnLoadScene => new Scene(_dontDestroy);
        internal static IEnumerable<SceneData> AllSceneData() => _scenes.Concat(new[] { _dontDestroy });

        static SceneData Active()
        {
            if (_active == null) { _active = new SceneData { name = "Main", buildIndex = 0 }; _scenes.Add(_active); }
            return _active;
        }

        public static int sceneCount => _scenes.Count;
        public static Scene GetActiveScene() => new Scene(Active());
        public static bool SetActiveScene(Scene s) { if (s.Data == null) return false; _active = s.Data; return true; }
        public static Scene GetSceneAt(int i) => new Scene(_scenes[i]);
        public static Scene GetSceneByName(string name) => new Scene(_scenes.FirstOrDefault(s => s.name == name && s.isLoaded));
        public static Scene CreateScene(string name)
        {
            var d = new SceneData { name = name };
            _scenes.Add(d);
            return new Scene(d);
        }

        /// <summary>Loads the scene: at the end of the current frame when called during one (as Unity loads it for
        /// the next frame), at once when called between frames (the player's first scene).</summary>
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (EngineLoop.InFrame) EngineLoop.AtEndOfFrame(() => LoadNow(sceneName, mode));
            else LoadNow(sceneName, mode);
        }
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters)
        {
            LoadScene(sceneName, parameters.loadSceneMode);
            // When called during a frame, the load is deferred, so this lookup runs before the
            // scene exists and gives an invalid Scene, or an older loaded one of that name; Unity
            // returns the handle of the scene being loaded.
            return GetSceneByName(sceneName);
        }

        /// <summary>Loads the scene at the end of the frame; the operation is then done.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            EngineLoop.AtEndOfFrame(() => { LoadNow(sceneName, mode); op.Complete(); });
            return op;
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => LoadSceneAsync(sceneName, parameters.loadSceneMode);

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null) throw new System.ArgumentException("Only root objects can be moved to a scene");
            go.MoveToScene(scene);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Unity refuses to unload the last loaded scene; this stub unloads it too, and
            // GetActiveScene then makes a fresh "Main" scene.
            if (scene.Data == null || !_scenes.Contains(scene.Data)) return null;
            var op = new AsyncOperation();
            EngineLoop.AtEndOfFrame(() => { Unload(scene.Data); op.Complete(); });
            return op;
        }

        static void Unload(SceneData d)
        {
            foreach (var r in d.roots.ToList()) r.DestroyNow();
            d.isLoaded = false;
            _scenes.Remove(d);
            if (_active == d) _active = _scenes.FirstOrDefault();
        }

        /// <summary>Builds the scene's objects from its data file (or its root class), replaces the other
        /// scenes for a Single load (DontDestroyOnLoad objects stay), then brings the objects to life.</summary>
        internal static void LoadNow(string sceneName, LoadSceneMode mode)
        {
            var roots = AssetLoader.BuildScene(sceneName);
            if (roots == null)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded: no data file Scenes/{sceneName}.json and no class {sceneName}.");
                return;
            }
            if (mode == LoadSceneMode.Single)
                foreach (var old in _scenes.ToList()) Unload(old);
            // buildIndex here is the number of scenes loaded just before, so it is 0 after a
            // Single load; in Unity it is the scene's place in the build settings.
            var d = new SceneData { name = sceneName, buildIndex = _scenes.Count };
            _scenes.Add(d);
            if (mode == LoadSceneMode.Single || _active == null) _active = d;
            foreach (var r in roots)
            {
                r.template = false;
                r.sceneRef = new Scene(d);
                d.roots.Add(r);
            }
            foreach (var r in roots) if (!r.destroyed) EngineLoop.RegisterHierarchy(r);
        }

        internal static void ResetAll()
        {
            _scenes.Clear(); _active = null;
            _dontDestroy.roots.Clear();
        }
    }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; }
    }
}
