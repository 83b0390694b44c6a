/*
 * Writes a set of general device settings to each target device, reading each setting through a
 * dictionary of per-device getter functions keyed by setting id. BuildCommandConstructors turns
 * the settings present for each target into a sequence of command factories. Apply then hands each
 * target a GenericCommand through the command runner service. Inside that command the factories
 * are executed in order against the device reference, progress is reported, and CopyRunningToStart
 * is executed last. A failure on one target is logged and recorded on that target's
 * OperationStatus, and the loop continues with the other targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorroZa.Cli;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Cli;
using ICommand = DorroZa.Cli.ICommand;
using Exception = System.Exception;

namespace DorroZa.ApplicationServices
{
    public class GeneralSettings : IGeneralSettings
    {
        private readonly log4net.ILog m_log;
        private readonly IInterpreterService m_interpreterService;
        private readonly ITimeProvider m_timeProvider;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        public GeneralSettings(log4net.ILog log, IInterpreterService interpreterService, ITimeProvider timeProvider,
            ICommandRunnerService commandRunnerService, IDeviceReferenceFactory deviceReferenceFactory)
        {
            if (log == null) throw new ArgumentNullException("log");
            if (interpreterService == null) throw new ArgumentNullException("interpreterService");
            if (timeProvider == null) throw new ArgumentNullException("timeProvider");
            if (commandRunnerService == null) throw new ArgumentNullException("commandRunnerService");
            if (deviceReferenceFactory == null) throw new ArgumentNullException("deviceReferenceFactory");

            m_log = log;
            m_interpreterService = interpreterService;
            m_timeProvider = timeProvider;
            m_commandRunnerService = commandRunnerService;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        public Common.GeneralSettings.ISchema Schema
        {
            // Always returns the shared default schema; none of the injected dependencies play a
            // part.
            get { return Common.GeneralSettings.Schema.DefaultSchema; }
        }

        public void Apply(IEnumerable<IVendorDeviceNode> targets, IDictionary<string, Func<IVendorDeviceNode, object>> settings)
        {
            // Enumerates targets only once, because the sequence is needed both for the dictionary
            // and for the loop; an array is reused as is.
            var targetsArray = targets as IVendorDeviceNode[] ?? targets.ToArray();
            // Keyed by target, so duplicate targets make ToDictionary throw before any device is
            // written.
            IDictionary<IVendorDeviceNode, IEnumerable<Func<ICommand>>> commandConstructors = BuildCommandConstructors(targetsArray, settings);
            foreach (IVendorDeviceNode target in targetsArray)
            {
                // This copy is captured by the lambdas below, which can run after this iteration.
                IVendorDeviceNode target1 = target;

                // Resolved once per target and shared by every command in the work lambda and by
                // the error messages.
                IDeviceReference targetDeviceReference = m_deviceReferenceFactory.Create(target1);
                try
                {
                    // The first lambda is the work, and the last receives the exception when that
                    // work fails. The surrounding try/catch handles exceptions thrown by
                    // RunCommand itself and records the same failure status.
                    m_commandRunnerService.RunCommand(target, new GenericCommand(null, statusReporter =>
                    {
                        statusReporter.ReportProgress(0, "Writing general settings...");
                        // Each executed command advances progress by an equal share. With 4
                        // commands the scale is 25 and progress reads 25, 50, 75, 100. With no
                        // commands the scale is infinite but never used, because the loop body
                        // does not run, and only CopyRunningToStart executes. The sequence is
                        // enumerated here by Count() and again by the foreach. Because the Build
                        // methods are iterators, their setting getters run on each enumeration.
                        var progressScale = 100.0/commandConstructors[target1].Count();
                        var commandsExecuted = 0;
                        foreach (Func<ICommand> commandConstructor in commandConstructors[target1])
                        {
                            commandsExecuted++;
                            // Each factory builds a fresh command when the interpreter invokes it,
                            // and CancellationToken.None means this write cannot be cancelled
                            // through a token.
                            m_interpreterService.Execute(targetDeviceReference, CancellationToken.None, commandConstructor);
                            statusReporter.ReportProgress((int)(progressScale*commandsExecuted), "Writing general settings...");
                        }
                        // Runs after all setting commands, and also when none were built.
                        m_interpreterService.Execute(targetDeviceReference, CancellationToken.None,
                            () => new CopyRunningToStart());
                        statusReporter.ReportProgress(100, "Writing general settings...");
                    }, null, ex =>
                    {
                        target1.OperationStatus = "Failed to write general settings.";
                        m_log.ErrorFormat("Failed to write general settings to {0}", targetDeviceReference.IpAddress);
                        m_log.Error("Exception details", ex);
                    }));
                }
                catch (Exception e)
                {
                    m_log.Error(string.Format("Failed to execute command on device {0}", targetDeviceReference.IpAddress), e);
                    target1.OperationStatus = "Failed to write general settings.";
                }
            }
        }

        private IDictionary<IVendorDeviceNode, IEnumerable<Func<ICommand>>> BuildCommandConstructors(IEnumerable<IVendorDeviceNode> targets, IDictionary<string, Func<IVendorDeviceNode, object>> settings)
        {
            // Command groups run in this fixed order: link alarm, general network, SNTP, time
            // zone, current time, syslog. Each Build method yields at most one factory, so a
            // target gets between zero and six commands.
            return targets.ToDictionary(target => target, target => 
                BuildSetLinkAlarmCommand(target, settings)
                .Concat(BuildSetGeneralNetworkConfigurationCommand(target, settings))
                .Concat(BuildSetSntpConfigurationCommand(target, settings))
                .Concat(BuildSetTimeZoneCommand(target, settings))
                .Concat(BuildSetCurrentTimeCommand(target, settings))
                .Concat(BuildSetSyslogConfigurationCommand(target, settings)));
        }

        private IEnumerable<Func<ICommand>> BuildSetLinkAlarmCommand(IVendorDeviceNode target, IDictionary<string, Func<IVendorDeviceNode, object>> settings)
        {
            // Null when the setting is absent or its getter returns null for this target; in that
            // case no link alarm command is produced.
            Reference<Common.GeneralSettings.LinkAlarmOperation> linkAlarmSetting = GetSettingsReference<Common.GeneralSettings.LinkAlarmOperation>(target, settings, "alarm.link");
            if (linkAlarmSetting != null)
            {
                // Finds the port whose connected peer has the locally assigned chassis id
                // "DorroZa", that is the port facing the host. If none matches, hostPortId is
                // null and the command receives null.
                LldpPortId hostPortId = target.Ports.Where(n => n.PortConnection != null)
                    .Select(port => new {port, otherPort = port.PortConnection.OtherPort(port)})
                    .Where(a => a.otherPort?.Device.ChassisId != null && a.otherPort.Device.ChassisId.Equals(LldpChassisId.LocallyAssigned("DorroZa")))
                    .Select(a => a.port.PortId)
                    .FirstOrDefault();

                yield return () => new SetLinkAlarmConfiguration(linkAlarmSetting.Value, hostPortId);
            }
        }

        private IEnumerable<Func<ICommand>> BuildSetGeneralNetworkConfigurationCommand(IVendorDeviceNode target, IDictionary<string, Func<IVendorDeviceNode, object>> settings)
        {
            // The four network settings are read independently. Any that is absent stays null and
            // is passed as null to the single combined command.
            Reference<System.Net.IPAddress> defaultGatewayAddress = GetSettingsReference<System.Net.IPAddress>(target, settings, "network.global.defaultgateway");
            Reference<bool> routingEnabled = GetSettingsReference<bool>(target, settings, "network.global.routing");
            Reference<System.Net.IPAddress> dnsServerAddress1 = GetSettingsReference<System.Net.IPAddress>(target, settings, "network.global.dns1");
            Reference<System.Net.IPAddress> dnsServerAddress2 = GetSettingsReference<System.Net.IPAddress>(target, settings, "network.global.dns2");
            
            // One command is emitted if at least one setting is present. For example, only dns1
            // set gives a command with gateway, routing and dns2 all null.
            if (defaultGatewayAddress != null || routingEnabled != null || dnsServerAddress1 != null || dnsServerAddress2 != null)
            {
                yield return () => new SetGeneralNetworkConfiguration(defaultGatewayAddress, routingEnabled, dnsServerAddress1, dnsServerAddress2);
            }
        }

        private IEnumerable<Func<ICommand>> BuildSetSyslogConfigurationCommand(IVendorDeviceNode target, IDictionary<string, Func<IVendorDeviceNode, object>> settings)
        {
            // Either server address alone is enough to emit the syslog command, and the other is
            // then passed as null.
            Reference<string> syslogServer1Address = GetSettingsReference<string>(target, settings, "logging.syslog.server1");
            Reference<string> syslogServer2Address = GetSettingsReference<string>(target, settings, "logging.syslog.server2");

            if (syslogServer1Address != null || syslogServer2Address != null)
            {
                yield return () => new SetSyslogConfiguration(syslogServer1Address, syslogServer2Address);
            }
        }

        private IEnumerable<Func<ICommand>> BuildSetSntpConfigurationCommand(IVendorDeviceNode target, IDictionary<string, Func<IVendorDeviceNode, object>> settings)
        {
            Reference<string> ntpServerAddress = GetSettingsReference<string>(target, settings, "sntp.server");
            // The getter must return a boxed ushort, because the unboxing cast in
            // GetSettingsReference fails for, say, a boxed int.
            Reference<ushort> ntpPollInterval = GetSettingsReference<ushort>(target, settings, "sntp.pollinterval");
            
            if (ntpServerAddress != null || ntpPollInterval != null)
            {
                yield return () => new SetSntpConfiguration(ntpServerAddress, ntpPollInterval);
            }
        }

        private IEnumerable<Func<ICommand>> BuildSetTimeZoneCommand(IVendorDeviceNode target, IDictionary<string, Func<IVendorDeviceNode, object>> settings)
        {
            Reference<Common.TimeZone> timeZone = GetSettingsReference<Common.TimeZone>(target, settings, "time.timezone");

            if (timeZone != null)
            {
                // The time zone is unwrapped with Value, unlike the network, SNTP and syslog
                // commands, which receive the Reference objects.
                yield return () => new SetTimeZoneConfiguration(timeZone.Value);
            }
        }

        private IEnumerable<Func<ICommand>> BuildSetCurrentTimeCommand(IVendorDeviceNode target, IDictionary<string, Func<IVendorDeviceNode, object>> settings)
        {
            // Only the presence of a non-null value matters. The DateTime itself is not used; the
            // command takes the time from m_timeProvider when it runs.
            Reference<DateTime> time = GetSettingsReference<DateTime>(target, settings, "time.sethosttime");

            if (time != null)
            {
                yield return () => new SetDeviceTimeToCurrentHostTime(m_timeProvider);
            }
        }

        /// <summary>
        /// Returns null when the setting id is not in the dictionary or its getter returns null for
        /// this target, and otherwise wraps the value. This way a present false or zero is
        /// distinguished from an absent setting. The cast throws InvalidCastException when the
        /// object is not a T; for value types the boxed type must match T exactly.
        /// </summary>
        private Reference<T> GetSettingsReference<T>(IVendorDeviceNode target, IDictionary<string, Func<IVendorDeviceNode, object>> settings, string settingsId)
        {
            Func<IVendorDeviceNode, object> settingGetter;
            if (!settings.TryGetValue(settingsId, out settingGetter)) return null;
            object o = settingGetter(target);
            if (o == null) return null;
            return new Reference<T>((T)o);
        }
    }
}
