using DorroZa.Common;

namespace DorroZa.Commands.Fenbeza
{
    /// <summary>
    /// The Fenbeza setup command reports through IsSuccessful whether it succeeded.
    /// </summary>
    public interface IBasicSetupCommand : ICommand
    {
        bool IsSuccessful
        {
            get;
        }
    }
}
