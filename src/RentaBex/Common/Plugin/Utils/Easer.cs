namespace RentaBex.Common.Plugin.Utils
{
    /// <summary>
    /// An easing curve: maps the elapsed fraction t (0 to 1) to the eased fraction.
    /// </summary>
    public delegate float Easer(float t);
}
