/*
 * Accepts text that DorroZaValidate.SnmpCommunity approves. With AllowEmpty set, null or empty
 * text passes first, because the shared check is always called with empty input disallowed.
 */
using System.Globalization;
using System.Windows.Controls;
using DorroZa.Common;

namespace DorroZa.Gui.ValidationRules
{
    public class SnmpCommunityValidationRule : BaseValidationRule
    {
        protected override string DefaultErrorMessage => "Invalid community name.";
        public bool AllowEmpty { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Whitespace-only text is not empty here and still goes on to the community check.
            if (AllowEmpty && string.IsNullOrEmpty(value as string)) return Ok();
            return DorroZaValidate.SnmpCommunity((value as string), allowEmpty: false)
                ? Ok()
                : Error();
        }
    }
}
