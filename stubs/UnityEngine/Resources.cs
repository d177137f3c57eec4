// Stand-in for the Unity engine's Resources.Load: reads the game's data file for the name
// (see Assets.cs); a missing text or ScriptableObject asset loads as null.
namespace UnityEngine
{
    public static partial class Resources
    {
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, System.Type type) => AssetLoader.Load(path, type);
    }
}
