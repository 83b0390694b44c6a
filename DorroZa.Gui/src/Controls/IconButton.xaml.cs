/*
 * Backs a button control that shows an optional icon, an optional label and a busy spinner, and
 * derives read-only flags and margins from its public properties for the XAML to bind. Changes to
 * Icon, Label and Spacing refresh HasIcon and HasLabel and then recompute both margins, which read
 * those flags, so the flags must be set first. Changes to Icon and IsBusy feed UpdateShowingIcon,
 * which decides whether the icon, the spinner or neither is shown.
 */
using System.Windows;

namespace DorroZa.Gui.Controls
{
    public partial class IconButton
    {
        /// <summary>
        /// Initial Spacing. Change callbacks do not fire for default values, so ImageMargin and
        /// LabelMargin stay at zero thickness until Icon, Label or Spacing is actually set.
        /// </summary>
        private const int DefaultSpacing = 3;

        /// <summary>
        /// Default is 14. There is no callback, so changing it affects nothing computed in this
        /// class.
        /// </summary>
        public static readonly DependencyProperty IconHeightProperty =
            DependencyProperty.Register("IconHeight", typeof(int), typeof(IconButton), new PropertyMetadata(14));

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(System.Windows.Media.ImageSource), typeof(IconButton),
                                                new PropertyMetadata(null, (o, args) => ((IconButton)o).OnIconChanged(args)));

        public int IconHeight
        {
            get { return (int)GetValue(IconHeightProperty); }
            set { SetValue(IconHeightProperty, value); }
        }

