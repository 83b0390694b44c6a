/*
 * Models one column of the device-import grid: the header text taken from the CSV file, the list
 * of device properties it can be mapped to, and the property the user picked. Picking a non-empty
 * property clears that same property from every other column in ParentCollection, so each real
 * property is mapped by at most one column. After each change it calls back into the owning dialog
 * to reclassify every record. ParentCollection and AvailableDeviceProperties must be set before a
 * selection change reaches the setter, since the duplicate check reads both.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.Gui.ViewModels.Dialogs.DeviceImport
{
    public class Column : WeViewModelBase
    {
        /// <summary>
        /// Owning dialog, called after every effective selection change so that cell validity is
        /// recomputed against the new mapping.
        /// </summary>
        private readonly DialogViewModel m_deviceImportViewModel;
        private DevicePropertyViewModel m_selectedDeviceProperty;
        private string m_headerFromCsvFile;
        private DevicePropertyViewModel[] m_availableDeviceProperties;
        private IList<Column> m_parentCollection;

        public Column(DialogViewModel deviceImportViewModel, DevicePropertyViewModel selectedDeviceProperty)
        {
            m_deviceImportViewModel = deviceImportViewModel;
            m_selectedDeviceProperty = selectedDeviceProperty;
        }

        public string HeaderFromCsvFile
        {
            set
            {
                if (string.Equals(m_headerFromCsvFile, value, StringComparison.Ordinal)) return;
                m_headerFromCsvFile = value;
                RaisePropertyChanged(nameof(HeaderFromCsvFile));
            }
            get { return m_headerFromCsvFile; }
        }

        public DevicePropertyViewModel[] AvailableDeviceProperties
        {
            set
            {
                if (Equals(m_availableDeviceProperties, value)) return;
                m_availableDeviceProperties = value;
                RaisePropertyChanged(nameof(AvailableDeviceProperties));
            }
            get { return m_availableDeviceProperties; }
        }

        public DevicePropertyViewModel SelectedDeviceProperty
        {
            set
            {
                // DevicePropertyViewModel does not override Equals, so this is a reference check;
                // the next check compares the underlying Property value.
                if (Equals(m_selectedDeviceProperty, value)) return;
                // Runs on the first assignment, or when the underlying property really changes; a
                // different wrapper for the same property is ignored.
                if (m_selectedDeviceProperty == null || value.Property != m_selectedDeviceProperty.Property)
                {
                    // Example: column A maps IP Address and column B is then set to IP Address, so
                    // A is reset to the empty entry. That nested set takes this path too and
                    // triggers its own reclassification. Single needs exactly one empty entry in
                    // AvailableDeviceProperties.
                    if (value.Property != DeviceProperty.Null)
                        // remove duplicate selections
                        foreach (Column c in ParentCollection.Where(ca => !ReferenceEquals(this, ca) && ca.SelectedDeviceProperty.Property != DeviceProperty.Null))
                            if (value.Property == c.SelectedDeviceProperty.Property)
                                c.SelectedDeviceProperty = AvailableDeviceProperties.Single(dp => dp.Property == DeviceProperty.Null);
                    m_selectedDeviceProperty = value;
                    RaisePropertyChanged(nameof(SelectedDeviceProperty));
                    m_deviceImportViewModel.ClassifyRecords();
                }
            }
            get { return m_selectedDeviceProperty; }
        }

        public IList<Column> ParentCollection
        {
            set
            {
                if (Equals(m_parentCollection, value)) return;
                m_parentCollection = value;
                RaisePropertyChanged(nameof(ParentCollection));
            }
            get { return m_parentCollection; }
        }

    }
}
