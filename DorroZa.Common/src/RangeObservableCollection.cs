/*
 * An observable collection whose range methods change the inner list directly, then raise a single
 * Reset notification plus Count and indexer property changes instead of one event per item.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.Generic;

namespace DorroZa.Common
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> list)
        {
            foreach (var item in list)
            {
                Items.Add(item);
            }

            SendNotifications();
        }

        public void RemoveRange(IEnumerable<T> list)
        {
            foreach(var item in list){
                // Removes only the first equal element; items not present are skipped.
                Items.Remove(item);
            }
            
            SendNotifications();
        }

        /// <summary>
        /// Raised even when the range was empty or changed nothing.
        /// </summary>
        private void SendNotifications()
        {
            OnCollectionChanged(
                new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Reset
                )
            );

            OnPropertyChanged(
                new PropertyChangedEventArgs(
                    "Count"
                )
            );

            OnPropertyChanged(
                new PropertyChangedEventArgs(
                    "Item[]"
                )
            );
        }
    }
}
