using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using VisualSafeMove2Common.Events;

namespace VisualSafeMove2Common.Collections
{
    /// <summary>
    /// The read-only face of a <see cref="NotificationList{T}"/>: its items in order, and events
    /// that tell which items were added or removed.
    /// </summary>
    public class NotificationEnumerable<T> : IEnumerable<T>, INotifyCollectionChanged
    {
        protected readonly List<T> items = new List<T>();

        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event EventHandler<ListEventArgs<T>> Added = (o, a) => { };
        public event EventHandler<ListEventArgs<T>> Removed = (o, a) => { };
        public event NotifyCollectionChangedEventHandler CollectionChanged = (o, a) => { };

        public int Count => items.Count;

        public T this[int index] => items[index];

        public int IndexOf(T item)
        {
            return items.IndexOf(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Tells of items already inserted: one collection change per item, then one Added event.
        /// </summary>
        protected void OnAdded(IList<T> added)
        {
            foreach (var item in added)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, items.IndexOf(item)));
            }
            Added(this, new ListEventArgs<T>(added));
        }

        /// <summary>
        /// Tells of an item already taken out of the given index.
        /// </summary>
        protected void OnRemoved(T item, int index)
        {
            CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            Removed(this, new ListEventArgs<T>(new[] { item }));
        }
    }
}
