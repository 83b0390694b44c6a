/*
 * Checks that WPF input is an IPv4 CIDR block. A regex checks the dotted shape and captures four
 * octets and a prefix length. Each octet is then range-checked to 0–255 and the length to 0–32.
 * Empty or whitespace input fails before the regex runs.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace DorroZa.Gui.ValidationRules
{
    public class CidrAddressValidationRule : BaseValidationRule
    {
        protected override string DefaultErrorMessage => "Invalid CIDR address input.";

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A value that is not a string becomes null here, so the whitespace check rejects it.
            var str = value as string;
            if (string.IsNullOrWhiteSpace(str))
                return Error();

            if (!IsValidCidrAddress(str))
                return Error();

            return Ok();
        }

        private bool IsValidCidrAddress(string text)
        {
            var match = s_cidrAddressRegex.Match(text);
            if (!match.Success)
                return false;

            var firstOctet = int.Parse(match.Groups["o1"].Value);
            var secondOctet = int.Parse(match.Groups["o2"].Value);
            var thirdOctet = int.Parse(match.Groups["o3"].Value);
            var fourthOctet = int.Parse(match.Groups["o4"].Value);
            // The length group is \d+ without a digit limit, so a length that does not fit
            // in an int is rejected as invalid.
            if (!int.TryParse(match.Groups["length"].Value, out var length))
                return false;

            return ValidOctet(firstOctet) && ValidOctet(secondOctet) && ValidOctet(thirdOctet) && ValidOctet(fourthOctet) && ValidLength(length);
        }

        private bool ValidLength(int len)
        {
            // Prefix lengths from /0 to /32 are valid for IPv4.
            return len >= 0 && len <= 32;
        }

        private bool ValidOctet(int octet)
        {
            return octet >= 0 && octet <= 255;
        }

        private static readonly Regex s_cidrAddressRegex = new Regex(@"^(?<o1>[0-9]{1,3})\.(?<o2>[0-9]{1,3})\.(?<o3>[0-9]{1,3})\.(?<o4>[0-9]{1,3})\/(?<length>\d+)$",
            RegexOptions.Singleline | RegexOptions.Compiled);
    }
}
