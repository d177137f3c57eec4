// Placeholder; completed with the engine stand-in's serialized-field fill.
namespace UnityEngine
{
    internal static class Serialization
    {
        internal static void Prepare(object obj, Newtonsoft.Json.Linq.JObject data) { }
    }
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent) => throw new System.NotImplementedException();
    }
}
