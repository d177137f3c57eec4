using UnityEngine;

namespace Shared.Scripts
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// The counterpart of SetActive: the object's own active flag, whatever its parents are.
        /// </summary>
        public static bool GetActive(this GameObject gameObject)
        {
            return gameObject.activeSelf;
        }
    }
}
