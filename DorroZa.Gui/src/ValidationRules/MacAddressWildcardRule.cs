/*
 * Blank text passes only with AllowEmpty set and otherwise gets its own message. Other text must
 * pass MacAddressWildcard's format check before it is constructed, and then needs a WildcardLength
 * of at least Limit.
 */
using System.Globalization;
using System.Windows.Controls;
using DorroZa.Common;

namespace DorroZa.Gui.ValidationRules
{
    public class MacAddressWildcardRule : BaseValidationRule
    {
        protected override string DefaultErrorMessage => "Invalid MAC address wildcard.";
        public bool AllowEmpty { get; set; }
        public int Limit { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var str = value as string;

            if (string.IsNullOrWhiteSpace(str))
            {
                if (!AllowEmpty)
                    return Error("You must enter a MAC address wildcard.");
                return Ok();
            }
            if (!MacAddressWildcard.IsValidWildcardString(str))
                return Error();

            var wildcard = new MacAddressWildcard(str);
            // Limit is 0 unless set, so any non-negative WildcardLength then passes; with Limit 4,
            // a length of 3 fails.
            if (wildcard.WildcardLength < Limit)
                return Error(string.Format("The wildcard cannot go below a length of {0}", Limit));

            return Ok();
        }
    }
}