        public System.Windows.Media.ImageSource Icon
        {
            get { return (System.Windows.Media.ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(IconButton),
                                                new PropertyMetadata(null, (o, args) => ((IconButton)o).OnLabelChanged(args)));
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// The private setter of HasIcon writes through this key, which is how the change callbacks
        /// below update the flag.
        /// </summary>
        public static readonly DependencyPropertyKey HasIconPropertyKey =
            DependencyProperty.RegisterReadOnly("HasIcon", typeof(bool), typeof(IconButton),
                                                new PropertyMetadata(false));
        public static readonly DependencyProperty HasIconProperty = HasIconPropertyKey.DependencyProperty;
        public bool HasIcon
        {
            get { return (bool)GetValue(HasIconProperty); }
            private set { SetValue(HasIconPropertyKey, value); }
        }

        public static readonly DependencyPropertyKey HasLabelPropertyKey =
            DependencyProperty.RegisterReadOnly("HasLabel", typeof(bool), typeof(IconButton),
                              new PropertyMetadata(false));
        public static readonly DependencyProperty HasLabelProperty = HasLabelPropertyKey.DependencyProperty;
        public bool HasLabel
        {
            get { return (bool)GetValue(HasLabelProperty); }
            private set { SetValue(HasLabelPropertyKey, value); }
        }

        public static readonly DependencyProperty SpacingProperty =
            DependencyProperty.Register("Spacing", typeof(int), typeof(IconButton),
                                        new PropertyMetadata(DefaultSpacing, (o, args) => ((IconButton)o).OnSpacingChanged(args)));
        public int Spacing
        {
            get { return (int)GetValue(SpacingProperty); }
            set { SetValue(SpacingProperty, value); }
        }

        public static readonly DependencyPropertyKey ImageMarginPropertyKey =
          DependencyProperty.RegisterReadOnly("ImageMargin", typeof(Thickness), typeof(IconButton),
                                              new PropertyMetadata(default(Thickness)));
        public static readonly DependencyProperty ImageMarginProperty = ImageMarginPropertyKey.DependencyProperty;
        public Thickness ImageMargin { get { return (Thickness)GetValue(ImageMarginProperty); } private set { SetValue(ImageMarginPropertyKey, value); } }

        public static readonly DependencyPropertyKey LabelMarginPropertyKey =
            DependencyProperty.RegisterReadOnly("LabelMargin", typeof(Thickness), typeof(IconButton),
                              new PropertyMetadata(default(Thickness)));
        public static readonly DependencyProperty LabelMarginProperty = LabelMarginPropertyKey.DependencyProperty;
        public Thickness LabelMargin { get { return (Thickness)GetValue(LabelMarginProperty); } private set { SetValue(LabelMarginPropertyKey, value); } }

        private void OnIconChanged(DependencyPropertyChangedEventArgs args)
        {
            // Any non-null image counts as an icon. HasIcon is set before UpdateMargins because
            // the label margin reads it.
            HasIcon = args.NewValue != null;
            UpdateMargins(Spacing);
            UpdateShowingIcon();
        }

        private void OnLabelChanged(DependencyPropertyChangedEventArgs args)
        {
            // Null, empty and whitespace-only labels all count as no label. For example, "  "
            // leaves HasLabel false, so the image keeps its right margin.
            HasLabel = !string.IsNullOrWhiteSpace(args.NewValue?.ToString());
            UpdateMargins(Spacing);
        }

        private void OnSpacingChanged(DependencyPropertyChangedEventArgs args)
        {
            // Inside the callback, Spacing already returns this new value, so both ways of reading
            // it agree.
            var newSpacing = (int)args.NewValue;
            UpdateMargins(newSpacing);
        }

        /// <summary>
        /// Gives each outer edge the full spacing and drops it on the side the icon and label
        /// share. With Spacing 3 and both present, ImageMargin is (3,3,0,3) and LabelMargin is
        /// (0,3,3,3), so the two touch; with only an icon, ImageMargin is (3,3,3,3).
        /// </summary>
        private void UpdateMargins(int newSpacing)
        {
            ImageMargin = new Thickness(newSpacing, newSpacing, HasLabel ? 0 : newSpacing, newSpacing);
            LabelMargin = new Thickness(HasIcon ? 0 : newSpacing, newSpacing, newSpacing, newSpacing);
        }

        /// <summary>
        /// With an icon and not busy, only the icon shows. While busy, ShowingIcon is false but
        /// ShowingIconOrSpinner stays true even without an icon. Both flags are false only when
        /// there is no icon and the button is not busy.
        /// </summary>
        private void UpdateShowingIcon()
        {
            ShowingIcon = HasIcon && !IsBusy;
            ShowingIconOrSpinner = HasIcon || IsBusy;
        }

        /// <summary>
        /// Busy state affects only the icon and spinner flags, not the margins.
        /// </summary>
        private void OnIsBusyChanged()
        {
            UpdateShowingIcon();
        }

        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(IconButton),
                                        new PropertyMetadata(false, (o, args) => ((IconButton)o).OnIsBusyChanged()));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public static readonly DependencyPropertyKey ShowingIconPropertyKey =
        DependencyProperty.RegisterReadOnly("ShowingIcon", typeof(bool), typeof(IconButton),
                        new PropertyMetadata(false));
        public static readonly DependencyProperty ShowingIconProperty = ShowingIconPropertyKey.DependencyProperty;

        public bool ShowingIcon
        {
            get { return (bool)GetValue(ShowingIconProperty); }
            private set { SetValue(ShowingIconPropertyKey, value); }
        }

        public static readonly DependencyPropertyKey ShowingIconOrSpinnerPropertyKey =
    DependencyProperty.RegisterReadOnly("ShowingIconOrSpinner", typeof(bool), typeof(IconButton),
                        new PropertyMetadata(false));
        public static readonly DependencyProperty ShowingIconOrSpinnerProperty = ShowingIconOrSpinnerPropertyKey.DependencyProperty;

        public bool ShowingIconOrSpinner
        {
            get { return (bool)GetValue(ShowingIconOrSpinnerProperty); }
            private set { SetValue(ShowingIconOrSpinnerPropertyKey, value); }
        }

        public IconButton()
        {
            InitializeComponent();
        }
    }
}
