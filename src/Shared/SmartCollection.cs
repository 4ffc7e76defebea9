/*
 * Observable collection that adds many items with one notification instead of one per item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Console.Shared
{
    public class SmartCollection<T> : ObservableCollection<T>
    {
        public SmartCollection()
            : base()
        {
        }

        public SmartCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public SmartCollection(List<T> list)
            : base(list)
        {
        }

        public void AddRange(IEnumerable<T> range)
        {
            foreach (var item in range)
            {
                // Writing to Items bypasses the per-item CollectionChanged events; the Count,
                // indexer and single Reset notifications below replace them, and are raised even
                // for an empty range.
                this.Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));

            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs
                (System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }

        public void Reset(IEnumerable<T> range)
        {
            // Clearing Items raises nothing, so Reset ends with just the one Reset notification
            // from AddRange.
            this.Items.Clear();
            this.AddRange(range);
        }
    }

}
