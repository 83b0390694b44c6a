/*
 * Code-behind for the application's main window. The constructor restores placement from the
 * MainWindowSetting in the app settings, then subscribes handlers that keep that setting current
 * while the window moves, resizes or changes state. On load, the window opens any project given on
 * the command line, restores the two splitter sizes and publishes itself as Instance. On close, it
 * stores placement and splitter sizes, then shuts the application down. It also wraps the Win32
 * FlashWindowEx call and toggles the filter pane.
 */
using Microsoft.Practices.ServiceLocation;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using DorroZa.Commands;
using DorroZa.DataAccess.Settings;
using DorroZa.Gui.ViewModels;
using WinFormsScreen = System.Windows.Forms.Screen;
using WinFormsRectangle = System.Drawing.Rectangle;

namespace DorroZa.Gui.View
{
    public partial class MainWindow
    {
        /// <summary>
        /// Resolved once in the constructor and used by every handler.
        /// </summary>
        readonly IAppSettings m_appSettings;
        /// <summary>
        /// These floors apply only to a stored size. Example: a stored 640 by 480 opens as 800 by
        /// 600.
        /// </summary>
        private const int MinimalWindowWidth = 800;
        private const int MinimalWindowHeight = 600;

        /// <summary>
        /// When IsMaximized is stored as true the window opens maximized; otherwise the stored location
        /// and size are applied, and with neither of them stored the window opens maximized.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Icon = ServiceLocator.Current.GetInstance<ResourcesViewModel>().ApplicationWindowIcon;
            m_appSettings = ServiceLocator.Current.GetInstance<IAppSettings>();
            if (m_appSettings != null)
            {
                bool? isMaximized = m_appSettings.MainWindowSetting.IsMaximized;
                if (isMaximized == true)
                {
                    if (isMaximized.Value)
                        WindowState = WindowState.Maximized;
                }
                else if (m_appSettings.MainWindowSetting.Location.HasValue || m_appSettings.MainWindowSetting.Size.HasValue)
                {
                    bool hasSetLocation = false;
                    bool hasSetSize = false;
                    Point? location = m_appSettings.MainWindowSetting.Location;
                    if (location.HasValue)
                    {
                        WindowStartupLocation = WindowStartupLocation.Manual;
                        Top = location.Value.Y;
                        Left = location.Value.X;
                        hasSetLocation = true;
                    }
                    else
                    {
                        // Without a stored location, the window is centered on the screen.
                        WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    Size? size = m_appSettings.MainWindowSetting.Size;
                    if (size.HasValue)
                    {
                        Width = Math.Max(size.Value.Width, MinimalWindowWidth);
                        Height = Math.Max(size.Value.Height, MinimalWindowHeight);
                        hasSetSize = true;
                    }
                    // The visibility check runs only when both location and size were restored,
                    // because it needs the full rectangle.
                    if (hasSetLocation & hasSetSize)
                        EnsureVisible();
                }
                else
                {
                    // With nothing stored at all, the window opens maximized.
                    WindowState = WindowState.Maximized;
                }
            }
            //Set an event handler to open the project given on the command line once the main window is loaded
            Loaded += OnLoaded;
            //Update the app settings so next time the user starts the app the window will start on the right size and position again
            SizeChanged += OnSizeChanged;
            // The handlers are subscribed after the restore, so the property sets above are not
            // written back to the settings.
            StateChanged += OnWindowStateChanged;
            LocationChanged += OnLocationChanged;
            Closed += OnClosed;
        }

        /// <summary>
        /// Null until the window has loaded.
        /// </summary>
        public static MainWindow Instance { get; private set; }

