using System.Text.RegularExpressions;

namespace GarreNex.Data
{
    /// <summary>
    /// Shared checks for the view models.
    /// </summary>
    public static class Helper
    {
        private static readonly Regex emailFormat = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase);

        /// <summary>
        /// True for one local part, one '@' and a domain with at least one dot, with no spaces.
        /// </summary>
        public static bool isValidEmailFormat(string email)
        {
            return email != null && emailFormat.IsMatch(email);
        }
    }
}
