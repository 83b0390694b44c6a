/*
 * Keeps one CLI interpreter session per device IP address, reuses it across calls and disconnects
 * it once it has been idle too long. Execute gets an instance from
 * LookupLockedConnectedInterpreter, which finds or creates it under the dictionary lock, takes the
 * instance's own monitor and connects if needed. Execute then releases that monitor when its
 * commands finish. A timer fires every CliGarbageCollectionCycle, and OnTimerTick disconnects
 * connected instances idle longer than that span. It leaves them in the dictionary, so the next
 * lookup reconnects them, while InvalidateInterpreter and Dispose remove instances outright.
 */
using log4net;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using System.Collections.Concurrent;
using DorroZa.Common;
using DorroZa.Cli;
using DorroZa.DataAccess.Settings;
using VendorBranding;

namespace DorroZa.Services.Cli
{
    /// <summary>
    /// Balancing lock contention.
    /// </summary>    
    public class InterpreterService : IInterpreterService, IDisposable
    {
        private readonly ITimer m_timer;
        private readonly IInterpreterFactory m_interpreterFactory;
        private readonly ILog m_log;
        private readonly ITimeProvider m_timeProvider;
        private readonly IVendor m_vendor;

        private bool m_disposed;
        private readonly TimeSpan m_maxInterpreterAge;
        /// <summary>
        /// Keyed by IP address only, so the interpreter is created from the model of the first
        /// reference seen for an address, and later references with that address share it. The
        /// dictionary object itself is the lock for finding, adding and removing entries.
        /// </summary>
        private readonly IDictionary<IPAddress, InterpreterInstance> m_interpreters = new Dictionary<IPAddress, InterpreterInstance>();

        public InterpreterService(
            IInterpreterFactory interpreterFactory,
            ILog log,
            IAppSettings appSettings,
            ITimeProvider timeProvider,
            ITimerFactory timerFactory,
            IVendor vendor)
        {
            if (interpreterFactory == null)
            {
                throw new ArgumentNullException(nameof(interpreterFactory));
            }

            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (timeProvider == null)
            {
                throw new ArgumentNullException(nameof(timeProvider));
            }

            if (timerFactory == null)
            {
                throw new ArgumentNullException(nameof(timerFactory));
            }

            if (vendor == null)
            {
                throw new ArgumentNullException(nameof(vendor));
            }

            // The same span is both the idle limit and the timer's due time and period. An
            // instance is therefore disconnected after more than one and at most about two cycles
            // of inactivity: with a 10-minute cycle, one last used 3 minutes before a tick is
            // skipped, and the next tick catches it 13 minutes after use.
            m_maxInterpreterAge = appSettings.CliGarbageCollectionCycle;
            m_timer = timerFactory.Create(OnTimerTick, null, m_maxInterpreterAge, m_maxInterpreterAge);
            m_interpreterFactory = interpreterFactory;
            m_log = log;
            m_timeProvider = timeProvider;
            m_vendor = vendor;
        }

        /// <summary>
        /// Takes a snapshot of idle, connected instances under the dictionary lock, then
        /// disconnects them in parallel after releasing it, so lookups for other devices are not
        /// held up by slow disconnects.
        /// </summary>
        private void OnTimerTick(object state)
        {
            var now = m_timeProvider.UtcNow;
            IList<InterpreterInstance> candidates;

            lock (m_interpreters)
            {
                candidates = m_interpreters.Values
                    .Select(instance => new { instance, instanceAge = now - instance.LastAccessTimeUtc })
                    .Where(a => a.instanceAge > m_maxInterpreterAge && a.instance.Interpreter.IsConnected)
                    .Select(a => a.instance)
                    .ToList();
            }
            if (candidates.Count <= 0)
            {
                return;
            }

            var instanceCount = candidates.Count;
            var lockObject = new object();
            candidates.AsParallel().ForAll(
                candidateInstance =>
                {
                    // Taking the instance monitor waits for any Execute still using it. Age and
                    // connection are checked again because that Execute may have refreshed
                    // LastAccessTimeUtc after the snapshot.
                    lock (candidateInstance)
                    {
                        if (now - candidateInstance.LastAccessTimeUtc > m_maxInterpreterAge && candidateInstance.Interpreter.IsConnected)
                        {
                            // A failed disconnect is logged and does not stop the other
                            // candidates.
                            try
                            {
                                m_log.DebugFormat("Disconnecting cached interpreter for: {0}", candidateInstance.Interpreter.HostAddress);
                                candidateInstance.Interpreter.Disconnect();
                            }
                            catch (System.Exception e)
                            {
                                m_log.Error("Failed to disconnect CLI interpreter during GC cycle.", e);
                            }
                        }
                    }

                    // Each candidate decrements the shared count and pulses, and the wait below
                    // ends only when every candidate has been handled, so the tick returns only
                    // after all disconnects are done.
                    lock (lockObject)
                    {
                        --instanceCount;
                        Monitor.Pulse(lockObject);
                    }
                });

            lock (lockObject)
            {
                while (instanceCount > 0)
                {
                    Monitor.Wait(lockObject);
                }
            }
        }

