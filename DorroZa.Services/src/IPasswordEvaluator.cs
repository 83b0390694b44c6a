/*
 * Declares rating a password on the PasswordStrength scale.
 */
namespace DorroZa.Services
{
    public interface IPasswordEvaluator
    {
        PasswordStrength Examine(string password);
    }
}
