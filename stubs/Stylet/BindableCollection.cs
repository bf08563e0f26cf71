// Stand-in for Stylet's BindableCollection<T> (Stylet is not served here): an observable
// collection with range operations and a full refresh. Free of WPF types.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Stylet
{
    public class BindableCollection<T> : ObservableCollection<T>
    {
        public BindableCollection() { }

        public BindableCollection(IEnumerable<T> collection) : base(collection) { }

        public virtual void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items) Items.Add(item);
            Refresh();
        }

        public virtual void RemoveRange(IEnumerable<T> items)
        {
            foreach (T item in new List<T>(items)) Items.Remove(item);
            Refresh();
        }

        /// <summary>Tells bound views that the whole collection may have changed.</summary>
        public virtual void Refresh()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
