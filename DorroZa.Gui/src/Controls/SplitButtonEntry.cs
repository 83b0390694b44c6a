/*
 * Describes one split-button menu item with a label, an optional image and a command, held as
 * dependency properties that also raise PropertyChanged for bindings. Each CLR setter skips equal
 * values, then sets the property and notifies. HasIcon is derived from Icon.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorroZa.Gui.Controls
{
    public class SplitButtonEntry : FrameworkElement, INotifyPropertyChanged
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(SplitButtonEntry),
                                        new PropertyMetadata(null));
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set
            {
                // string.Equals treats two nulls as equal, so setting null over null raises
                // nothing.
                if (string.Equals(Label, value))
                    return;

                SetValue(LabelProperty, value);
                OnPropertyChanged(nameof(Label));
            }
        }

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(Image), typeof(SplitButtonEntry),
                                        new PropertyMetadata(null, (o, args) => ((SplitButtonEntry)o).OnIconChanged(args)));

        /// <summary>
        /// Runs for every Icon change, including those made by bindings that bypass the CLR setter,
        /// so HasIcon is announced on both paths.
        /// </summary>
        private void OnIconChanged(DependencyPropertyChangedEventArgs args)
        {
            OnPropertyChanged(nameof(HasIcon));
        }

        public Image Icon
        {
            get { return (Image)GetValue(IconProperty); }
            set
            {
                if (Equals(Icon, value))
                    return;

                SetValue(IconProperty, value);
                // When Icon is set through this setter, HasIcon is announced twice: once here and
                // once from OnIconChanged.
                OnPropertyChanged(nameof(HasIcon));
                OnPropertyChanged(nameof(Icon));
            }
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(SplitButtonEntry),
                                     new PropertyMetadata(null));
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set
            {
                if (Equals(Command, value))
                    return;

                // Only changes made through this setter raise PropertyChanged for Command; a
                // binding writing the property directly raises none.
                SetValue(CommandProperty, value);
                OnPropertyChanged(nameof(Command));
            }
        }

        public bool HasIcon => Icon != null;

        protected virtual void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
