/*
 * Base class for dialog content that exposes a title, a resizable flag and an initial width and
 * height as dependency properties, so XAML can set or bind them on each dialog view. None of the
 * members hold any logic beyond reading and writing those registered values.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.View.Dialogs
{

    public class DialogView
        : UserControl, IDialogView
    {
        #region Title

        /// <summary>
        /// The default is null, so a dialog that never sets a title reports none.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(DialogView), new PropertyMetadata(null));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        #endregion

        #region Resizable

        /// <summary>
        /// Defaults to false, so a dialog view is not resizable unless it opts in.
        /// </summary>
        public static readonly DependencyProperty ResizableProperty = DependencyProperty.Register("Resizable", typeof(bool), typeof(DialogView), new PropertyMetadata(false));

        public bool Resizable
        {
            get { return (bool)GetValue(ResizableProperty); }
            set { SetValue(ResizableProperty, value); }
        }

        #endregion

        /// <summary>
        /// NaN is the default and marks that no initial width was given. WPF layout also treats NaN
        /// as an automatic size.
        /// </summary>
        public static readonly DependencyProperty InitialWidthProperty = DependencyProperty.Register("InitialWidth", typeof(double), typeof(DialogView), new PropertyMetadata(double.NaN));

        public double InitialWidth
        {
            get { return (double)GetValue(InitialWidthProperty); }
            set { SetValue(InitialWidthProperty, value); }
        }

        /// <summary>
        /// Follows the same rule as InitialWidth: NaN means no initial height was set.
        /// </summary>
        public static readonly DependencyProperty InitialHeightProperty = DependencyProperty.Register("InitialHeight", typeof(double), typeof(DialogView), new PropertyMetadata(double.NaN));

        public double InitialHeight
        {
            get { return (double)GetValue(InitialHeightProperty); }
            set { SetValue(InitialHeightProperty, value); }
        }
    }
}
