/*
 * Declares the contracts for running CLI commands against a connected host. An IInterpreterFactory
 * builds an IInterpreter either by device model string or by Flavor. The interpreter connects with
 * a host name and credentials, and each Execute call takes a delegate that constructs the command.
 * A command first receives the OS version, a Client.ISession and a cancellation token through
 * ICommandBase.Initialize, and then its parameterless Execute does the work and optionally returns
 * a T. The interpreter's own Execute methods are documented as making sure a connection exists
 * before running the command.
 */
using System;
using System.Threading;
using DorroZa.Common;

namespace DorroZa.Cli
{
    #region Utility interfaces

    /// <summary>
    /// Selects the interpreter built by IInterpreterFactory.Create(Flavor); TaldeVik is 0 and
    /// Fenbeza is 1, and both names also appear as namespaces, each with its own session factory.
    /// </summary>
    public enum Flavor
    {
        TaldeVik = 0,
        Fenbeza = 1
    }

    public interface IConfiguration
    {
        /// <summary>
        /// Same name as the emitCliTrafficToLog argument taken by the TaldeVik and Fenbeza session
        /// factories.
        /// </summary>
        bool EmitCliTrafficToLog { get; }
    }
    #endregion

    #region Command interfaces

    /// <summary>
    /// Command orchestration interface
    /// </summary>
    public interface ICommandBase
    {
        /// <summary>
        /// This is the only way a command receives its session, OS version and token, since both
        /// Execute variants take no parameters.
        /// </summary>
        void Initialize(Common.Version osVersion, DorroZa.Cli.Client.ISession session, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Command interface without a result
    /// </summary>
    public interface ICommand : ICommandBase
    {
        void Execute();
    }

    /// <summary>
    /// Conclusive command interface
    /// </summary>
    /// <typeparam name="T">Type of interpretted command result</typeparam>
    public interface ICommand<out T> : ICommandBase
    {
        /// <summary>
        /// Interpreter invokes this method to process and conclude an interpretted command as a result
        /// of a series of operations.
        /// </summary>
        T Execute();
    }
    #endregion

    #region Interpreter interface
    /// <summary>
    /// IDisposable like the sessions beneath it; Execute takes Func constructors rather than
    /// command instances, so a command object exists only once the interpreter invokes the
    /// delegate.
    /// </summary>
    public interface IInterpreter : IDisposable
    {
        /// <summary>
        /// The address of the configured/connected host.
        /// </summary>
        string HostAddress { get; }
        /// <summary>
        /// Version of the OS connected to
        /// </summary>
        Common.Version OsVersion { get; }
        /// <summary>
        /// Establishes a connection with the specified IP Network host name.
        /// </summary>
        /// <param name="cancellationToken">Provides the means to cancel a connection in progress.</param>
        /// <param name="hostName">The IP Network host name.</param>
        /// <param name="userName">The host user name.</param>
        /// <param name="password">The host password.</param>
        void Connect(CancellationToken cancellationToken, string hostName, string userName, string password);
        /// <summary>
        /// Disconnects from the actively connected host.
        /// </summary>
        void Disconnect();
        /// <summary>
        /// Tests for a host connection.
        /// </summary>
        bool IsConnected { get; }
        /// <summary>
        /// Executes the specified command that does not return any value,
        /// ensuring a connection is established.
        /// </summary>
        /// <param name="cancellationToken">Provides the means to cancel a command execution in progress.</param>
        void Execute(Func<ICommand> commandConstructor, CancellationToken cancellationToken);
        /// <summary>
        /// Executes the specified command that returns a value of type T,
        /// ensuring a connection is established.
        /// </summary>
        /// <typeparam name="T">The type of the commmand result</typeparam>
        /// <param name="cancellationToken">Provides the means to cancel a command execution in progress.</param>
        /// <returns>The commmand result</returns>
        T Execute<T>(Func<ICommand<T>> commandConstructor, CancellationToken cancellationToken);
    }

    public interface IInterpreterFactory
    {
        /// <summary>
        /// Constructs an intepreter instance for the specified device model.
        /// </summary>
        IInterpreter Create(string deviceModel);
        /// <summary>
        /// Constructs a specific intepreter instance.
        /// </summary>
        IInterpreter Create(Flavor flavor);
    }
    #endregion
}
