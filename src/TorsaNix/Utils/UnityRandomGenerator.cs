/*
 * Draws numbers from Unity's global random generator, seeded from this instance's Seed.
 */
using UnityEngine;
using System;

namespace TorsaNix.Utils
{
    public class UnityRandomGenerator : RandomGenerator
    {
        public UnityRandomGenerator(uint seed)
        {
            this.Seed = seed;
        }

        public override uint Rand()
        {
            // Re-seeds on every call, so each result depends only on Seed.
            UnityEngine.Random.InitState((int)Seed);
            return (uint)UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
        }
    }
}
