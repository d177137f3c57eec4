// Stand-in for BestHTTP.Extensions: the string helpers the game calls.
namespace BestHTTP.Extensions
{
    public static class Extensions
    {
        /// <summary>The string read as an int, or defaultValue when it is no number.</summary>
        public static int ToInt32(this string str, int defaultValue = 0)
        {
            if (str == null) return defaultValue;
            return int.TryParse(str, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        }
    }
}
