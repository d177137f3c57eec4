namespace TorsaNix.Utils
{
    /// <summary>
    /// A source of random numbers driven by a seed; subclasses say how a number is drawn from it.
    /// </summary>
    public abstract class RandomGenerator
    {
        public uint Seed { get; set; }

        public abstract uint Rand();
    }
}
