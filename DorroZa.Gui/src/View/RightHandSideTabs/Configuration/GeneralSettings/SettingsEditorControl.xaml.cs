/*
 * Code-behind for a settings editor. It exposes an editor scope, the template selector for setting
 * editors, and commands that reorder or remove devices in the scope's Devices list. The selector
 * is built once in the constructor from the EnumComboTemplateSelector resource, so that resource
 * must be reachable after InitializeComponent. Each command getter returns a new RelayCommand that
 * pairs a Do method with its Can method. The Do methods assume their Can check passed, and they
 * find their target through each device's IsSelected flag.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings;

namespace DorroZa.Gui.View.RightHandSideTabs.Configuration.GeneralSettings
{
    public partial class SettingsEditorControl
    {
        /// <summary>
        /// Defaults to null; every Can method checks for null before touching Devices.
        /// </summary>
        public static readonly DependencyProperty EditorScopeProperty =
            DependencyProperty.Register(
                "EditorScope",
                typeof (ISettingsEditorScope),
                typeof (SettingsEditorControl),
                new PropertyMetadata(null));

        private readonly EditorSelector m_editorSelector;

        public SettingsEditorControl()
        {
            InitializeComponent();

            // FindResource throws if the key is missing, and the cast throws if the resource has
            // another type.
            m_editorSelector =
                new EditorSelector((ComboBoxItemTemplateSelector)
                    FindResource("EnumComboTemplateSelector"));
        }

        public ISettingsEditorScope EditorScope
        {
            get
            {
                return (ISettingsEditorScope) GetValue(EditorScopeProperty);
            }
            set
            {
                SetValue(EditorScopeProperty, value);
            }
        }

        public DataTemplateSelector EditorSelector
        {
            get { return m_editorSelector; }
        }

        public ICommand MoveUp
        {
            get { return new RelayCommand(DoMoveUp, CanMoveUp); }
        }

        private void DoMoveUp()
        {
            // Depends on CanMoveUp having ensured exactly one selected device that is not first;
            // at index 0 the insert position below would be -1.
            var index =
                EditorScope
                    .Devices
                    .IndexOf(
                        EditorScope.Devices.First(
                            (d) => d.IsSelected));

            var device = EditorScope.Devices[index];

            // Removing and then inserting at index - 1 puts the device before its former
            // predecessor; for example, a device at index 3 moves to index 2.
            EditorScope.Devices.Remove(device);
            EditorScope.Devices.Insert(index - 1, device);
        }

        private bool CanMoveUp()
        {
            // Disabled unless exactly one device is selected, because the move logic handles a
            // single device.
            if (EditorScope == null || EditorScope.Devices.Count(d => d.IsSelected) != 1)
                return false;

            return
                EditorScope
                    .Devices
                    .IndexOf(
                        EditorScope.Devices.First(
                            (d) => d.IsSelected)
                            ) != 0;
        }

        public ICommand MoveDown
        {
            get { return new RelayCommand(DoMoveDown, CanMoveDown); }
        }

        private void DoMoveDown()
        {
            var index =
                EditorScope
                    .Devices
                    .IndexOf(
                        EditorScope.Devices.First(
                            (d) => d.IsSelected));

            var device = EditorScope.Devices[index];

            // After the removal the list is one shorter, so inserting at index + 1 places the
            // device just after its former successor. In a list a,b,c,d,e, moving c from index 2
            // gives a,b,d,c,e.
            EditorScope.Devices.Remove(device);
            EditorScope.Devices.Insert(index + 1, device);
        }

        private bool CanMoveDown()
        {
            if (EditorScope == null || EditorScope.Devices.Count(d => d.IsSelected) != 1)
                return false;

            // The last device cannot move down; otherwise the insert position would be beyond the
            // end of the shortened list.
            return EditorScope
                .Devices
                .IndexOf(
                    EditorScope.Devices.First(
                        (d) => d.IsSelected)) != EditorScope.Devices.Count - 1;
        }

        public ICommand RemoveDevice
        {
            get { return new RelayCommand(DoRemoveDevice, CanRemoveDevice); }
        }

        private void DoRemoveDevice()
        {
            // ToList snapshots the selection first, so the collection is not changed while its own
            // enumeration is running.
            foreach (var device in EditorScope.Devices.Where(d => d.IsSelected).ToList())
            {
                EditorScope.Devices.Remove(device);
            }
        }

        private bool CanRemoveDevice()
        {
            // Unlike the move commands, this one accepts any number of selected devices.
            return EditorScope != null && EditorScope.Devices.Any(d => d.IsSelected);
        }
    }
}
