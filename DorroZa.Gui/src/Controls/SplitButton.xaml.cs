/*
 * Backs a button with a drop-down menu of entries. Entries is observed: on every change its first
 * item is re-announced as DefaultEntry, and added or removed items join or leave this control's
 * logical tree. The menu button opens a context menu from resources that lists the same
 * collection.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DorroZa.Gui.Controls
{
    public partial class SplitButton : INotifyPropertyChanged
    {
        public ObservableCollection<SplitButtonEntry> Entries { get; } =
            new ObservableCollection<SplitButtonEntry>();

        public SplitButtonEntry DefaultEntry => Entries.FirstOrDefault();

        protected virtual void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnEntriesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Raised on every change, even when the first entry stays the same.
            OnPropertyChanged(nameof(DefaultEntry));

            // Only Add and Remove update logical children; Replace, Move and Reset change nothing
            // beyond the DefaultEntry notice.
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddLogicalChildren(args.NewItems.Cast<SplitButtonEntry>());
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveLogicalChildren(args.OldItems.Cast<SplitButtonEntry>());
                    break;
            }
        }

        private void AddLogicalChildren(IEnumerable<SplitButtonEntry> entries)
        {
            foreach (var entry in entries)
                AddLogicalChild(entry);
        }

        private void RemoveLogicalChildren(IEnumerable<SplitButtonEntry> entries)
        {
            foreach (var entry in entries)
                RemoveLogicalChild(entry);
        }

        private void OnMenuButtonClick(object sender, RoutedEventArgs e)
        {
            // On each click the menu is fetched again, placed under Button and given Entries as
            // its items.
            var menu = (ContextMenu)FindResource("ContextMenu");
            menu.PlacementTarget = Button;
            menu.Placement = PlacementMode.Bottom;
            menu.ItemsSource = Entries;
            menu.IsOpen = true;
        }

        public SplitButton() {
            InitializeComponent();
            // Subscribed after InitializeComponent, so any items added before this line would not
            // become logical children.
            Entries.CollectionChanged += OnEntriesChanged;
        }
    }
}
