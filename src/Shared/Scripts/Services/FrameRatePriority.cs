namespace Shared.Scripts.Services
{
    /// <summary>
    /// How much frame rate something on screen needs. FrameRateService sorts by the value, so a
    /// higher value must mean a higher need.
    /// </summary>
    public enum FrameRatePriority
    {
        None,
        Low,
        Medium,
        High
    }
}
