/*
 * Replaces a vendor device with a new one through the backup service, using the given
 * configuration, and then tries to find the new node's IP address. DoPrepare builds a device
 * reference for the new node and clears both nodes' status text. DoExecute requests the
 * replacement and, on success, scans the original node's network for the new device. DoApply
 * writes the outcome to the new node, with Result and NewIpAddress carrying the state from
 * DoExecute to DoApply.
 */
using System;
using System.Linq;
using System.Net;
using log4net;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Backup;

namespace DorroZa.Commands
{
    public class ReplaceCommand : NonCancellableCommand
    {
        private readonly IVendorDeviceNode m_originalNode;
        private readonly IVendorDeviceNode m_newNode;
        private readonly IService m_backup;
        private readonly ILog m_log;
        private IDeviceReference m_deviceReference;
        private readonly ConfigurationInfo m_config;
        private readonly IDeviceScanner m_deviceScanner;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        public ReplaceCommand(IVendorDeviceNode originalNode, IVendorDeviceNode newNode, ConfigurationInfo config, IService backup, ILog log, IDeviceScanner deviceScanner, IDeviceReferenceFactory deviceReferenceFactory)
        {
            if (originalNode == null)
            {
                throw new ArgumentNullException("originalNode");
            }

            if (newNode == null)
            {
                throw new ArgumentNullException("newNode");
            }
   
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            if (backup == null)
            {
                throw new ArgumentNullException("backup");
            }
        
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            if (deviceScanner == null)
            {
                throw new ArgumentNullException("deviceScanner");
            }

            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException("deviceReferenceFactory");
            }

            m_originalNode = originalNode;
            m_newNode = newNode;
            m_config = config;
            m_backup = backup;
            m_log = log;
            m_deviceScanner = deviceScanner;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        private ResultCodes Result { get; set; }
        private IPAddress NewIpAddress { get; set; }

        protected override void DoPrepare()
        {
            m_deviceReference = m_deviceReferenceFactory.Create(m_newNode);

            m_originalNode.OperationStatus = "";
            m_newNode.OperationStatus = "";
        }

        protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            commandStatusReporter.ReportProgress(-1, "Replacing device");

            // The replacement targets the new node's reference; the original node only supplies
            // the network that is scanned afterwards.
            Result = m_backup.Replace(m_deviceReference, m_config);

            if (Result == ResultCodes.Success)
            {
                NewIpAddress = DetermineNewIp();
            }
        }

        protected override void DoApply()
        {
            // Only Success and Failed are handled. For any other result code, the statuses cleared
            // in DoPrepare stay empty and nothing is logged.
            switch (Result)
            {
                case ResultCodes.Success:
                    if (NewIpAddress != null)
                    {
                        m_newNode.IPAddress = NewIpAddress;
                        m_newNode.OperationStatus = "Replace complete";
                    }
                    else
                    {
                        m_newNode.OperationStatus = "Replace complete. Could not determine new IP for replaced device.";
                    }

                    break;
                case ResultCodes.Failed:
                    m_newNode.OperationStatus = "Replace request failed";
                    m_log.Error("Replace request failed");
                    break;
            }
        }

        private IPAddress DetermineNewIp()
        {
            // Unless both the scanned network and its mask are set, the lookup is skipped and null
            // is returned, which DoApply reports as a completed replace without a new IP.
            if (m_originalNode.ScannedNetwork is null || m_originalNode.ScannedNetworkMask is null)
            {
                return null;
            }

            var ipconfigScanedDevices = m_deviceScanner.IpConfigScan(m_originalNode.ScannedNetwork);

            // Scanned devices are matched on LLDP chassis ID against the new node's reference. A
            // null scan result or no match gives null. More than one match makes SingleOrDefault
            // throw InvalidOperationException, which propagates out of DoExecute.
            return ipconfigScanedDevices?.Where(device => device.LldpChassisId.Equals(m_deviceReference.ChassisId))
                .Select(device => device.IP).SingleOrDefault();

        }
    }
}
