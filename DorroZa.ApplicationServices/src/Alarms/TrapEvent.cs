/*
 * Turns one SNMP trap received from a device into changes in the alarm repository. Process
 * dispatches on the trap id. Link and FRNT ring traps open or clear link-down and ring-down
 * alarms. When the project setting is on, link-down alarms are merged into a ring-down alarm that
 * covers the same ports. Temperature and SNR traps read a value from the variable bindings and
 * evaluate it against the device's thresholds from the matching service. They then open, replace
 * or clear that device's alarm. Every lookup takes the last active alarm in the repository that
 * matches a predicate. The result is true when an alarm was added or replaced, or when a link-up
 * or ring-up trap cleared one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Common;
using DorroZa.Services;
using log4net;
using SnmpSharpNet;
using DorroZa.ApplicationServices.Alarms.Thresholds;
using DorroZa.Models;

namespace DorroZa.ApplicationServices.Alarms
{
   public class TrapEvent : Event
   {
      private readonly TrapId m_trapId;
      private readonly Oid m_trapOid;
      private readonly VbCollection m_variableBindings;
      private readonly IAlarmRepository m_alarmRepository;
      private readonly ITemperatureService m_temperatureService;
      private readonly ILog m_log;
      private readonly ISnrService m_snrService;
      /// <summary>
      /// The project is kept so that the combine-alarms setting can be read each time a trap is
      /// processed.
      /// </summary>
      private readonly IProject m_project;

      public TrapEvent(TrapId trapId, DateTime timestampUtc, IDevice peerDevice, Oid trapOid, VbCollection variableBindings, IAlarmRepository alarmRepository, ITemperatureService temperatureService, ILog log, ISnrService snrService, IProject project) : base(peerDevice, timestampUtc)
      {
         if (trapOid == null)
         {
            throw new ArgumentNullException(nameof(trapOid));
         }
         if (variableBindings == null)
         {
            throw new ArgumentNullException(nameof(variableBindings));
         }
         if (alarmRepository == null)
         {
            throw new ArgumentNullException(nameof(alarmRepository));
         }
         if (temperatureService == null)
         {
            throw new ArgumentNullException(nameof(temperatureService));
         }
         if (log == null)
         {
            throw new ArgumentNullException(nameof(log));
         }
         if (snrService == null)
         {
            throw new ArgumentNullException(nameof(snrService));
         }
         if (project == null)
         {
            throw new ArgumentNullException(nameof(project));
         }
         m_trapId = trapId;
         m_trapOid = trapOid;
         m_variableBindings = variableBindings;
         m_alarmRepository = alarmRepository;
         m_temperatureService = temperatureService;
         m_log = log;
         m_snrService = snrService;
         m_project = project;
      }

      public TrapId TrapId => m_trapId;

      public Oid TrapOid => m_trapOid;

      public VbCollection VariableBindings => m_variableBindings;

      /// <summary>
      /// These roots are matched with IsRootOf, so a binding matches when its OID extends a root
      /// with an index suffix. For the interface-status root, that suffix's last sub-identifier is
      /// read as the interface index.
      /// </summary>
      private static readonly Oid s_frntv0Port1 = new Oid("1.3.6.1.4.1.16177.2.1.3.3.1.1.1.3");
      private static readonly Oid s_frntv0Port2 = new Oid("1.3.6.1.4.1.16177.2.1.3.3.1.1.1.4");
      private static readonly Oid s_entPhySensorValue = new Oid("1.3.6.1.2.1.99.1.1.1.4");
      private static readonly Oid s_snrValue = new Oid("1.3.6.1.2.1.10.48.1.5.1.2");
      private static readonly Oid s_ifOperStatusOid = new Oid("1.3.6.1.2.1.2.2.1.8");

      /// <summary>
      /// The setting is read on every access, so a change in the project applies to traps processed
      /// afterwards.
      /// </summary>
      private bool ShouldCombineLinkAndFrntDownAlarms => m_project.Settings.AlarmMonitoring.ShouldCombineLinkAndFrntDownAlarms;

      public override bool Process()
      {
         switch (m_trapId)
         {
            case TrapId.LinkUp:
            {
               // A link-up only clears an existing active link-down alarm for the port. An unknown
               // port or no active alarm returns false without changes.
               var linkPort = FindRelevantLinkPort(m_variableBindings);
               if (linkPort == null)
               {
                  return false;
               }
               var alarm = FindActiveLinkDownAlarmForPort(linkPort.PortId);
               if (alarm == null)
               {
                  return false;
               }

               alarm.Deactivate(TimestampUtc);
               return true;
            }
            case TrapId.LinkDown:
            {
               var linkPort = FindRelevantLinkPort(m_variableBindings);
               if (linkPort == null)
               {
                  return false;
               }
               // A second link-down for a port that already has an active alarm is ignored, so
               // there is at most one active link-down alarm per port from this path.
               if (FindActiveLinkDownAlarmForPort(linkPort.PortId) != null)
               {
                  return false;
               }
               if (ShouldCombineLinkAndFrntDownAlarms)
               {
                  // When merging, an active ring-down alarm that lists this port absorbs the port
                  // name instead of a new alarm being added. Nothing is added, so the result is
                  // false.
                  var frntRingDownAlarm = FindActiveRingDownAlarmBasedOnPortId(linkPort.PortId);
                  if (frntRingDownAlarm != null)
                  {
                     frntRingDownAlarm.UpdateWithLinkDownInformation(linkPort.Name.ToString());
                     return false;
                  }
               }

               m_alarmRepository.Add(new LinkDownAlarm(linkPort.PortId, TimestampUtc, PeerDevice.IPAddress, PeerDevice.Hostname, PeerDevice.Location, linkPort.Name.ToString()));

               return true;
            }
            case TrapId.FrntRingUp:
            {
               var alarm = FindActiveFrntRingDownAlarmForDevice();
               if (alarm == null)
               {
                  return false;
               }

               alarm.Deactivate(TimestampUtc);
               return true;
            }
            case TrapId.FrntRingDown:
            {
               // At most one active ring-down alarm per device address is opened. Further
               // ring-down traps are ignored until a ring-up clears it.
               if (FindActiveFrntRingDownAlarmForDevice() != null)
               {
                  return false;
               }
               if (ShouldCombineLinkAndFrntDownAlarms)
               {
                  // SingleOrDefault gives null when no binding carries that port and throws when
                  // more than one does. That exception is not caught in Process.
                  Vb port1 = m_variableBindings.SingleOrDefault(vb => s_frntv0Port1.IsRootOf(vb.Oid));
                  Vb port2 = m_variableBindings.SingleOrDefault(vb => s_frntv0Port2.IsRootOf(vb.Oid));

                  // Each binding value is matched against the device's port names. A trap naming
                  // two ports can yield ids for both, and a missing binding contributes nothing.
                  List<LldpPortId> possiblePortIds = new List<LldpPortId>()
                     .Concat(port1 != null ? FindAllPortIdsMatchingFrntPortName(PeerDevice, port1.Value.ToString()) : new List<LldpPortId>())
                     .Concat(port2 != null ? FindAllPortIdsMatchingFrntPortName(PeerDevice, port2.Value.ToString()) : new List<LldpPortId>())
                     .ToList();

                  var ringDownAlarm = new FrntRingDownAlarm(TimestampUtc, PeerDevice.IPAddress, PeerDevice.Hostname, PeerDevice.Location, possiblePortIds);
                  // Active link-down alarms on the matched ports are deleted, and their port names
                  // are folded into the new ring-down alarm, so that alarm replaces them.
                  foreach (LinkDownAlarm linkDownAlarm in FindActiveLinkDownAlarmsForPorts(possiblePortIds))
                  {
                     m_alarmRepository.Delete(linkDownAlarm);
                     ringDownAlarm.UpdateWithLinkDownInformation(linkDownAlarm.PortName);
                  }
                  m_alarmRepository.Add(ringDownAlarm);
               }
               else
               {
                  // Without merging, the ring-down alarm has no port ids.
                  // FindActiveRingDownAlarmBasedOnPortId can therefore never match it.
                  m_alarmRepository.Add(new FrntRingDownAlarm(TimestampUtc, PeerDevice.IPAddress, PeerDevice.Hostname, PeerDevice.Location, new LldpPortId[0]));
               }
               return true;
            }
            case TrapId.TemperatureHigh:
            case TrapId.TemperatureLow:
            {
               // The value must be an Integer32. A missing binding or another value type becomes
               // null through the as cast. More than one matching binding makes SingleOrDefault
               // throw before the try below.
               Integer32 temperature = m_variableBindings
                  .Where(vb => s_entPhySensorValue.IsRootOf(vb.Oid))
                  .Select(vb => vb.Value)
                  .SingleOrDefault() as Integer32;
               if (temperature == null)
               {
                  m_log.Error("We did not receive a valid temperature in the trap message");
                  return false;
               }
               // Failures while getting or evaluating the thresholds are logged, and the trap is
               // reported as not handled instead of propagating.
               try
               {
                  return HandleTemperatureTrap(temperature.Value);
               }
               catch (Exception ex)
               {
                  m_log.Error("HandleTemperatureTrap failed", ex);
                  return false;
               }
            }
            case TrapId.SnrMarginCrossed:
            {
               Integer32 snr = m_variableBindings
                                  .Where(v => s_snrValue.IsRootOf(v.Oid))
                                  .Select(v => v.Value)
                                  .SingleOrDefault() as Integer32;
               if (snr == null)
               {
                  m_log.Error("We did not receive a valid SNR in the trap message");
                  return false;
               }
               try
               {
                  return HandleSnrTrap(snr.Value);
               }
               catch (Exception ex)
               {
                  m_log.Error("HandleSNRTrap failed", ex);
                  return false;
               }
            }
            default:
               return false;
         }
      }

      private bool HandleSnrTrap(int snrValue)
      {
         // GetConfiguration may query the device over the CLI when its cached configuration has
         // expired.
         var evaluation = m_snrService.GetConfiguration(PeerDevice).Evaluate(snrValue);
         var alarm = FindActiveSnrAlarm();

         // An alarm in the same state as the evaluation is left alone and returns false. For
         // example, if the active alarm is Low and the reading evaluates High, the Low alarm is
         // deactivated with CancellingAlarmState High, a new High alarm is added, and the result
         // is true. A Normal evaluation clears any active alarm but still returns false.
         switch (evaluation)
         {
            case SnrEvaluation.High:
               if (alarm == null)
               {
                  m_alarmRepository.Add(new SnrAlarm(TimestampUtc, SnrState.High, PeerDevice.IPAddress, PeerDevice.Hostname, PeerDevice.Location));
                  return true;
               }
               else if (alarm.AlarmState == SnrState.Low)
               {
                  alarm.CancellingAlarmState = SnrEvaluation.High;
                  alarm.Deactivate(TimestampUtc);
                  m_alarmRepository.Add(new SnrAlarm(TimestampUtc, SnrState.High, PeerDevice.IPAddress, PeerDevice.Hostname, PeerDevice.Location));
                  return true;
               }
               return false;
            case SnrEvaluation.Low:
               if (alarm == null)
               {
                  m_alarmRepository.Add(new SnrAlarm(TimestampUtc, SnrState.Low, PeerDevice.IPAddress, PeerDevice.Hostname, PeerDevice.Location));
                  return true;
               }
               else if (alarm.AlarmState == SnrState.High)
               {
                  alarm.CancellingAlarmState = SnrEvaluation.Low;
                  alarm.Deactivate(TimestampUtc);
                  m_alarmRepository.Add(new SnrAlarm(TimestampUtc, SnrState.Low, PeerDevice.IPAddress, PeerDevice.Hostname, PeerDevice.Location));
                  return true;
               }
               return false;
            default:
               if (alarm != null)
               {
                  alarm.CancellingAlarmState = SnrEvaluation.Normal;
                  alarm.Deactivate(TimestampUtc);
               }
               return false;
         }
      }

      private bool HandleTemperatureTrap(int temperature)
      {
         // This follows the same rules as HandleSnrTrap, using the temperature service's
         // thresholds and TemperatureAlarm.
         var evaluation = m_temperatureService.GetConfiguration(PeerDevice).Evaluate(temperature);
         var alarm = FindActiveTemperatureAlarm();

         switch (evaluation)
         {
            case TemperatureEvaluation.High:
               if (alarm == null)
               {
                  m_alarmRepository.Add(new TemperatureAlarm(TimestampUtc, TemperatureState.High, 
                     PeerDevice.IPAddress, PeerDevice.Hostname, PeerDevice.Location));
                  return true;
               }
               else if (alarm.AlarmState == TemperatureState.Low)
               {
                  alarm.CancellingAlarmState = TemperatureEvaluation.High;
                  alarm.Deactivate(TimestampUtc);
                  m_alarmRepository.Add(new TemperatureAlarm(TimestampUtc, TemperatureState.High, 
                     PeerDevice.IPAddress, PeerDevice.Hostname, PeerDevice.Location));
                  return true;
               }
               return false;
            case TemperatureEvaluation.Low:
               if (alarm == null)
               {
                  m_alarmRepository.Add(new TemperatureAlarm(TimestampUtc, TemperatureState.Low,
                     PeerDevice.IPAddress, PeerDevice.Hostname, PeerDevice.Location));
                  return true;
               }
               else if (alarm.AlarmState == TemperatureState.High)
               {
                  alarm.CancellingAlarmState = TemperatureEvaluation.Low;
                  alarm.Deactivate(TimestampUtc);
                  m_alarmRepository.Add(new TemperatureAlarm(TimestampUtc, TemperatureState.Low,
                     PeerDevice.IPAddress, PeerDevice.Hostname, PeerDevice.Location));
                  return true;
               }
               return false;
            default:
               if (alarm != null)
               {
                  alarm.CancellingAlarmState = TemperatureEvaluation.Normal;
                  alarm.Deactivate(TimestampUtc);
               }
               return false;
         }
      }

      /// <summary>
      /// Every port of the device whose unqualified name equals the given name, ignoring case, is
      /// selected. The query runs only when it is enumerated.
      /// </summary>
      private IEnumerable<LldpPortId> FindAllPortIdsMatchingFrntPortName(IDevice device, string frntPortName)
      {
         // The cast throws if a port name is not a SingleTaldeVikPortName.
         return from p in device.Ports
                where IsPossiblyPortName((SingleTaldeVikPortName)p.Name, frntPortName)
                select p.PortId;
      }

      /// <summary>
      /// The match is made by port id, not device address. Only ring-down alarms built with a port
      /// list can be found this way.
      /// </summary>
      private FrntRingDownAlarm FindActiveRingDownAlarmBasedOnPortId(LldpPortId portId)
      {
         return m_alarmRepository.LastOrDefault<FrntRingDownAlarm>(a => a.IsActive 
               && a.PossiblePortIds.Any(p => Equals(p, portId)));
      }

      private bool IsPossiblyPortName(SingleTaldeVikPortName portName, string frntPortName)
      {
         // Only the unqualified port names are compared.
         return string.Equals(portName.UnqualifiedName, frntPortName, StringComparison.OrdinalIgnoreCase);
      }

      /// <summary>
      /// The match is made by the device's IP address, with Equals, regardless of which ports the
      /// alarm lists.
      /// </summary>
      private FrntRingDownAlarm FindActiveFrntRingDownAlarmForDevice()
      {
         return m_alarmRepository
               .LastOrDefault<FrntRingDownAlarm>(a => a.IsActive && a.DeviceAddress.Equals(PeerDevice.IPAddress));
      }

      /// <summary>
      /// The lookup is lazy and runs one repository search per port. Ports without an active
      /// link-down alarm are skipped.
      /// </summary>
      private IEnumerable<LinkDownAlarm> FindActiveLinkDownAlarmsForPorts(IEnumerable<LldpPortId> portIds)
      {
         return portIds.Select(FindActiveLinkDownAlarmForPort)
                       .Where(linkDownAlarm => linkDownAlarm != null);
      }

      private TemperatureAlarm FindActiveTemperatureAlarm()
      {
         return m_alarmRepository.LastOrDefault<TemperatureAlarm>(a => a.IsActive && a.DeviceAddress.Equals(PeerDevice.IPAddress));
      }

      private SnrAlarm FindActiveSnrAlarm()
      {
         return m_alarmRepository.LastOrDefault<SnrAlarm>(a => a.IsActive && a.DeviceAddress.Equals(PeerDevice.IPAddress));
      }

      /// <summary>
      /// The match is made only by port id. The same LldpPortId on different devices matches the
      /// same alarm.
      /// </summary>
      private LinkDownAlarm FindActiveLinkDownAlarmForPort(LldpPortId portId)
      {
         return m_alarmRepository.LastOrDefault<LinkDownAlarm>(a => a.IsActive && a.PortId.Equals(portId));
      }

      /// <summary>
      /// For example, a binding whose OID is the interface-status root followed by 7 gives index 7,
      /// which is mapped to the device port whose TaldeVikInterfaceIndex is 7. The result is null
      /// when there is no such binding or the index matches no port.
      /// </summary>
      private IPort FindRelevantLinkPort(IEnumerable<Vb> variableBindings)
      {
         // first find the interface indices of those ports whose oper status has just changed
         IEnumerable<uint> firstInterfaceIndices = from vb in variableBindings
                                                   where s_ifOperStatusOid.IsRootOf(vb.Oid)
                                                   select vb.Oid[vb.Oid.Length - 1];

         // now convert these interface indices to actual port objects
         return firstInterfaceIndices.Select(
            interfaceIndex => PeerDevice.Ports.FirstOrDefault(p => p.TaldeVikInterfaceIndex == (long)interfaceIndex)).FirstOrDefault();
      }

      /// <summary>
      /// The base lines come first, followed by the trap's own lines.
      /// </summary>
      public override IEnumerable<string> TextualRepresentation => base.TextualRepresentation.Concat(InternalTextualRepresentation);

      private IEnumerable<string> InternalTextualRepresentation
      {
         get
         {
            // The output is the trap id and trap OID, then one OID line and one value line for
            // each binding. A null value is written as "<null value>" so the pairs stay aligned.
            yield return $"SNMP Trap {m_trapId}";
            yield return m_trapOid.ToString();

            foreach (Vb varBind in m_variableBindings)
            {
               yield return varBind.Oid.ToString();
               yield return varBind.Value?.ToString() ?? "<null value>";
            }
         }
      }
   }
}
