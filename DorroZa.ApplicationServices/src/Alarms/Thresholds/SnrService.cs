/*
 * Gets the SNR threshold configuration of a device by running a CLI command through the
 * interpreter, and caches the result by the device's IP address. The time an entry stays cached
 * comes from the alarm-monitoring settings of the currently open project. When no project is open
 * or monitoring is disabled, that time is zero. The cache is emptied whenever a different project
 * is opened, so entries from one project are not reused in another.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Services.Cli;
using CliSnrThresholdConfiguration = DorroZa.Cli.TaldeVik.Commands.Dto.SnrThresholdConfiguration;

namespace DorroZa.ApplicationServices.Alarms.Thresholds
{
   public class SnrService :  ISnrService
   {
      private IProject m_project;
      private readonly IInterpreterService m_interpreterService;
      private readonly ITimeProvider m_timeProvider;

      /// <summary>
      /// Entries are keyed by IP address only. Two IDevice objects with the same address share one
      /// entry.
      /// </summary>
      private readonly ConcurrentDictionary<IPAddress, Cached<SnrThresholdConfiguration>> m_cache =
         new ConcurrentDictionary<IPAddress, Cached<SnrThresholdConfiguration>>();

      public SnrService(IGlobalState globalState, IInterpreterService interpreterService, ITimeProvider timeProvider)
      {
         if (globalState == null)
         {
            throw new ArgumentNullException(nameof(globalState));
         }
         if (interpreterService == null)
         {
            throw new ArgumentNullException(nameof(interpreterService));
         }
         if (timeProvider == null)
         {
            throw new ArgumentNullException(nameof(timeProvider));
         }

         m_interpreterService = interpreterService;
         m_timeProvider = timeProvider;

         // The handler stays registered for the service's lifetime. m_project is replaced on every
         // change and is read again on each cache miss.
         globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
         m_project = globalState.CurrentlyOpenProject;

      }

      private void OnProjectChanged(IProject project)
      {
         m_cache.Clear();
         m_project = project;

      }

      public SnrThresholdConfiguration GetConfiguration(IDevice device)
      {
         if (device == null)
         {
            throw new ArgumentNullException(nameof(device));
         }

         Cached<SnrThresholdConfiguration> cached;

         // A hit requires both a stored entry and Cached.IsValid. A missing or stale entry falls
         // through to a fresh device query. Concurrent callers that miss at the same time each
         // query the device, and the entry written last is the one kept.
         if (m_cache.TryGetValue(device.IPAddress, out cached) && cached.IsValid)
         {
            return cached.Value;
         }

         var cacheExpirationTime = GetCacheExpirationTime();
         var newConfiguration = GetConfigurationFromDevice(device);
         // The expiry is measured from the time after the query returns. For example, with a
         // five-minute setting and a query that finishes at time t, the entry expires at t plus
         // five minutes.
         cached = new Cached<SnrThresholdConfiguration>(newConfiguration, m_timeProvider.UtcNow + cacheExpirationTime, m_timeProvider);
         // The update delegate ignores the old entry and stores the new one, so an expired entry
         // is simply overwritten.
         m_cache.AddOrUpdate(device.IPAddress, cached, (address, c) => cached);
         return newConfiguration;
      }

      private SnrThresholdConfiguration GetConfigurationFromDevice(IDevice device)
      {
         // A fresh DeviceReference snapshot is built on each query, and the command is created by
         // the factory lambda. The query has no cancellation. An exception from Execute reaches
         // the caller of GetConfiguration, and nothing is cached.
         return ToServiceObject(m_interpreterService.Execute(new DeviceReference(device), CancellationToken.None,
            () => new DorroZa.Cli.TaldeVik.Commands.GetSnrThresholdConfiguration()));
      }

      /// <summary>
      /// Select is lazy, but the SnrThresholdConfiguration constructor calls ToList on it. Every
      /// CLI threshold is therefore copied into a service Threshold right here, keeping its order.
      /// </summary>
      private SnrThresholdConfiguration ToServiceObject(CliSnrThresholdConfiguration cliDto)
      {
         return new SnrThresholdConfiguration(
            cliDto.Thresholds.Select(
               t => new SnrThresholdConfiguration.Threshold
               {
                  Falling = t.Falling, 
                  Rising = t.Rising,
                  IsHighCondition = t.IsHighCondition
               }));
      }

      private TimeSpan GetCacheExpirationTime()
      {
         var project = m_project;
         // A zero lifetime gives the new entry an expiry equal to its creation time.
         if (project == null)
         {
            return TimeSpan.Zero;
         }

         if (!project.Settings.AlarmMonitoring.Enabled)
         {
            return TimeSpan.Zero;
         }

         return m_project.Settings.AlarmMonitoring.CacheExpirationTime;
      }
   }
}
