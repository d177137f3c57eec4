/*
 * Implements IRandomManager over Unity's global random generator, keeping its own copy of the last
 * seed so GetSeed can return it.
 */
using UnityEngine;

namespace RentaBex.Common.Plugin.Manager.Random
{
    public class RandomManagerUnity : IRandomManager
    {
        private int _seed;

        public RandomManagerUnity()
        {
        }

        public int GetSeed()
        {
            return _seed;
        }

        public void SetSeed(int seed)
        {
            _seed = seed;
            UnityEngine.Random.InitState(_seed);
        }

        public float GetValue()
        {
            return UnityEngine.Random.value;
        }

        public int GetValue(int min, int max)
        {
            // Unity's integer Range excludes max, so GetValue(0, 3) yields 0, 1 or 2.
            return UnityEngine.Random.Range(min, max);
        }
    }
}
