/*
 * Keeps a masked input and a plain-text mirror in step with the bindable PasswordText, and reveals
 * the plain text only while the peek button is held. Typed text flows from CipherText through
 * OnPasswordControlTextChanged into PasswordText, whose callback then updates ClearText. The
 * m_changingDueToUserInteraction flag marks that path so the callback does not write the value
 * back into CipherText.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Practices.ServiceLocation;
using DorroZa.Common;
using DorroZa.Gui.ViewModels;

namespace DorroZa.Gui.Controls
{
    public partial class PasswordBox
    {
        public static readonly DependencyProperty PasswordTextProperty =
            DependencyProperty.Register("PasswordText", typeof(string), typeof(PasswordBox),
                                        new PropertyMetadata(null, (d, args) => ((PasswordBox)d).OnPasswordTextChanged(args)));

        private bool m_changingDueToUserInteraction;

        public BitmapSource PeekImage
        {
            get {
                // Returns null when no service locator provider is set.
                return ServiceLocator.IsLocationProviderSet
                    ? ServiceLocator.Current.GetInstance<ResourcesViewModel>().PeekButtonIcon
                    : null;
            }
        }

        private BitmapSource m_disabledPeekImage;

        public BitmapSource DisabledPeekImage
        {
            get
            {
                // Built once per control from the shared peek icon and then frozen, which makes it
                // unmodifiable. Without a provider nothing is cached, and null is returned on
                // every call.
                if (ServiceLocator.IsLocationProviderSet)
                {
                    if (m_disabledPeekImage == null)
                    {
                        m_disabledPeekImage =
                          ServiceLocator.Current.GetInstance<ResourcesViewModel>().PeekButtonIcon.Colorize(System.Windows.Media.Colors.Gray);

                        m_disabledPeekImage.Freeze();
                    }
                    return m_disabledPeekImage;
                }
                else return null;
            }
        }

        private void OnPasswordTextChanged(DependencyPropertyChangedEventArgs args)
        {
            // Skipped when the change came from typing, because CipherText already holds that
            // value.
            if (!m_changingDueToUserInteraction)
                CipherText.Password = (string)args.NewValue;
            ClearText.Text = (string)args.NewValue;
        }

        private void OnPasswordControlTextChanged(object sender, RoutedEventArgs e)
        {
            m_changingDueToUserInteraction = true;
            try
            {
                PasswordText = CipherText.Password;
            }
            finally
            {
                m_changingDueToUserInteraction = false;
            }
        }

        public string PasswordText
        {
            get { return (string)GetValue(PasswordTextProperty); }
            set { SetValue(PasswordTextProperty, value); }
        }

        private void OnPeekDown(object sender, MouseButtonEventArgs e)
        {
            ClearText.Visibility = Visibility.Visible;
            // Capturing the mouse lets the button receive the release even after the pointer has
            // left it, so the clear text is always hidden again.
            PeekButton.CaptureMouse();
        }

        private void OnPeekUp(object sender, MouseButtonEventArgs e)
        {
            PeekButton.ReleaseMouseCapture();
            ClearText.Visibility = Visibility.Collapsed;
        }

        public PasswordBox()
        {
            InitializeComponent();
            // Attached after InitializeComponent because CipherText exists only once the XAML has
            // been loaded.
            this.CipherText.PasswordChanged += new RoutedEventHandler(OnPasswordControlTextChanged);
        }
    }
}
