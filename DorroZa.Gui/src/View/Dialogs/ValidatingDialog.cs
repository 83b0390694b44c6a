/*
 * Validating user control that carries the settings a dialog window uses: a title, whether it can
 * be resized, and an initial width and height. Each value is stored in a dependency property. Its
 * property setter skips equal values, then raises the PropertyChanged notification inherited from
 * the base control. Assigning the dependency property directly, as XAML or a binding does,
 * bypasses that setter and raises no PropertyChanged.
 */
using System;
using System.Windows;

namespace DorroZa.Gui.View.Dialogs
{
    public class ValidatingDialog : Controls.ValidatingUserControl, IDialogView
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title),
            typeof(string),
            typeof(ValidatingDialog),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ResizableProperty = DependencyProperty.Register("Resizable",
            typeof(bool),
            typeof(ValidatingDialog),
            new PropertyMetadata(false));

        /// <summary>
        /// NaN, the WPF value for an automatic size, is the default for both initial dimensions, so
        /// no fixed size applies unless one is assigned.
        /// </summary>
        public static readonly DependencyProperty InitialWidthProperty = DependencyProperty.Register("InitialWidth",
            typeof(double),
            typeof(ValidatingDialog),
            new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty InitialHeightProperty = DependencyProperty.Register("InitialHeight",
            typeof(double),
            typeof(ValidatingDialog),
            new PropertyMetadata(double.NaN));

        public string Title
            {
            get { return (string) GetValue(TitleProperty); }
            set
            {
                // Ordinal comparison, so titles that differ only in case count as a change.
                if (string.Equals(Title, value, StringComparison.Ordinal))
                    return;

                SetValue(TitleProperty, value);
                OnPropertyChanged("Title");
            }
        }

        public bool Resizable
        {
            get { return (bool) GetValue(ResizableProperty); }
            set
            {
                if (Resizable == value)
                    return;
                SetValue(ResizableProperty, value);
                OnPropertyChanged("Resizable");
            }
        }

        public double InitialWidth
        {
            get { return (double) GetValue(InitialWidthProperty); }
            set
            {
                // NaN never equals itself, so assigning NaN while the value is already NaN passes
                // this check and notifies again.
                if (InitialWidth == value)
                    return;
                SetValue(InitialWidthProperty, value);
                OnPropertyChanged("InitialWidth");
            }
        }

        public double InitialHeight
        {
            get { return (double) GetValue(InitialHeightProperty); }
            set
            {
                if (InitialHeight == value)
                    return;
                SetValue(InitialHeightProperty, value);
                OnPropertyChanged("InitialHeight");
            }
        }
    }
}
