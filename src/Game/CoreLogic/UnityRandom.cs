namespace Game.CoreLogic
{
    /// <summary>
    /// Seeded random numbers kept apart from the engine's shared Random state, so one config seed
    /// deals the same match every time and nothing else drawing numbers can disturb it.
    /// </summary>
    public class UnityRandom
    {
        private readonly System.Random _random;

        public UnityRandom(int seed)
        {
            _random = new System.Random(seed);
        }

        /// <summary>
        /// A non-negative number, so callers may take it modulo a count to pick an index.
        /// </summary>
        public int Next()
        {
            return _random.Next();
        }

        /// <summary>
        /// Min inclusive, max exclusive, as the engine's integer Random.Range.
        /// </summary>
        public int Range(int min, int max)
        {
            return _random.Next(min, max);
        }
    }
}
