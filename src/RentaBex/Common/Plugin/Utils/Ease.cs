namespace RentaBex.Common.Plugin.Utils
{
    /// <summary>
    /// The easing curves, for Easing.EaseFromTo.
    /// </summary>
    public static class Ease
    {
        public static readonly Easer Linear = t => t;

        /// <summary>
        /// Cubic: slow start, fast middle, slow end; 0.5 maps to 0.5.
        /// </summary>
        public static readonly Easer CubeInOut = t => t < 0.5f
            ? 4f * t * t * t
            : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
    }
}
