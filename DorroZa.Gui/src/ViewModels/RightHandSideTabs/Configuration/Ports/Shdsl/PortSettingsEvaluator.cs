/*
 * Checks each pair of connected SHDSL ports among the given devices for mismatched settings.
 * Connections are resolved through the physical network of the currently open project, matching
 * devices by chassis ID and ports by name. For each pair it returns a single PortPairIssues
 * listing every mismatch found. Pairs without mismatches, and ports whose peer is not among the
 * given devices, produce nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using DorroZa.ApplicationServices;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public class PortSettingsEvaluator : IPortSettingsEvaluator
    {
        [NotNull]
        private readonly IGlobalState m_globalState;

        public PortSettingsEvaluator([NotNull] IGlobalState globalState)
        {
            if (globalState == null)
                throw new ArgumentNullException("globalState");

            m_globalState = globalState;
        }

        [NotNull]
        [ItemNotNull]
        public IEnumerable<PortPairIssues> Evaluate([NotNull] [ItemNotNull] IEnumerable<IDeviceViewModel> devices)
        {
            var issues = new List<PortPairIssues>();
            // The list is materialized once, so the input is enumerated a single time and
            // FindConnectedPort can search it.
            var devicesCopy = devices.ToList();

            foreach (var device in devicesCopy)
            foreach (var port in device.Ports.Where(p => !issues.Any(i => p == i.Port1 || p == i.Port2)))
            {
                var otherPort = FindConnectedPort(devicesCopy, port);
                if (otherPort == null)
                    continue;

                var problem = DetermineIfThereAreIssues(port, otherPort);
                if (problem != null)
                    issues.Add(problem);
            }

            return issues;
        }

        [CanBeNull]
        private IPortViewModel FindConnectedPort([NotNull] [ItemNotNull] List<IDeviceViewModel> devicesCopy, [NotNull] IPortViewModel port)
        {
            // SingleOrDefault throws if two network nodes share a chassis ID.
            var deviceNode = m_globalState
                .CurrentlyOpenProject
                .PhysicalNetwork
                .Nodes
                .OfType<Models.PhysicalNetwork.IVendorDeviceNode>()
                .SingleOrDefault(v => v.ChassisId == port.Device.OriginalNode.ChassisId);
            if (deviceNode == null)
                return null;

            // Single throws if the network node has no port with this name.
            var portModel = deviceNode.Ports.Single(p => Equals(p.Name, port.PortName));
            // Assumes a port takes part in at most one connection. SingleOrDefault throws on more.
            var connection = deviceNode.PortConnections.SingleOrDefault(c => c.SourcePort == portModel || c.TargetPort == portModel);
            if (connection == null)
                return null;

            var otherPort = connection.OtherPort(portModel);
            var otherDevice = otherPort.Device;
            var otherDeviceNode = m_globalState
                .CurrentlyOpenProject
                .PhysicalNetwork
                .Nodes
                .OfType<Models.PhysicalNetwork.IVendorDeviceNode>()
                .SingleOrDefault(v => v.ChassisId == otherDevice.ChassisId);
            if (otherDeviceNode == null)
                return null;

            var otherDeviceViewModel = devicesCopy.SingleOrDefault(d => d.OriginalNode.ChassisId == otherDeviceNode.ChassisId);
            // Returns null when the peer device was not among the evaluated devices.
            return otherDeviceViewModel?.Ports.Single(p => Equals(p.PortName, otherPort.Name));
        }

        [CanBeNull]
        private PortPairIssues DetermineIfThereAreIssues([NotNull] IPortViewModel port, [NotNull] IPortViewModel otherPort)
        {
            PortPairIssues problem = null;

            // Connected ends with equal roles are reported.
            if (port.Role.Equals(otherPort.Role))
                problem = AddIssue(problem, port, otherPort, "Should not have the same role.");
            // The underlying enum values are compared, so two different threshold instances with
            // the same setting do not count as a mismatch.
            if (port.GhsThreshold.Configuration != otherPort.GhsThreshold.Configuration)
                problem = AddIssue(problem, port, otherPort, "Should not have different 'G.HS Threshold' settings.");
            if (port.LowJitter != otherPort.LowJitter)
                problem = AddIssue(problem, port, otherPort, "Should not have different 'Low Jitter' settings.");
            if (port.Emf != otherPort.Emf)
                problem = AddIssue(problem, port, otherPort, "Should not have different 'EMF' settings.");
            return problem;
        }

        [NotNull]
        private PortPairIssues AddIssue([CanBeNull] PortPairIssues issues, [NotNull] IPortViewModel port1, [NotNull] IPortViewModel port2,
            [NotNull] string warningMessage)
        {
            // The result is created only on the first mismatch, so a clean pair stays null and is
            // not added. Messages accumulate in the order of the checks.
            if (issues == null)
                issues = new PortPairIssues(port1, port2);
            issues.Messages.Add(warningMessage);
            return issues;
        }
    }
}
