/*
 * Static facade that forwards seeding and random-value requests to the one IRandomManager
 * installed by Init. Init must run before any other call, since every method dereferences the
 * shared field.
 */
namespace RentaBex.Common.Plugin.Manager.Random
{
    public class RandomManager
    {
        public static IRandomManager InternalRandomManager;

        public RandomManager()
        {
        }

        public static void Init(IRandomManager internalRandomManager)
        {
            // Replaces any earlier implementation; all later static calls use this one.
            InternalRandomManager = internalRandomManager;
        }

        public static int GetSeed()
        {
            return InternalRandomManager.GetSeed();
        }

        public static void SetSeed(int seed)
        {
            InternalRandomManager.SetSeed(seed);
        }

        public static float GetValue()
        {
            return InternalRandomManager.GetValue();
        }

        public static int GetValue(int min, int max)
        {
            return InternalRandomManager.GetValue(min, max);
        }
    }
}
