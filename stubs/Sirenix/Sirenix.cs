// Stand-in for Odin Inspector/Serializer (Sirenix): inert attributes, the Serialized base classes and Type.InheritsFrom.
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class RequiredAttribute : Attribute
    {
        public RequiredAttribute() { }
        public RequiredAttribute(string errorMessage) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string condition, bool animate = true) { }
        public ShowIfAttribute(string condition, object optionalValue, bool animate = true) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class HideIfAttribute : Attribute
    {
        public HideIfAttribute(string condition, bool animate = true) { }
        public HideIfAttribute(string condition, object optionalValue, bool animate = true) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class ValidateInputAttribute : Attribute
    {
        public ValidateInputAttribute(string condition, string defaultMessage = null) { }
    }

    /// <summary>
    /// Marks a field that Odin serializes (treat as serialized, like [SerializeField]). Declared here
    /// rather than in Sirenix.Serialization because src finds it with only this namespace imported.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class OdinSerializeAttribute : Attribute { }

    /// <summary>A MonoBehaviour whose [OdinSerialize] fields are serialized too.</summary>
    public abstract class SerializedMonoBehaviour : UnityEngine.MonoBehaviour { }

    /// <summary>A ScriptableObject whose [OdinSerialize] fields are serialized too.</summary>
    public abstract class SerializedScriptableObject : UnityEngine.ScriptableObject { }
}

// Imported by src with nothing used from it (OdinSerialize is found through Sirenix.OdinInspector);
// a namespace only exists for other assemblies if it holds a type, hence the internal marker.
namespace Sirenix.Serialization { internal static class NamespaceMarker { } }

namespace Sirenix.Utilities
{
    public static class TypeExtensions
    {
        /// <summary>True if type is baseType, derives from it, or implements it (open generics included).</summary>
        public static bool InheritsFrom(this Type type, Type baseType)
        {
            if (type == null || baseType == null) return false;
            if (baseType.IsAssignableFrom(type)) return true;
            if (!baseType.IsGenericTypeDefinition) return false;
            for (var t = type; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == baseType) return true;
            foreach (var i in type.GetInterfaces())
                if (i.IsGenericType && i.GetGenericTypeDefinition() == baseType) return true;
            return false;
        }

        public static bool InheritsFrom<TBase>(this Type type) => type.InheritsFrom(typeof(TBase));
    }
}
