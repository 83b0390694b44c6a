/*
 * Fails when the value's text equals DefaultPassword.Value by ordinal comparison. A null value
 * matches a null Value and so also fails.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DorroZa.Gui.ValidationRules
{
    public class RejectDefaultPasswordValidationRule : BaseValidationRule
    {
        public DefaultPassword DefaultPassword { get; set; }
        protected override string DefaultErrorMessage => "Default password is not allowed.";

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return value?.ToString() == DefaultPassword.Value ? Error() : Ok();
        }
    }
}
