/*
 * Validates text as a byte within optional inclusive bounds. Blank, unparsable and out-of-range
 * input all fail with the one message that MakeRangeErrorMessage builds.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DorroZa.Gui.ValidationRules
{
    public class ByteValidationRule : BaseValidationRule
    {
        public string ValueName { get; set; }
        public uint? MinValue { get; set; }
        public uint? MaxValue { get; set; }
        protected override string DefaultErrorMessage => "Invalid integer input.";

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var str = value as string;
            if (string.IsNullOrWhiteSpace(str))
                return Error(MakeRangeErrorMessage());

            byte val;
            // byte.TryParse rejects anything outside 0..255, such as "256" or "-1", before
            // MinValue and MaxValue are looked at, so a MaxValue above 255 never widens the range.
            var success = byte.TryParse(str, out val);
            if (!success)
                return Error(MakeRangeErrorMessage());

            // && binds tighter than ||, so each bound is checked only when it is set; MinValue 10
            // rejects 9 and accepts 10.
            if (MinValue != null && val < MinValue.Value || MaxValue != null && val > MaxValue.Value)
                return Error(MakeRangeErrorMessage());

            return Ok();
        }

        /// <summary>
        /// A set ErrorMessage wins; otherwise the text names only the bounds that are set, and it
        /// falls back to the default text when neither is set.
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
