using System;
using System.Collections;
using UnityEngine;

namespace RentaBex.Common.Plugin.Utils
{
    /// <summary>
    /// Coroutine tweens of a float, for UI fades without a tween library.
    /// </summary>
    public static class Easing
    {
        /// <summary>
        /// Calls step every frame with a value going from start to end over duration seconds of
        /// unscaled time, the last call with end exactly. Run it with StartCoroutine.
        /// </summary>
        public static IEnumerator EaseFromTo(float start, float end, float duration, Easer ease, Action<float> step)
        {
            float elapsed = 0f;
            while (elapsed < duration) {
                step(start + (end - start) * ease(elapsed / duration));
                yield return null;
                elapsed += Time.unscaledDeltaTime;
            }
            step(end);
        }
    }
}
