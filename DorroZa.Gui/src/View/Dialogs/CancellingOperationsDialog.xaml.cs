/*
 * Keeps a window open while commands are being cancelled and closes it when a
 * CommandsCancelledMessage arrives through the messenger. The constructor subscribes, Loaded
 * removes the system menu from the title bar once a native handle exists, and Closed unsubscribes,
 * so the subscription lasts from construction until the window closes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Practices.ServiceLocation;
using DorroZa.Gui.Messages;

namespace DorroZa.Gui.View.Dialogs
{

    public partial class CancellingOperationsDialog : Window
    {

        public CancellingOperationsDialog()
        {
            this.InitializeComponent();

            // Registered here, not in Loaded: the cancelled message is queued at Normal priority
            // behind the call showing this dialog, and runs before the lower Loaded priority.
            // The service locator is not set up in the designer.
            if (!ViewModelBase.IsInDesignModeStatic)
            {
                ServiceLocator.Current.GetInstance<IMessenger>().Register<CommandsCancelledMessage>(this,
                    OnCommandsCancelled);
            }

            this.Loaded += OnWindowLoaded;
            this.Closed += OnWindowClosed;
        }

        /// <summary>
        /// Index of the window style in GetWindowLong/SetWindowLong; WS_SYSMENU is the style bit
        /// that shows the system menu and its close box.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // Done in Loaded because the native handle is not created earlier; clearing the bit
            // keeps every other style bit as read.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        private void OnCommandsCancelled(CommandsCancelledMessage obj)
        {
            // Closing raises Closed, which removes the messenger registration.
            this.Close();
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            // Same design-mode guard as the constructor, so unregistering runs only where
            // registering did.
            if (!ViewModelBase.IsInDesignModeStatic)
            {
                ServiceLocator.Current.GetInstance<IMessenger>().Unregister<CommandsCancelledMessage>(
                    this);
            }
        }
    }
}
