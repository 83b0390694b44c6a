/*
 * Reads temperature threshold configurations from devices with a CLI command and caches them by
 * device IP address. GetConfiguration returns a cached entry while it is valid. Otherwise it
 * queries the device, wraps the result with an expiry taken from the open project's alarm
 * monitoring settings, and stores it. The cache and the project reference are shared state: when
 * the open project changes, the cache is cleared and the project replaced. With no project, or
 * with monitoring disabled, the expiry span is zero, so the stored expiry equals the time of the
 * query.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading;
using DorroZa.ApplicationServices.Alarms;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Services;
using DorroZa.Services.Cli;

namespace DorroZa.ApplicationServices.Alarms.Thresholds
{
    public class TemperatureService : ITemperatureService
    {
        /// <summary>
        /// Keyed by IP address, so devices that report the same address share one entry.
        /// </summary>
        private readonly ConcurrentDictionary<IPAddress, Cached<TemperatureThresholdConfiguration>> m_cache = new ConcurrentDictionary<IPAddress, Cached<TemperatureThresholdConfiguration>>();
        private readonly IInterpreterService m_interpreterService;
        private readonly ITimeProvider m_timeProvider;
        /// <summary>
        /// Not readonly because OnProjectChanged replaces it after construction.
        /// </summary>
        private IProject m_project;

        public TemperatureService(IGlobalState globalState, IInterpreterService interpreterService, ITimeProvider timeProvider)
        {
            if (globalState == null)
                throw new ArgumentNullException(nameof(globalState));

            if (interpreterService == null)
                throw new ArgumentNullException(nameof(interpreterService));

            if (timeProvider == null)
                throw new ArgumentNullException(nameof(timeProvider));

            m_interpreterService = interpreterService;
            m_timeProvider = timeProvider;

            // Subscribes before reading the current project, so a change raised between the two
            // steps still reaches OnProjectChanged.
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            m_project = globalState.CurrentlyOpenProject;
        }

        private void OnProjectChanged(IProject project)
        {
            // Clears entries whose expiry was based on the old project's settings.
            m_cache.Clear();
            m_project = project;
        }

        public TemperatureThresholdConfiguration GetConfiguration(IDevice device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            // A missing entry and an expired entry both lead to a fresh device query; an expired
            // entry is overwritten below, not removed.
            if (m_cache.TryGetValue(device.IPAddress, out var cached))
            {
                if (cached.IsValid)
                    return cached.Value;
            }

            var expirationTime = GetCacheExpirationTime();
            // Synchronous device query; if two threads miss the same address at once, each of them
            // queries the device.
            var result = GetConfigurationFromDevice(device);
            // The absolute expiry uses UtcNow after the query returns, so the span starts when the
            // result arrives. For example, a 5-minute setting and a query that ends at 10:00:03
            // give an expiry of 10:05:03.
            var newCached = new Cached<TemperatureThresholdConfiguration>(result, m_timeProvider.UtcNow + expirationTime, m_timeProvider);
            // Adds the entry or overwrites it, so the last thread to refresh an address wins.
            m_cache.AddOrUpdate(device.IPAddress, newCached, (address, existing) => newCached);
            return result;
        }

        private TemperatureThresholdConfiguration GetConfigurationFromDevice(IDevice device)
        {
            // CancellationToken.None means the CLI call cannot be cancelled from here.
            var cliDto = m_interpreterService.Execute(new DeviceReference(device), CancellationToken.None, () => new DorroZa.Cli.TaldeVik.Commands.GetTemperatureThresholdConfiguration());
            return ToServiceObject(cliDto);
        }

        private TemperatureThresholdConfiguration ToServiceObject(DorroZa.Cli.TaldeVik.Commands.Dto.TemperatureThresholdConfiguration cliDto)
        {
            // Copies each CLI threshold's rising, falling and high-condition values in order, and
            // the order matters because Evaluate returns on the first match.
            return new TemperatureThresholdConfiguration(cliDto.Thresholds.Select(t => new TemperatureThresholdConfiguration.Threshold()
            {
                Falling = t.Falling,
                Rising = t.Rising,
                IsHighCondition = t.IsHighCondition
            }));
        }

        private TimeSpan GetCacheExpirationTime()
        {
            var project = m_project;

            // No open project or monitoring disabled gives a zero span.
            if (project == null)
                return TimeSpan.Zero;

            if (!project.Settings.AlarmMonitoring.Enabled)
                return TimeSpan.Zero;

            return m_project.Settings.AlarmMonitoring.CacheExpirationTime;
        }
    }
}
