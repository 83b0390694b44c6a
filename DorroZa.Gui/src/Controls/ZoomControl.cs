/*
 * Extends the GraphX zoom control with animation turned on and adds a ShowViewFinder flag.
 */
using System.Windows;
using GraphX.Controls;

namespace DorroZa.Gui.Controls
{
    public class ZoomControl : GraphX.Controls.ZoomControl
    {
        public ZoomControl()
        {
            IsAnimationEnabled = true;
        }

        public bool ShowViewFinder
        {
            get { return (bool)GetValue(ShowViewFinderProperty); }
            set
            {
                // The early return keeps a repeated assignment from raising a change notification.
                // Bindings and XAML call SetValue directly, so they skip this setter and its
                // notification.
                if (ShowViewFinder == value) return;
                SetValue(ShowViewFinderProperty, value);
                OnPropertyChanged("ShowViewFinder");
            }
        }

        public static readonly DependencyProperty ShowViewFinderProperty =
            DependencyProperty.Register("ShowViewFinder", typeof (bool), typeof (ZoomControl), new PropertyMetadata(false));
    }
}
