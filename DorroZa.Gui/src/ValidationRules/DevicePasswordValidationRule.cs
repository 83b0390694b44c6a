/*
 * Accepts text that DorroZaValidate.Password approves. With AllowEmpty set, null or empty text
 * passes first, because the shared check is always called with empty input disallowed.
 */
using System.Globalization;
using System.Windows.Controls;
using DorroZa.Common;

namespace DorroZa.Gui.ValidationRules
{
    public class DevicePasswordValidationRule : BaseValidationRule
    {
        protected override string DefaultErrorMessage => "Not a valid device password.";
        public bool AllowEmpty { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Whitespace-only text is not empty here and still goes on to the password check.
            if (AllowEmpty && string.IsNullOrEmpty(value as string)) return Ok();
            return DorroZaValidate.Password((value as string), allowEmpty: false)
                ? Ok()
                : Error();
        }
    }
}
