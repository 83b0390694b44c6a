/*
 * No-op command simulations. The non-generic variant does nothing, and the generic variant returns
 * the default of its result type, such as null for reference types or 0 for int.
 */
using DorroZa.Services;

namespace DorroZa.Simulator.SimulatedCommands
{
    public class NullCommand : ISimulatedCommand
    {
        public void Execute(
            ISimulatorApplication simulatorApplication, IDeviceReference deviceReference)
        {
            // ignore
        }
    }

    public class NullCommand<T> : ISimulatedCommand<T>
    {
        public T Execute(
            ISimulatorApplication simulatorApplication, IDeviceReference deviceReference)
        {
            return default(T);
        }
    }
}
