/*
 * Message box window: the constructor turns the button set, image and default choice into button
 * visibilities, an icon, and default and cancel buttons, and picks the result reported if the
 * window closes without a button press. Each button handler stores its result and then closes the
 * window. A caller reads Result, and CheckBoxResult when a check box message was given, after
 * closing. Display properties are fixed in the constructor. Only Result changes afterwards and
 * notifies.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Microsoft.Practices.ServiceLocation;
using DorroZa.Gui.ViewModels;

namespace DorroZa.Gui.View.Dialogs
{
    public partial class MessageBox : Window, INotifyPropertyChanged
    {

        public MessageBox(Window owner, string title, string message, MessageBoxButton buttons, MessageBoxImage messageBoxImage, MessageBoxResult defaultResult, string checkBoxMessage = null)
        {
            this.InitializeComponent();

            CheckBoxMessage = checkBoxMessage;
            // A null or empty message hides the check box.
            CheckBoxVisibility = !string.IsNullOrEmpty(checkBoxMessage) ? Visibility.Visible : Visibility.Collapsed;

            Owner = owner;
            Message = message;

            // Error and Stop share Hand's value, Warning shares Exclamation's, and Information
            // shares Asterisk's, so they match too; any other value, such as None, leaves
            // IconSource null.
            switch (messageBoxImage)
            {
                case MessageBoxImage.Hand:
                    IconSource = ServiceLocator.Current.GetInstance<ResourcesViewModel>().ErrorIcon;
                    break;
                case MessageBoxImage.Exclamation:
                    IconSource = ServiceLocator.Current.GetInstance<ResourcesViewModel>().WarningIcon;
                    break;
                case MessageBoxImage.Question:
                    IconSource = ServiceLocator.Current.GetInstance<ResourcesViewModel>().QuestionMarkIcon;
                    break;
                case MessageBoxImage.Asterisk:
                    IconSource = ServiceLocator.Current.GetInstance<ResourcesViewModel>().InformationIcon;
                    break;
            }

            // Without a message icon the icon area collapses and the window falls back to the
            // application icon.
            if (IconSource != null)
            {
                IconVisibility = Visibility.Visible;
                this.Icon = IconSource;
            }
            else
            {
                IconVisibility = Visibility.Collapsed;
                this.Icon = ServiceLocator.Current.GetInstance<ResourcesViewModel>().ApplicationWindowIcon;
            }

            // In each branch the default result picks the button that is default and focused;
            // IsCancel marks the button that Escape presses.
            if (buttons == MessageBoxButton.YesNo)
            {
                YesButtonVisibility = Visibility.Visible;
                NoButtonVisibility = Visibility.Visible;

                if (defaultResult == MessageBoxResult.Yes)
                {
                    YesButton.IsDefault = true;
                    YesButton.Focus();
                    // Escape then chooses No.
                    NoButton.IsCancel = true;
                }
                else if (defaultResult == MessageBoxResult.No)
                {
                    // With No as the default, no button is marked cancel; a default other than Yes
                    // or No leaves no default button and no initial focus.
                    NoButton.IsDefault = true;
                    NoButton.Focus();
                }

                // Reported if the window is closed without pressing a button, for example from the
                // title bar.
                Result = MessageBoxResult.No;
            }
            else if (buttons == MessageBoxButton.YesNoCancel)
            {
                YesButtonVisibility = Visibility.Visible;
                NoButtonVisibility = Visibility.Visible;
                CancelButtonVisibility = Visibility.Visible;

                if (defaultResult == MessageBoxResult.Yes)
                {
                    YesButton.IsDefault = true;
                    YesButton.Focus();
                    CancelButton.IsCancel = true;
                }
                else if (defaultResult == MessageBoxResult.No)
                {
                    NoButton.IsDefault = true;
                    NoButton.Focus();
                    CancelButton.IsCancel = true;
                }
                else
                {
                    // Any other default, such as OK or None, makes Cancel both default and
                    // focused, with no separate cancel button.
                    CancelButton.IsDefault = true;
                    CancelButton.Focus();
                }

                Result = MessageBoxResult.Cancel;
            }
            else if (buttons == MessageBoxButton.OK)
            {
                OkButtonVisibility = Visibility.Visible;
                OkButton.IsDefault = true;
                OkButton.Focus();
                // OK is the only choice, so every way of closing reports OK.
                Result = MessageBoxResult.OK;
            }
            else if (buttons == MessageBoxButton.OKCancel)
            {
                OkButtonVisibility = Visibility.Visible;
                CancelButtonVisibility = Visibility.Visible;

                if (defaultResult == MessageBoxResult.OK)
                {
                    OkButton.IsDefault = true;
                    OkButton.Focus();
                    CancelButton.IsCancel = true;
                }
                else
                {
                    // Any default besides OK, including None, makes Cancel the default.
                    CancelButton.IsDefault = true;
                    CancelButton.Focus();
                }

                Result = MessageBoxResult.Cancel;
            }

            Title = title;

            // The properties above were set after InitializeComponent without notifying; a null
            // property name tells listeners that all properties changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        public string Message { get; }

        public Visibility OkButtonVisibility { get; } = Visibility.Collapsed;
        public Visibility YesButtonVisibility { get; } = Visibility.Collapsed;
        public Visibility NoButtonVisibility { get; } = Visibility.Collapsed;
        public Visibility CancelButtonVisibility { get; } = Visibility.Collapsed;

        public Visibility IconVisibility { get; }
        public ImageSource IconSource { get; }

        public Visibility CheckBoxVisibility { get; }
        public string CheckBoxMessage { get; }
        /// <summary>
        /// Unchecked and indeterminate both read as false.
        /// </summary>
        public bool CheckBoxResult => checkBox.IsChecked.GetValueOrDefault();

        public MessageBoxResult Result
        {
            // Notifies only on an actual change.
            get => _result; private set
            {
                if (_result == value)
                    return;

                _result = value;
                OnPropertyChanged(nameof(Result));
            }
        }

        private void OnYes(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Yes;
            // Result is set before Close, so it is in place when the caller resumes after the
            // window closes.
            Close();
        }

        private void OnNo(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.No;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            Close();
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stays None until the constructor picks the closing default for the button set.
        /// </summary>
        private MessageBoxResult _result = MessageBoxResult.None;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
