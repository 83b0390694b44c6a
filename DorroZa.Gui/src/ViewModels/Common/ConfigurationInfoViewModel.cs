/*
 * Read-only view of one stored configuration for a device, exposing its file, its label and a
 * changed flag fixed at construction.
 */
using System;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Common
{
    public class ConfigurationInfoViewModel
    {
        private readonly IKnownDeviceNode m_networkNode;

        public ConfigurationInfoViewModel(
            IKnownDeviceNode networkNode,
            ConfigurationInfo model,
            bool changed)
        {
            if (model == null) throw new ArgumentNullException("model");

            m_networkNode = networkNode;
            Model = model;
            Changed = changed;
        }

        public string File
        {
            get { return Model.File; }
        }

        public string Label
        {
            get { return Model.Label; }
        }

        public bool Changed { get; }

        public bool IsBaseline
        {
            // True only when the node's backup baseline is set and equals this label, so a null
            // baseline never matches.
            get { return m_networkNode.Baseline.BackupBaseline != null && m_networkNode.Baseline.BackupBaseline == Label; }
        }

        public ConfigurationInfo Model { get; }

    }
}
