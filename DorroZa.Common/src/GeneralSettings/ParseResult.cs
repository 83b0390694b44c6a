/*
 * Carries the outcome of parsing a setting value: either success with any value, null included, or
 * failure with a required message. The private constructors leave ErrorMessage null on success and
 * ParsedValue null on failure.
 */
using System;

namespace DorroZa.Common.GeneralSettings
{
    public class ParseResult
    {
        ParseResult(object parsedValue)
        {
            ParsedValue = parsedValue;
            ParseSuccessful = true;
        }

        ParseResult(string errorMessage)
        {
            if (errorMessage == null)
                throw new ArgumentNullException("errorMessage");

            ParseSuccessful = false;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// The parameter is typed object, so even a string value takes the success constructor
        /// rather than the error one.
        /// </summary>
        public static ParseResult Ok(object value)
        {
            return new ParseResult(value);
        }

        public static ParseResult Fail(string errorMessage)
        {
            return new ParseResult(errorMessage);
        }

        public object ParsedValue { get; private set; }

        public bool ParseSuccessful { get; private set; }
        public string ErrorMessage { get; private set; }
    }
}
