/*
 * Stands in for the command interpreter by running requested commands against the simulator
 * instead of a device. At construction it reflects over the assembly holding ISimulatedCommand and
 * maps the command type named by each class's SimulatesAttribute to that class. Every Execute
 * overload builds the command, looks up the mapped class, creates a fresh instance and runs it
 * with the simulator application and device reference. A command type with no mapped class is
 * handled by a NullCommand. The cancellation token is not consulted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorroZa.Cli;
using DorroZa.Services;
using DorroZa.Services.Cli;
using DorroZa.Simulator.SimulatedCommands;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedInterpreterService : IInterpreterService
    {
        private readonly ISimulatorApplication m_simulatorApplication;
        private readonly IDictionary<Type, Type> m_simulatedCommands;

        public SimulatedInterpreterService(ISimulatorApplication simulatorApplication)
        {
            if (simulatorApplication == null)
            {
                throw new ArgumentNullException(nameof(simulatorApplication));
            }

            m_simulatorApplication = simulatorApplication;

            m_simulatedCommands = FindAllSimulatedCommands();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Commands run one at a time in array order; each command object is built only so its
        /// runtime type can be looked up.
        /// </summary>
        public void Execute(IDeviceReference deviceReference, CancellationToken cancellationToken, Func<ICommand>[] commandConstructors)
        {
            foreach (var commandConstructor in commandConstructors)
            {
                var command = commandConstructor();

                GetCommand(command.GetType()).Execute(m_simulatorApplication, deviceReference);
            }
        }

        public void Execute(IDeviceReference deviceReference, CancellationToken cancellationToken, Func<ICommand> commandConstructor)
        {
            Execute(deviceReference, cancellationToken, new[] { commandConstructor });
        }

        public T[] Execute<T>(IDeviceReference deviceReference, CancellationToken cancellationToken, Func<ICommand<T>>[] commandConstructors)
        {
            return commandConstructors
                .Select(c =>
                {
                    var command = c();

                    return GetCommand<T>(command.GetType()).Execute(m_simulatorApplication, deviceReference);
                })
                .ToArray();
        }

        /// <summary>
        /// Single throws unless exactly one result comes back; one constructor yields one result.
        /// </summary>
        public T Execute<T>(IDeviceReference deviceReference, CancellationToken cancellationToken, Func<ICommand<T>> commandConstructor)
        {
            return Execute(deviceReference, cancellationToken, new[] { commandConstructor }).Single();
        }

        public void InvalidateInterpreter(IDeviceReference deviceReference)
        {
        }

        private IDictionary<Type, Type> FindAllSimulatedCommands()
        {
            // ToDictionary throws ArgumentException if two classes simulate the same command type,
            // and Single throws if a class carries more than one SimulatesAttribute; either fails
            // the constructor.
            return typeof(ISimulatedCommand)
                .Assembly
                .GetTypes()
                .Where(t => t.IsClass && t.GetCustomAttributes(typeof(SimulatesAttribute), false).Any())
                .ToDictionary(t => ((SimulatesAttribute)t.GetCustomAttributes(typeof(SimulatesAttribute), false).Single()).CommandType, t => t);
        }

        private ISimulatedCommand GetCommand(Type commandType)
        {
            if (m_simulatedCommands.TryGetValue(commandType, out var type))
            {
                // A new instance is made on every call through the parameterless constructor, so
                // simulated commands keep no state between executions.
                return (ISimulatedCommand)Activator.CreateInstance(type);
            }
            
            return new NullCommand();
        }

        private ISimulatedCommand<T> GetCommand<T>(Type commandType)
        {
            if (m_simulatedCommands.TryGetValue(commandType, out var type))
            {
                return (ISimulatedCommand<T>)Activator.CreateInstance(type);
            }

            return new NullCommand<T>();
        }
    }
}
