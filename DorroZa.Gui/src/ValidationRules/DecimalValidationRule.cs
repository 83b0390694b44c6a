/*
 * Validates text as a decimal within optional inclusive bounds. Blank, unparsable and out-of-range
 * input share one message built from ErrorMessage, ValueName and the bounds.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace DorroZa.Gui.ValidationRules
{
    public class DecimalValidationRule : BaseValidationRule
    {
        public string ValueName { get; set; }
        public Decimal? MinValue { get; set; }
        public Decimal? MaxValue { get; set; }
        protected override string DefaultErrorMessage => "Invalid numeric input.";

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var str = value as string;
            if (string.IsNullOrWhiteSpace(str))
                return Error(MakeRangeErrorMessage());

            Decimal val;
            // Parsing follows the culture passed to Validate, so the decimal separator depends on
            // it. Surrounding spaces, a sign, group separators and exponents such as "2e3" are
            // accepted; currency symbols and parentheses are not.
            var success = Decimal.TryParse(str, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, cultureInfo, out val);
            if (!success)
                return Error(MakeRangeErrorMessage());

            // Each bound is inclusive and applies only when set, since && binds tighter than ||;
            // MaxValue 1.5 accepts 1.5 and rejects 1.51.
            if (MinValue != null && val < MinValue.Value || MaxValue != null && val > MaxValue.Value)
                return Error(MakeRangeErrorMessage());

            return Ok();
        }

        /// <summary>
        /// ErrorMessage overrides everything; otherwise the message lists the bounds that are set,
        /// or gives the default text when neither is set.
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
