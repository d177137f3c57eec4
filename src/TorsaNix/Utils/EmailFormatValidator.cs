using System.Text.RegularExpressions;

namespace TorsaNix.Utils
{
    /// <summary>
    /// Checks the shape of an email address: a local part, one @, and a domain with a dot, with no
    /// spaces. Whether the address exists is for the backend's activation mail to find out.
    /// </summary>
    public static class EmailFormatValidator
    {
        private static readonly Regex Format = new Regex(
            @"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*@([A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?\.)+[A-Za-z]{2,}$",
            RegexOptions.CultureInvariant);

        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email) || email.Length > 254)
            {
                return false;
            }

            return Format.IsMatch(email.Trim());
        }
    }
}
