/*
 * Flashes the main window whenever the view model currently bound as DataContext raises
 * NewAlarmReceived. On each DataContext change the handler is moved from the old view model to the
 * new one, so only the current one stays hooked. In design mode nothing is wired.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.Common;
using DorroZa.Gui.Messages;
using DorroZa.Gui.ViewModels.BottomTabs.AlarmList;

namespace DorroZa.Gui.View.BottomTabs.AlarmList
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : UserControl
                                 
    {
        public View()
        {
            InitializeComponent();

            if (!ViewModelBase.IsInDesignModeStatic)
            {
                DataContextChanged += OnDataContextChanged;
                // Hooks a DataContext that is already present, since DataContextChanged reports
                // only later changes.
                HookupNewAlaramEvent(null, DataContext as IViewModel);
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            HookupNewAlaramEvent(e.OldValue as IViewModel, e.NewValue as IViewModel);
        }

        private void HookupNewAlaramEvent(IViewModel oldViewModel, IViewModel newViewModel)
        {
            if (oldViewModel != null)
                oldViewModel.NewAlarmReceived -= OnNewAlarmReceived;
            if (newViewModel != null)
                newViewModel.NewAlarmReceived += OnNewAlarmReceived;
        }

        private void OnNewAlarmReceived()
        {
            // No flash happens while there is no main window instance.
            if (MainWindow.Instance == null)
                return;
            
            MainWindow.Instance.FlashWindow(3);
        }
    }
}
