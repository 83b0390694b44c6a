/*
 * Exposes the tree's selected item through a writable dependency property so it can be bound,
 * copying each selection change into it.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.Controls
{
    public class TreeViewExt : TreeView
    {
        public static readonly DependencyProperty SelectedItemBindableProperty =
            DependencyProperty.Register("SelectedItemBindable", typeof(object), typeof(TreeViewExt),
                                        new PropertyMetadata(null));
        public object SelectedItemBindable
        {
            get { return GetValue(SelectedItemBindableProperty); }
            set { SetValue(SelectedItemBindableProperty, value); }
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            // The copy runs one way only: setting SelectedItemBindable does not change the tree's
            // selection.
            SelectedItemBindable = e.NewValue;
        }
    }
}
