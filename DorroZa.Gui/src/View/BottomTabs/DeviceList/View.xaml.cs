/*
 * Keeps Selection tags on device nodes in step with the device list, and can ask the map to pan to
 * a device when exactly one is selected. AutoPanOnClick is a dependency property seeded from app
 * settings at construction and written back to them when it later changes. Tags and panning follow
 * a selection change only while a mouse button is held down in the list, as tracked by the preview
 * mouse handlers. Keyboard and programmatic selection changes therefore leave tags untouched. Pan
 * requests go out through the messenger as PanToNodeRequestMsg.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Practices.ServiceLocation;
using DorroZa.ApplicationServices.Tagging;
using DorroZa.DataAccess.Settings;
using DorroZa.Gui.Messages;
using DorroZa.Gui.ViewModels.BottomTabs.DeviceList;
using DorroZa.Common;

namespace DorroZa.Gui.View.BottomTabs.DeviceList
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View
         {
        #region AttachedDependencyProperties

        /// <summary>
        /// True only while the constructor loads the setting, so the change callback does not write
        /// that same value straight back.
        /// </summary>
        private readonly bool m_initializing;
        /// <summary>
        /// Set on preview mouse down and cleared on preview mouse up.
        /// </summary>
        private bool m_mouseEventOriginatesFromListView;
        /// <summary>
        /// Defaults to false; the callback forwards each change to the owning View instance.
        /// </summary>
        public static readonly DependencyProperty AutoPanOnClickProperty =
            DependencyProperty.Register("AutoPanOnClick", typeof (bool), typeof (View),
                                        new PropertyMetadata(false,
                                                             (o, args) =>
                                                             ((View) o).AutoPanOnClickChanged(args)));

        #endregion

        public View()
        {
            InitializeComponent();

            // Skipped in the designer or when no service locator is configured, leaving the
            // default of false.
            if (ServiceLocator.IsLocationProviderSet && !ViewModelBase.IsInDesignModeStatic)
            {
                m_initializing = true;
                try
                {
                    AutoPanOnClick = ServiceLocator.Current.GetInstance<IAppSettings>().PanOnNodeListClick;
                }
                finally
                {
                    // Reset in finally so later changes are saved even if reading the setting
                    // throws.
                    m_initializing = false;
                }
            }
        }

        private void AutoPanOnClickChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_initializing)
                return;
            ServiceLocator.Current.GetInstance<IAppSettings>().PanOnNodeListClick = (bool) args.NewValue;
            // With null args no tags change, so switching auto-pan on immediately pans to a single
            // existing selection, while switching it off sends nothing.
            PossiblyPanToSingleSelectedDevice(null);
        }

        public bool AutoPanOnClick
        {
            get { return (bool) GetValue(AutoPanOnClickProperty); }
            set { SetValue(AutoPanOnClickProperty, value); }
        }

        private void OnDeviceListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_mouseEventOriginatesFromListView)
                PossiblyPanToSingleSelectedDevice(e);
        }

        private void PossiblyPanToSingleSelectedDevice(SelectionChangedEventArgs e)
        {
            // e is null when called from the property change, not from a selection change.
            if (e != null)
            {
                e.RemovedItems.OfType<IDeviceViewModel>()
                 .ForEach(vm => vm.NodeModel.GetAttachedObject<ITagHolder>().RemoveTag(CommonTags.Selection));
                e.AddedItems.OfType<IDeviceViewModel>()
                 .ForEach(vm => vm.NodeModel.GetAttachedObject<ITagHolder>().AddTag(CommonTags.Selection));
            }

            // Pans only when auto-pan is on and ExactlyOne holds for the list's selected items;
            // the item is then cast to IDeviceViewModel.
            if (AutoPanOnClick && NodeListListView.SelectedItems.ExactlyOne())
            {
                var vm = (IDeviceViewModel)NodeListListView.SelectedItems[0];
                ServiceLocator.Current.GetInstance<IMessenger>().Send(new PanToNodeRequestMsg(vm.NodeModel));
            }
        }

        private void OnPreviewListViewMouseUp(object sender, MouseButtonEventArgs e)
        {
            m_mouseEventOriginatesFromListView = false;
        }

        private void OnPreviewListViewMouseDown(object sender, MouseButtonEventArgs e)
        {
            m_mouseEventOriginatesFromListView = true;
        }
    }
}
