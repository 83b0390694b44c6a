/*
 * Rates a password by its length alone: null or whitespace is Blank and 15 or more characters is
 * VeryStrong. Otherwise the result is length / 4 + 1 cast to PasswordStrength, so 9 characters
 * give 3.
 */
namespace DorroZa.Services
{
    public class PasswordEvaluator : IPasswordEvaluator
    {
        public PasswordStrength Examine(string password)
        {
            if (string.IsNullOrWhiteSpace(password))
            {
                return PasswordStrength.Blank;
            }

            if (password.Length >= 15)
            {
                return PasswordStrength.VeryStrong;
            }

            return (PasswordStrength)(password.Length / 4 + 1);
        }
    }
}
