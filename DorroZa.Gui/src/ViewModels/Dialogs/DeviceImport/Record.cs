/*
 * Holds one grid cell: its trimmed text, the column it sits in, and the device properties its text
 * could represent. IsValid asks whether the column's chosen property is among them. The Column and
 * Classification setters raise an IsValid change, so reassigning either from ClassifyRecords
 * refreshes validity in the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.Gui.ViewModels.Dialogs.DeviceImport
{
    public class Record : WeViewModelBase
    {
        private Column m_column;
        private string m_text;
        private IList<DeviceProperty> m_classification;

        public Record()
        {
            // Starts with an empty classification, which makes IsValid false until ClassifyRecords
            // runs.
            Classification = new List<DeviceProperty>();
        }

        public Column Column
        {
            set
            {
                if (Equals(m_column, value)) return;
                m_column = value;
                RaisePropertyChanged(nameof(IsValid));
                RaisePropertyChanged(nameof(Column));
                RaisePropertyChanged(() => Text);
            }
            get { return m_column; }
        }

        public string Text
        {
            get
            {
                // Empty cells display as "No data"; this getter is also what classification and
                // device mapping read.
                if (m_text == "") return "No data";
                return m_text;
            }
            set
            {
                if (string.Equals(m_text, value, StringComparison.Ordinal)) return;
                m_text = value;
                RaisePropertyChanged(nameof(Text));
            }
        }

        public IList<DeviceProperty> Classification
        {
            set
            {
                if (Equals(m_classification, value)) return;
                m_classification = value;
                RaisePropertyChanged(nameof(IsValid));
                RaisePropertyChanged(nameof(Classification));
            }
            get { return m_classification; }
        }

        public bool IsValid
        {
            // Needs Column to be set. Example: a cell classified as an IP address while its column
            // maps MAC Address gives false.
            get { return Classification.Any(c => m_column.SelectedDeviceProperty.Property == c); }
        }
    }
}
