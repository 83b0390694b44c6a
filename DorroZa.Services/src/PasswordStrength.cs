/*
 * Password ratings ordered from Blank up to VeryStrong.
 */
namespace DorroZa.Services
{
    public enum PasswordStrength
    {
        Blank,
        VeryWeak,
        Weak,
        Medium,
        Strong,
        VeryStrong,
    }
}
