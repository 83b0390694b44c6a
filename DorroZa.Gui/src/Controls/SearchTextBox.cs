/*
 * A text box that shows placeholder text while it is empty and unfocused, exposes whether it has
 * text, and can clear itself through an optional template button. Focus, text and ShadowText
 * changes each recompute ShadowTextVisibility from the same three conditions. Text changes also
 * refresh HasText, and both flags are pushed to read-only properties the template can bind to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DorroZa.Gui.Controls
{
    public class SearchTextBox : TextBox
    {
        static SearchTextBox()
        {
            // Makes the control look up its default style by its own type rather than TextBox's,
            // so a theme style must supply its template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchTextBox),
                new FrameworkPropertyMetadata(typeof(SearchTextBox)));
        }

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(BitmapSource), typeof(SearchTextBox),
                                        new PropertyMetadata(null));

        public BitmapSource Icon
        {
            get { return (BitmapSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public SearchTextBox()
        {
            GotFocus += (sender, args) => UpdateShadowTextVisibility();
            LostFocus += (sender, args) => UpdateShadowTextVisibility();
            TextChanged += (sender, args) =>
            {
                UpdateShadowTextVisibility();
                // HasText is refreshed only here, so it reads false until the first text change.
                UpdateHasText();
            };
        }

        public static readonly DependencyProperty ShadowTextProperty =
                DependencyProperty.Register("ShadowText", typeof(string), typeof(SearchTextBox),
                                            new PropertyMetadata(null, (o, args) => ((SearchTextBox)o).OnShadowTextChanged(args)));

        private void OnShadowTextChanged(DependencyPropertyChangedEventArgs args)
        {
            UpdateShadowTextVisibility();
        }

        public string ShadowText
        {
            get { return (string)GetValue(ShadowTextProperty); }
            set { SetValue(ShadowTextProperty, value); }
        }

        /// <summary>
        /// All three conditions must hold: non-empty ShadowText, no text and no focus. Typing one
        /// character or focusing the box hides the placeholder.
        /// </summary>
        private bool IsShadowTextVisible =>
            !string.IsNullOrEmpty(ShadowText) && (Text.Length == 0) && !IsFocused;

        private void UpdateShadowTextVisibility()
        {
            ShadowTextVisibility = IsShadowTextVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public static readonly DependencyPropertyKey ShadowTextVisibilityPropertyKey =
            DependencyProperty.RegisterReadOnly("ShadowTextVisibility", typeof(Visibility), typeof(SearchTextBox),
                                                new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty ShadowTextVisibilityProperty = ShadowTextVisibilityPropertyKey.DependencyProperty;
        public Visibility ShadowTextVisibility
        {
            get { return (Visibility)GetValue(ShadowTextVisibilityProperty); }
            set { SetValue(ShadowTextVisibilityPropertyKey, value); }
        }


        public static readonly DependencyPropertyKey HasTextPropertyKey =
            DependencyProperty.RegisterReadOnly("HasText", typeof(bool), typeof(SearchTextBox),
                              new PropertyMetadata(false));
        public static readonly DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;
        public bool HasText
        {
            get { return (bool)GetValue(HasTextProperty); }
            protected set { SetValue(HasTextPropertyKey, value); }
        }

        private void UpdateHasText()
        {
            HasText = Text.Length > 0;
        }

        public override void OnApplyTemplate()
        {
            // The clear button is optional, and a template without PART_ClearButton simply has
            // none. Setting Text to an empty string raises TextChanged, which updates HasText and
            // the placeholder.
            var clearButton = GetTemplateChild("PART_ClearButton") as Button;
            if (clearButton != null)
                clearButton.Click += (sender, args) => Text = "";

            base.OnApplyTemplate();
        }
    }
}
