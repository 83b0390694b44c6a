using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.Practices.ServiceLocation;
using VendorBranding;
using DorroZa.DataAccess.Settings;
using DorroZa.Gui.View;
using DorroZa.Gui.ViewModels;

namespace DorroZa.Gui.Controls
{
    public partial class DockedTabItem : TabItem
    {
        public static readonly DependencyProperty UndockButtonVisibilityProperty =
            DependencyProperty.Register("UndockButtonVisibility", typeof(Visibility), typeof(DockedTabItem),
                new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty FlashHeaderProperty =
            DependencyProperty.Register("FlashHeader", typeof(bool), typeof(DockedTabItem),
                new PropertyMetadata(false));

        public static readonly DependencyProperty FlashControllerProperty =
            DependencyProperty.Register("FlashController", typeof(IDockTabItemFlashController), typeof(DockedTabItem),
                new PropertyMetadata(null, (o, args) => ((DockedTabItem)o).OnFlashControllerChanged(
                    (IDockTabItemFlashController)args.OldValue, (IDockTabItemFlashController)args.NewValue)));


        private System.Windows.Controls.Button m_undockButton;
        private System.Windows.Controls.Image m_undockImage;

        public DockedTabItem()
        {
            InitializeComponent();

            GotFocus += OnGotFocus;
            Loaded += OnLoaded;
            this.IsVisibleChanged += OnIsVisibleChanged;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            //this persists detached state from one invocation to the next
            if (this.WindowSetting != null) //if not saving settings by windowSettingsId can still be permanently detached
            {
                // Restore detachment only on the first load in the session; later loads mean the
                // tab was docked back, so the detached flag is cleared.
                if (this.WindowSetting.IsHandledOnce == false)
                {
                    //this tab has not yet been loaded once
                    this.WindowSetting.IsHandledOnce = true;
                    //if this panel used to be detached in the last invocation...
                    if (this.WindowSetting.IsDetached)
                    {
                        //...detach this panel in this invocation
                        this.Detach();
                    }
                }
                else
                {
                    this.WindowSetting.IsDetached = false;
                }
            }
        }

        private void OnGotFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            FlashHeader = false;
        }

        public Visibility UndockButtonVisibility
        {
            get { return (Visibility) GetValue(UndockButtonVisibilityProperty); }
            set { SetValue(UndockButtonVisibilityProperty, value); }
        }

        // each tab must have a unique WindowSettingId, 
        public string WindowSettingId { get; set; }

        /// <summary>
        /// Fetched fresh on every access; null when no id is set or the stored setting has no
        /// value.
        /// </summary>
        private WindowSetting WindowSetting
        {
            get
            {
                var settings = ServiceLocator.Current.GetInstance<IAppSettings>();
                //if the property is not initialized in XAML or code behind we won't save this window's bounds or state between client invocations
                if (WindowSettingId != null && settings.WindowSettings[WindowSettingId].HasAllValues == true)
                {
                    return settings.WindowSettings[WindowSettingId];
                }
                return null;
            }
        }

        public override void OnApplyTemplate()
        {
            // replace base implementation
            m_undockButton = GetTemplateChild("PART_UndockButton") as System.Windows.Controls.Button;
            // The template may lack these parts; each is wired only if present.
            if (m_undockButton != null)
                m_undockButton.Click += OnDetachClicked;
            m_undockImage = GetTemplateChild("PART_UndockIcon") as System.Windows.Controls.Image;
            // Skips the icon when no service locator is configured, so the control still loads
            // without one.
            if (m_undockImage != null)
                if (ServiceLocator.IsLocationProviderSet)
                    m_undockImage.Source = (System.Windows.Media.ImageSource)ServiceLocator.Current.GetInstance<ResourcesViewModel>().MultiWindowIcon;
            base.OnApplyTemplate();
        }

        private void OnDetachClicked(object sender, RoutedEventArgs e)
        {
            Detach();
        }

        private void Detach()
        {
            // Assumes the logical parent is a TabControl; any other parent throws on the cast.
            var tabControl = (System.Windows.Controls.TabControl)Parent;

            // Set this tab as selected
            tabControl.SelectedItem = this;

            // Force layout update to make sure everything is in a consistent state before being monkeyed with
            UpdateLayout();

            // Undock the tab item if it can be undocked
            if (Content != null)
            {
                // Remember state if we are saving settings by WindowSettingId
                if (WindowSetting != null)
                    WindowSetting.IsDetached = true;

                // Create a floating window to host the undocked tab item
                var floatingWindow = new FloatingTabItemWindow(tabControl, this)
                {
                    Title = string.Format("{0}: {1}", ServiceLocator.Current.GetInstance<IVendor>().ProductName,
                        Header is string ? Header : "Undocked tab"),
                };
                // The floating window is given the tab control and this tab, so it can return the
                // tab there.
                floatingWindow.Show();
            }
        }

        public bool FlashHeader
        {
            get { return (bool)GetValue(FlashHeaderProperty); }
            set { SetValue(FlashHeaderProperty, value); }
        }

        public IDockTabItemFlashController FlashController
        {
            get { return (IDockTabItemFlashController)GetValue(FlashControllerProperty); }
            set { SetValue(FlashControllerProperty, value); }
        }

        private void OnFlashControllerChanged(IDockTabItemFlashController oldController,
            IDockTabItemFlashController newController)
        {
            // Move the registration so at most one controller tracks this tab.
            oldController?.Unregister(this);
            newController?.Register(this);
        }

        // at the moment this will always flash the header, because we dont currently allow multi-pane
        public ICommand FlashIfNotSelected => new RelayCommand(DoFlashIfNotSelected);

        private void DoFlashIfNotSelected()
        {
            // Flashing is only wanted for a tab the user is not already looking at.
            FlashHeader = !IsSelected;
        }

        /// <summary>
        /// A new RelayCommand is created on each read, so bindings do not keep one instance.
        /// </summary>
        public ICommand StopFlashing => new RelayCommand(DoStopFlashing);

        private void DoStopFlashing()
        {
            FlashHeader = false;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var tabControl = (TabControl) Parent;
            // A tab removed from its control during detach has no parent here.
            if( tabControl == null ) return;

            // if the displayed item is hidden, select another one
            if( tabControl.SelectedItem == this && Visibility != Visibility.Visible )
            {
                // Picks the first other item, which may itself be hidden; null if this is the only
                // item.
                tabControl.SelectedItem = tabControl.Items.OfType<object>()
                    .FirstOrDefault(i => i != this);
            }
        }
    }
}