        /// <summary>
        /// A null constructor must be rejected here, because wrapping it produces a non-null array
        /// holding a null element that the params overload's check would let through.
        /// </summary>
        public void Execute(
            IDeviceReference deviceReference,
            CancellationToken cancellationToken,
            Func<DorroZa.Cli.ICommand> commandConstructor)
        {
            if (commandConstructor == null)
            {
                throw new ArgumentNullException(nameof(commandConstructor));
            }

            this.Execute(deviceReference, cancellationToken, new[] { commandConstructor });
        }

        public void Execute(
            IDeviceReference deviceReference,
            CancellationToken cancellationToken,
            params Func<DorroZa.Cli.ICommand>[] commandConstructors)
        {            
            if (deviceReference == null)
            {
                throw new ArgumentNullException(nameof(deviceReference));
            }

            if (commandConstructors == null)
            {
                throw new ArgumentNullException(nameof(commandConstructors));
            }
    
            // The instance comes back connected with its monitor held, and the finally below is
            // what releases it on both success and failure.
            var instance = this.LookupLockedConnectedInterpreter(deviceReference, cancellationToken);
            try
            {
                // Commands run in order on one session, and LastAccessTimeUtc is refreshed after
                // each, so a long batch keeps counting as active. An empty array only locks,
                // connects and releases.
                foreach (var commandConstructor in commandConstructors)
                {
                    instance.Interpreter.Execute(commandConstructor, cancellationToken);
                    instance.LastAccessTimeUtc = m_timeProvider.UtcNow;
                }
            }
            catch 
            {
                // Any exception drops the connection so the next call reconnects from a fresh
                // session. A failed disconnect is only logged, and the original exception is
                // rethrown.
                try
                {
                    instance.Interpreter.Disconnect();
                }
                catch (System.Exception e)
                {
                    m_log.Error("Failed to disconnect CLI interpreter (after receiving an exception in Execute()).", e);
                }

                throw;
            }
            finally
            {
                Monitor.Exit(instance);
            }
        }

        public T Execute<T>(
            IDeviceReference deviceReference,
            CancellationToken cancellationToken,
            Func<DorroZa.Cli.ICommand<T>> commandConstructor)
        {           
            if (commandConstructor == null)
            {
                throw new ArgumentNullException(nameof(commandConstructor));
            }

            // The array holds one constructor, so Single returns its one result.
            return this.Execute(deviceReference, cancellationToken, new[] { commandConstructor }).Single();
        }

        public T[] Execute<T>(
            IDeviceReference deviceReference,
            CancellationToken cancellationToken,
            Func<DorroZa.Cli.ICommand<T>>[] commandConstructors)
        {            
            if (deviceReference == null)
            {
                throw new ArgumentNullException(nameof(deviceReference));
            }

            if (commandConstructors == null)
            {
                throw new ArgumentNullException(nameof(commandConstructors));
            }
                      
            var instance = this.LookupLockedConnectedInterpreter(deviceReference, cancellationToken);
            try
            {
                // Results line up with commandConstructors by index. If a command throws, the
                // partly filled array is dropped and nothing is returned.
                var results = new T[commandConstructors.Length];
                var i = 0;
                foreach (var commandConstructor in commandConstructors)
                {
                    results[i++] = instance.Interpreter.Execute(commandConstructor, cancellationToken);
                    instance.LastAccessTimeUtc = m_timeProvider.UtcNow;
                }

                return results;
            }
            catch
            {
                try
                {
                    instance.Interpreter.Disconnect();
                }
                catch (System.Exception e)
                {
                    m_log.Error("Failed to disconnect CLI interpreter (after receiving an exception in Execute<T>()).", e);
                }

                throw;
            }
            finally
            {
                Monitor.Exit(instance);
            }
        }

