/*
 * Gives WPF validation rules shared result helpers: a failure without an explicit message uses the
 * settable ErrorMessage, or else the subclass's DefaultErrorMessage.
 */
using System.Windows.Controls;


namespace DorroZa.Gui.ValidationRules
{
	public abstract class BaseValidationRule : ValidationRule
	{
		public string ErrorMessage { get; set; }
		protected abstract string DefaultErrorMessage { get; }
		protected ValidationResult Ok() => new ValidationResult(true, null);
		protected ValidationResult Error() => new ValidationResult(false, ErrorMessage ?? DefaultErrorMessage);
		protected ValidationResult Error(string errorMessage) => new ValidationResult(false, errorMessage);
	}
}
