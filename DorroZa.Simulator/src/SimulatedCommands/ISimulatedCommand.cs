using DorroZa.Services;

namespace DorroZa.Simulator.SimulatedCommands
{
    /// <summary>
    /// Interface to be implemented by a simulated command that performs an action and has no return value.
    /// </summary>
    public interface ISimulatedCommand
    {
        /// <summary>
        /// Execute the simulated command.
        /// </summary>
        /// <param name="simulatorApplication">The simulated application.</param>
        /// <param name="deviceReference">The device onto which to execute the command.</param>
        void Execute(ISimulatorApplication simulatorApplication, IDeviceReference deviceReference);
    }

    /// <summary>
    /// Interface to be implemented by a simulated command that performs an action and returns a result.
    /// </summary>
    public interface ISimulatedCommand<out T>
    {
        /// <summary>
        /// Execute the simulated command.
        /// </summary>
        /// <param name="simulatorApplication">The simulated application.</param>
        /// <param name="deviceReference">The device onto which to execute the command.</param>
        /// <returns>The result of the command.</returns>
        T Execute(ISimulatorApplication simulatorApplication, IDeviceReference deviceReference);
    }
}