        /// <summary>
        /// Sequential layout keeps the fields in the order of the Win32 FLASHWINFO structure, so it
        /// can be passed by reference to FlashWindowEx.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        /// <summary>
        /// Flashes both the caption and the taskbar button.
        /// </summary>
        private const uint FLASHW_ALL = 3;

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        /// <summary>
        /// Flashes the caption and taskbar button of the main window <paramref name="count"/> times.
        /// </summary>
        public void FlashWindow(int count)
        {
            FLASHWINFO info = new FLASHWINFO
            {
                hwnd = new WindowInteropHelper(this).Handle,
                dwFlags = FLASHW_ALL,
                uCount = (uint)count,
                dwTimeout = 0
            };
            // cbSize must hold the structure's own size, so it is filled in after the other
            // fields. A dwTimeout of 0 uses the system cursor blink rate. A negative count wraps
            // when cast to uint; for example, -1 becomes 4294967295.
            info.cbSize = (uint)Marshal.SizeOf(info);
            FlashWindowEx(ref info);
        }

        /// <summary>
        /// Uses the first screen whose working area intersects the window. If less than a fifth of
        /// the width is visible, the window moves horizontally to x 0 or flush with the right edge.
        /// Example: at width 1200 the threshold is 240. Any vertical clipping moves it to y 0 or
        /// flush with the bottom. If no screen intersects, the window gets an 80% rectangle inset
        /// by 10% on the primary screen, then is maximized.
        /// </summary>
        private void EnsureVisible()
        {
            //Let's find out on which monitor we are first
            foreach (WinFormsScreen screen in WinFormsScreen.AllScreens)
            {
                WinFormsRectangle workingArea = screen.WorkingArea;
                WinFormsRectangle windowRect = new WinFormsRectangle((int)Left, (int)Top, (int)Width, (int)Height);
                if (windowRect.IntersectsWith(workingArea))
                {
                    //Ok we found our screen, let's see how much visible it is
                    WinFormsRectangle visibleRect = WinFormsRectangle.Intersect(windowRect, workingArea);
                    if (visibleRect.Width < windowRect.Width / 5)
                    {
                        //We are mostly out of the screen so let's return it to the working area just a bit more to the left)
                        if (windowRect.Left < workingArea.Left)
                        {
                            windowRect = new WinFormsRectangle(new System.Drawing.Point(0, windowRect.Top), windowRect.Size);
                        }
                        else
                        {
                            windowRect = new WinFormsRectangle(new System.Drawing.Point(workingArea.Right - windowRect.Width, windowRect.Top), windowRect.Size);
                        }
                    }
                    if (visibleRect.Height < windowRect.Height)
                    {
                        //Check the vertical position
                        if (windowRect.Top < workingArea.Top)
                        {
                            windowRect = new WinFormsRectangle(new System.Drawing.Point(windowRect.Left, 0), windowRect.Size);
                        }
                        else
                        {
                            windowRect = new WinFormsRectangle(new System.Drawing.Point(windowRect.Left, workingArea.Bottom - windowRect.Height), windowRect.Size);
                        }
                    }
                    Left = windowRect.Left;
                    Top = windowRect.Top;
                    Width = windowRect.Width;
                    Height = windowRect.Height;
                    return;
                }
            }
            //The window is not visible on any of the current monitors, will be shown on the main monitor so let's use the primary screen to configure things
            Top = WinFormsScreen.PrimaryScreen.WorkingArea.Top + WinFormsScreen.PrimaryScreen.WorkingArea.Height / 10;
            Left = WinFormsScreen.PrimaryScreen.WorkingArea.Left + WinFormsScreen.PrimaryScreen.WorkingArea.Width / 10;
            Width = WinFormsScreen.PrimaryScreen.WorkingArea.Width - WinFormsScreen.PrimaryScreen.WorkingArea.Width / 5;
            Height = WinFormsScreen.PrimaryScreen.WorkingArea.Height - WinFormsScreen.PrimaryScreen.WorkingArea.Height / 5;
            WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// The splitter sizes are stored as the pixel height and width of the named elements at
        /// close. Shutdown ends the application even while other windows, such as floating tabs,
        /// are still open.
        /// </summary>
        private void OnClosed(object sender, System.EventArgs e)
        {
            UpdateIsMaximizedInAppSettings();
            UpdateLocationInAppSettings();
            UpdateSizeInAppSettings();

            m_appSettings.MainHorizontalSplitterPosition = (int)MainHorizontalSplitter.ActualHeight;
            m_appSettings.MainVerticalSplitterPosition = (int)MainVerticalSplitter.ActualWidth;

            Application.Current.Shutdown();
        }

        /// <summary>
        /// Stored splitter pixels become a star weight: the stored value as a percentage of the
        /// window's current size. Example: 300 stored in a window with ActualHeight 900 gives
        /// 33.3*. The project is opened before the splitters are restored.
        /// </summary>
        private void OnLoaded(object sender, System.EventArgs e)
        {
            ICommandLineSwitches commandLineSwitches = ServiceLocator.Current.GetInstance<ICommandLineSwitches>();
            if (commandLineSwitches.InitialProjectPath != null)
                ServiceLocator.Current.GetInstance<ICommandViewModel>().OpenProject.Execute(commandLineSwitches.InitialProjectPath);
            if (m_appSettings.MainHorizontalSplitterPosition.HasValue)
            {
                double restoredPosition = m_appSettings.MainHorizontalSplitterPosition.Value / ActualHeight * 100.0;
                MainHorizontalSplitter.Height = new GridLength(restoredPosition, GridUnitType.Star);
            }
            if (m_appSettings.MainVerticalSplitterPosition.HasValue)
            {
                double restoredPosition = m_appSettings.MainVerticalSplitterPosition.Value / ActualWidth * 100.0;
                MainVerticalSplitter.Width = new GridLength(restoredPosition, GridUnitType.Star);
            }

            // Instance becomes non-null only here, so code that runs before loading sees null.
            Instance = this; // Set the instance so that we can manage the main window later.
        }

        private void UpdateLocationInAppSettings()
        {
            // Only the Normal state is recorded, so maximized or minimized coordinates never
            // replace the placement to restore.
            if (WindowState == WindowState.Normal)
                m_appSettings.MainWindowSetting.Location = new Point(Left, Top);
        }

        private void OnLocationChanged(object sender, System.EventArgs e)
        {
            UpdateLocationInAppSettings();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSizeInAppSettings();
        }
        private void UpdateSizeInAppSettings()
        {
            if (WindowState == WindowState.Normal)
                m_appSettings.MainWindowSetting.Size = new Size(ActualWidth, ActualHeight);
        }

        private void OnWindowStateChanged(object sender, System.EventArgs e)
        {
            UpdateIsMaximizedInAppSettings();
        }

        private void UpdateIsMaximizedInAppSettings()
        {
            // Any state other than Maximized is stored as false.
            m_appSettings.MainWindowSetting.IsMaximized = WindowState == WindowState.Maximized;
        }

        /// <summary>
        /// Toggles the filter menu. The column is reset to Auto so it fits the menu whether it is
        /// shown or collapsed. The arrow points left while the menu is visible and right while it
        /// is hidden, and the splitter shares the menu's visibility.
        /// </summary>
        private void FilterHideButton_OnClick(object sender, RoutedEventArgs e)
        {
            FilterMenu.Visibility = FilterMenu.Visibility == Visibility.Visible
                ? Visibility.Collapsed
                : Visibility.Visible;

            FilterColumn.Width = GridLength.Auto;

            FilterHideButtonImage.Source = FilterMenu.Visibility == Visibility.Visible
                ? ServiceLocator.Current.GetInstance<ResourcesViewModel>().ArrowLeftIcon
                : ServiceLocator.Current.GetInstance<ResourcesViewModel>().ArrowRightIcon;

            GridSplitterControl.Visibility = FilterMenu.Visibility;
        }
    }
}
