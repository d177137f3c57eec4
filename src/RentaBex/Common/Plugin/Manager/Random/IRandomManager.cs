namespace RentaBex.Common.Plugin.Manager.Random
{
    /// <summary>
    /// A seedable random source behind RandomManager.
    /// </summary>
    public interface IRandomManager
    {
        int GetSeed();
        void SetSeed(int seed);
        /// <summary>
        /// A value from 0 to 1.
        /// </summary>
        float GetValue();
        /// <summary>
        /// An integer from min to max, max excluded.
        /// </summary>
        int GetValue(int min, int max);
    }
}
