// Stand-in for ModestTree (Zenject's helper library): Assert that throws on failure, and Type.GetParentTypes.
using System;
using System.Collections.Generic;

namespace ModestTree
{
    /// <summary>
    /// Assert throws an AssertException whenever its check fails and treats a destroyed Unity
    /// object as null through its bool conversion. GetParentTypes walks BaseType upward lazily and
    /// stops before object.
    /// </summary>
    public class AssertException : Exception
    {
        public AssertException(string message) : base(message) { }
    }

    public static class Assert
    {
        public static void That(bool condition)
        {
            if (!condition) throw new AssertException("Assert hit!");
        }
        public static void That(bool condition, string message)
        {
            if (!condition) throw new AssertException("Assert hit! " + message);
        }
        public static void IsNotNull(object value)
        {
            if (value == null || (value is UnityEngine.Object o && !o)) throw new AssertException("Assert Hit! Found null pointer when value was expected");
        }
        public static void IsNotNull(object value, string message)
        {
            if (value == null || (value is UnityEngine.Object o && !o)) throw new AssertException("Assert Hit! Found null pointer when value was expected. " + message);
        }
        public static void IsNull(object value)
        {
            if (!(value == null || (value is UnityEngine.Object o && !o))) throw new AssertException("Assert Hit! Expected null pointer but instead found '" + value + "'");
        }
    }

    public static class TypeExtensions
    {
        /// <summary>The base classes of the type, nearest first, not including object.</summary>
        public static IEnumerable<Type> GetParentTypes(this Type type)
        {
            for (var t = type?.BaseType; t != null && t != typeof(object); t = t.BaseType) yield return t;
        }
    }
}
