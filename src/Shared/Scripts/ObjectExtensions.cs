namespace Shared.Scripts
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// True for a null reference, and also for an engine object that has been destroyed,
        /// which a plain reference test through object would miss.
        /// </summary>
        public static bool IsNull(this object obj)
        {
            if (obj is UnityEngine.Object unityObject)
            {
                return unityObject == null;
            }
            return obj == null;
        }
    }
}
