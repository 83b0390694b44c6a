/*
 * Validates text as an int within optional inclusive bounds. Blank, unparsable and out-of-range
 * input all fail with one message that MakeRangeErrorMessage builds.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DorroZa.Gui.ValidationRules
{
    public class IntegerValidationRule : BaseValidationRule
    {
        public string ValueName { get; set; }
        public int? MinValue { get; set; }
        public int? MaxValue { get; set; }
        protected override string DefaultErrorMessage => "Invalid integer input.";

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var str = value as string;
            if (string.IsNullOrWhiteSpace(str))
                return Error(MakeRangeErrorMessage());

            int val;
            // int.TryParse uses the current culture, not the one passed to Validate. It allows
            // surrounding spaces and a sign but no decimal point, so "12.0" fails.
            var success = int.TryParse(str, out val);
            if (!success)
                return Error(MakeRangeErrorMessage());

            // Bounds are inclusive and apply only when set; with MinValue 1 and MaxValue 10, "0"
            // and "11" fail and "10" passes.
            if (MinValue != null && val < MinValue.Value || MaxValue != null && val > MaxValue.Value)
                return Error(MakeRangeErrorMessage());

            return Ok();
        }

        /// <summary>
        /// ErrorMessage overrides everything; otherwise the message lists only the bounds that are
        /// set, with the default text when neither is set.
        /// </summary>
        private string MakeRangeErrorMessage()
        {
            if (ErrorMessage != null) return ErrorMessage;
            if (MinValue.HasValue && MaxValue.HasValue) return string.Format("{0} must be a value between {1} and {2}", ValueName, MinValue, MaxValue);
            if (MinValue.HasValue) return string.Format("{0} must be a value larger than or equal to {1}", ValueName, MinValue);
            if (MaxValue.HasValue) return string.Format("{0} must be a value less than or equal to {1}", ValueName, MaxValue);
            return DefaultErrorMessage;
        }
    }
}
