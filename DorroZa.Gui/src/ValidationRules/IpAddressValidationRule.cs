/*
 * Accepts only dotted-quad IPv4 text. A regex demands four dot-separated groups of one to three
 * digits, and each group is then parsed and must lie in 0..255.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace DorroZa.Gui.ValidationRules
{
    public class IpAddressValidationRule : BaseValidationRule
    {
        protected override string DefaultErrorMessage => "Invalid IP address input.";

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var str = value as string;
            if (string.IsNullOrWhiteSpace(str))
                return Error();

            if (!IsValidIpAddress(str))
                return Error();

            return Ok();
        }

        private bool IsValidIpAddress(string text)
        {
            var match = s_ipAddressRegex.Match(text);
            if (!match.Success)
                return false;

            var firstOctet = int.Parse(match.Groups["o1"].Value);
            var secondOctet = int.Parse(match.Groups["o2"].Value);
            var thirdOctet = int.Parse(match.Groups["o3"].Value);
            var fourthOctet = int.Parse(match.Groups["o4"].Value);

            return ValidOctet(firstOctet) && ValidOctet(secondOctet) && ValidOctet(thirdOctet) && ValidOctet(fourthOctet);
        }

        private bool ValidOctet(int octet)
        {
            return octet >= 0 && octet <= 255;
        }

        private static readonly Regex s_ipAddressRegex = new Regex(@"^(?<o1>[0-9]{1,3})\.(?<o2>[0-9]{1,3})\.(?<o3>[0-9]{1,3})\.(?<o4>[0-9]{1,3})$",
            RegexOptions.Singleline|RegexOptions.Compiled);
    }
}
