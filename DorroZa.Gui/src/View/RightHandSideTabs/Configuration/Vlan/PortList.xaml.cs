/*
 * Offers two port projection modes through PortProjections and keeps the chosen one in app
 * settings. The constructor reads the stored mode from IAppSettings via the service locator, picks
 * a fallback when the value is absent or unreadable, and assigns SelectedPortProjection. That
 * assignment fires the property's change callback, which writes the mode back to the same setting.
 * The three command properties are bindable slots filled by whatever hosts the control.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.ServiceLocation;
using DorroZa.DataAccess.Settings;

namespace DorroZa.Gui.View.RightHandSideTabs.Configuration.Vlan
{
    /// <summary>
    /// Interaction logic for PortList.xaml
    /// </summary>
    public partial class PortList : UserControl
    {
        public IEnumerable<PortProjectModeInformation> PortProjections => s_portProjectModeInformation;

        public PortProjectModeInformation SelectedPortProjection
        {
            get { return (PortProjectModeInformation)GetValue(SelectedPortProjectionProperty); }
            set { SetValue(SelectedPortProjectionProperty, value); }
        }

        public ICommand AddDeviceCommand
        {
            get { return (ICommand)GetValue(AddDeviceCommandProperty); }
            set { SetValue(AddDeviceCommandProperty, value); }
        }

        public ICommand RemoveDeviceCommand
        {
            get { return (ICommand)GetValue(RemoveDeviceCommandProperty); }
            set { SetValue(RemoveDeviceCommandProperty, value); }
        }

        public ICommand ResolveConflictsCommand
        {
            get { return (ICommand)GetValue(ResolveConflictsCommandProperty); }
            set { SetValue(ResolveConflictsCommandProperty, value); }
        }

        public PortList()
        {

            InitializeComponent();

            // A null setting becomes PerType, while a non-null string that fails to parse, such as
            // "Foo", falls back to PerTypeAndSlot.
            if (!System.Enum.TryParse(ServiceLocator.Current.GetInstance<IAppSettings>().VlanPortProjectionMode ?? PortProjectionMode.PerType.ToString(), out PortProjectionMode selectedProjection))
                selectedProjection = PortProjectionMode.PerTypeAndSlot;
            // Single needs the mode to appear exactly once in the static table and throws
            // otherwise; moving from the null default also fires SelectedPortProjectionChanged.
            SelectedPortProjection = s_portProjectModeInformation.Single(i => i.Mode == selectedProjection);
        }

        public static readonly DependencyProperty AddDeviceCommandProperty =
            DependencyProperty.Register("AddDeviceCommand", typeof(ICommand), typeof(PortList), new PropertyMetadata(null));

        public static readonly DependencyProperty RemoveDeviceCommandProperty =
            DependencyProperty.Register("RemoveDeviceCommand", typeof(ICommand), typeof(PortList), new PropertyMetadata(null));

        public static readonly DependencyProperty ResolveConflictsCommandProperty =
            DependencyProperty.Register("ResolveConflictsCommand", typeof(ICommand), typeof(PortList), new PropertyMetadata(null));

        /// <summary>
        /// The callback runs on each new value, including selections made through bindings, and
        /// dereferences it, so it expects a non-null entry.
        /// </summary>
        public static readonly DependencyProperty SelectedPortProjectionProperty =
            DependencyProperty.Register(
                "SelectedPortProjection",
                typeof(PortProjectModeInformation),
                typeof(PortList),
                new PropertyMetadata(null, (o, args) => ((PortList)o).SelectedPortProjectionChanged((PortProjectModeInformation)args.NewValue)));

        private void SelectedPortProjectionChanged(PortProjectModeInformation modeInformation)
        {
            ServiceLocator.Current.GetInstance<IAppSettings>().VlanPortProjectionMode = modeInformation.Mode.ToString();
        }

        /// <summary>
        /// Static, so every PortList shares these two instances; each Label string is the text
        /// paired with its mode.
        /// </summary>
        private static readonly IList<PortProjectModeInformation> s_portProjectModeInformation = new[]
        {
            new PortProjectModeInformation { Mode = PortProjectionMode.PerType, Label = "type" },
            new PortProjectModeInformation { Mode = PortProjectionMode.PerTypeAndSlot, Label = "type and slot" },
        };

        /// <summary>
        /// Has no Equals override, so instances match only by reference, as the shared table
        /// entries do.
        /// </summary>
        public class PortProjectModeInformation
        {
            public PortProjectionMode Mode { get; set; }

            public string Label { get; set; }
        }
    }
}
