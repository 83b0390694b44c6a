using DorroZa.Common;

namespace DorroZa.Commands
{
    /// <summary>
    /// A command whose result is the device's running configuration as raw bytes.
    /// </summary>
    public interface IGetRunningConfigurationCommand : ICommand<byte[]>
    {
    }
}
