/*
 * Copies a device's address, identity, credentials and firmware details into a read-only
 * IDeviceReference, which SnrService hands to the CLI interpreter. Every value is read from the
 * IDevice once, in the constructor, and never changes afterwards.
 */
using System;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Services;

namespace DorroZa.ApplicationServices.Alarms.Thresholds
{
   public class DeviceReference : IDeviceReference
   {
      public DeviceReference(IDevice device)
      {
         // A null device is rejected before any property is read, so a half-built reference cannot
         // exist.
         if (device == null)
         {
            throw new ArgumentNullException(nameof(device));
         }

         Id = device.Id;
         IpAddress = device.IPAddress;
         // Netmask, Architecture, Platform and Product are not taken from the device and stay
         // null. BackupDirectory is set to an empty string instead.
         Netmask = null;
         ChassisId = device.ChassisId;
         AdminPassword = device.AdminPassword;
         SnmpReadCommunity = device.SnmpReadCommunity;
         FirmwareVersion = device.FirmwareVersion;
         Hostname = device.Hostname;
         Location = device.Location;
         Family = device.Family;
         Model = device.Model;
         Architecture = null;
         Platform = null;
         Product = null;
         BackupDirectory = "";
      }

      public Guid Id { get; }
      public System.Net.IPAddress IpAddress { get; }
      public System.Net.IPAddress Netmask { get; }
      public LldpChassisId ChassisId { get; }
      public string AdminPassword { get; }
      public string SnmpReadCommunity { get; }
      public DorroZa.Common.Version FirmwareVersion { get; }
      public string Hostname { get; }
      public string Location { get; }
      public string Family { get; }
      public string Model { get; }
      public string BackupDirectory { get; }
      public string Architecture { get; }
      public string Platform { get; }
      public string Product { get; }
   }
}
