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

        internal static void ResetAll()
        {
            _scenes.Clear(); _active = null;
            _dontDestroy.roots.Clear();
        }
    }
}
