using DorroZa.Common;

namespace DorroZa.Commands.TaldeVik
{
    /// <summary>
    /// The TaldeVik setup command reports through IsSuccessful whether it succeeded.
    /// </summary>
    public interface IBasicSetupCommand : ICommand
    {
        bool IsSuccessful
        {
            get;
        }
    }
}
