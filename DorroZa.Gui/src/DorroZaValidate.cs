using System.Linq;
using System.Text.RegularExpressions;

namespace DorroZa.Gui
{
    /// <summary>
    /// Checks the texts a user types for device settings. Each check accepts null or an empty text
    /// only when allowEmpty is set, which is how a field that may stay blank is checked.
    /// </summary>
    public static class DorroZaValidate
    {
        private static readonly Regex s_ipAddress = new Regex(@"^(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])(\.(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])){3}$", RegexOptions.Compiled);
        private static readonly Regex s_hostname = new Regex(@"^[A-Za-z0-9]([A-Za-z0-9_\-]{0,61}[A-Za-z0-9])?$", RegexOptions.Compiled);

        /// <summary>
        /// A dotted IPv4 address of four decimal numbers 0 to 255, such as a netmask.
        /// </summary>
        public static bool IPAddressString(string text, bool allowEmpty = false)
        {
            if (string.IsNullOrEmpty(text)) return allowEmpty;
            return s_ipAddress.IsMatch(text);
        }

        /// <summary>
        /// Letters, digits, '-' and '_', at most 63 characters, beginning and ending with a letter
        /// or digit: it goes to the device's CLI as one word.
        /// </summary>
        public static bool Hostname(string text, bool allowEmpty = false)
        {
            if (string.IsNullOrEmpty(text)) return allowEmpty;
            return s_hostname.IsMatch(text);
        }

        /// <summary>
        /// Printable ASCII including spaces, at most 64 characters; no double quote, since the
        /// device CLI takes the location in quotes.
        /// </summary>
        public static bool Location(string text, bool allowEmpty = false)
        {
            if (string.IsNullOrEmpty(text)) return allowEmpty;
            return text.Length <= 64 && text.All(c => c >= ' ' && c <= '~' && c != '"');
        }

        /// <summary>
        /// Printable ASCII without spaces or double quotes, at most 32 characters.
        /// </summary>
        public static bool SnmpCommunity(string text, bool allowEmpty = false)
        {
            if (string.IsNullOrEmpty(text)) return allowEmpty;
            return text.Length <= 32 && IsWord(text);
        }

        /// <summary>
        /// Printable ASCII without spaces or double quotes, at most 64 characters: the device CLI
        /// takes the password as one word.
        /// </summary>
        public static bool Password(string text, bool allowEmpty = false)
        {
            if (string.IsNullOrEmpty(text)) return allowEmpty;
            return text.Length <= 64 && IsWord(text);
        }

        private static bool IsWord(string text)
        {
            return text.All(c => c > ' ' && c <= '~' && c != '"');
        }
    }
}