        /// <summary>
        /// An unknown address does nothing. Disconnect failures here are logged at Info, not Error.
        /// </summary>
        public void InvalidateInterpreter(IDeviceReference deviceReference)
        {
            lock (m_interpreters)
            {
                InterpreterInstance instance;
                if (m_interpreters.TryGetValue(deviceReference.IpAddress, out instance))
                {
                    // Even if disconnect failed, remove it from the dictionary.
                    try
                    {
                        instance.Interpreter.Disconnect();
                    }
                    catch (System.Exception e)
                    {
                        m_log.Info("Failed to disconnect CLI interpreter (InvalidateInterpreter)", e);
                    }

                    m_interpreters.Remove(deviceReference.IpAddress);
                }
            }
        }

        /// <summary>
        /// Stops the timer, disposes each cached interpreter (logging failures), empties the cache
        /// and sets m_disposed, all under the dictionary lock so this cannot interleave with a
        /// lookup's find-or-create step. Later lookups then throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            lock (m_interpreters)
            {
                m_timer.Dispose();

                foreach (var kvp in m_interpreters)
                {
                    try
                    {
                        kvp.Value.Interpreter.Dispose();
                    }
                    catch (System.Exception e)
                    {
                        m_log.Error("Failed to dispose CLI interpreter.", e);
                    }
                }

                m_interpreters.Clear();
                m_disposed = true;
            }
        }

        private InterpreterInstance LookupLockedConnectedInterpreter(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            InterpreterInstance instance;

            // 1. Find or create interpreter instance.
            // Locking whole dictionary for finding and creation of items only.
            // Locking items for their use so only one item is locked at any time.
            // Reason is that even one command might take some time to execute, like
            // downloading firmware, install firmware, setting restore image etc.
            lock (m_interpreters)
            {
                this.CheckDisposed();
                if (!m_interpreters.TryGetValue(deviceReference.IpAddress, out instance))
                {
                    // A new instance keeps the default LastAccessTimeUtc until its first command
                    // completes. A tick that sees it connected before then still has to wait for
                    // its monitor and re-check it.
                    m_interpreters.Add(deviceReference.IpAddress, instance = new InterpreterInstance { Interpreter = m_interpreterFactory.Create(deviceReference.Model) });
                }
            }

            // The instance is claimed after the dictionary lock is released, so waiting for a
            // device that is busy with a long command does not stall lookups for other devices.
            Monitor.Enter(instance);

            try
            {
                // Covers both a new instance and one disconnected earlier by the timer or by a
                // failed Execute.
                if (!instance.Interpreter.IsConnected)
                {
                    try
                    {
                        // The user name comes from the vendor for this model, and the password
                        // comes from the reference.
                        instance.Interpreter.Connect(
                            cancellationToken,
                            deviceReference.IpAddress.ToString(),
                            m_vendor.Devices.AdminUsername(deviceReference.Model),
                            deviceReference.AdminPassword);
                    }
                    catch
                    {
                        // Protection for inability to connect given IP & password.
                        lock (m_interpreters)
                        {
                            m_interpreters.Remove(deviceReference.IpAddress);
                        }
                        // With the entry removed and the interpreter disposed, the next call
                        // builds a new interpreter instead of retrying the failed one.
                        instance.Interpreter.Dispose();
                        throw;
                    }
                }

                return instance;
            }
            catch
            {
                // The caller releases the monitor only after a successful return, so any failure
                // releases it here before rethrowing. Otherwise the instance would stay locked for
                // every other thread.
                Monitor.Exit(instance);
                throw;
            }
        }                

        private void CheckDisposed()
        {            
            // Read only inside the dictionary lock during lookup, matching Dispose, which sets the
            // flag under that same lock.
            if (m_disposed)
            {
                throw new ObjectDisposedException(nameof(InterpreterService));
            }
        }
    }
}
