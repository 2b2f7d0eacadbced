using System;
using System.Collections.Generic;

namespace VisualSafeMove2Common.Collections
{
    /// <summary>
    /// A list with a maximum size that raises events for the items added and removed; with unique
    /// items, an item already held is not added again.
    /// </summary>
    public class NotificationList<T> : NotificationEnumerable<T>
    {
        private readonly int maxCount;
        private readonly bool uniqueItems;

        public NotificationList(int maxCount, bool uniqueItems)
        {
            this.maxCount = maxCount;
            this.uniqueItems = uniqueItems;
        }

        public void Add(T item)
        {
            AddRange(new[] { item });
        }

        /// <summary>
        /// Adds the items at the end; nothing is added when they would pass the maximum size.
        /// </summary>
        /// <exception cref="InvalidOperationException">The list would hold more than its maximum.</exception>
        public virtual void AddRange(IEnumerable<T> itemsToAdd)
        {
            var added = new List<T>();
            foreach (var item in itemsToAdd)
            {
                if (!uniqueItems || !(items.Contains(item) || added.Contains(item)))
                {
                    added.Add(item);
                }
            }
            if (added.Count == 0)
            {
                return;
            }
            if (items.Count + added.Count > maxCount)
            {
                throw new InvalidOperationException("The list cannot hold more than " + maxCount + " items");
            }
            items.AddRange(added);
            OnAdded(added);
        }

        /// <summary>
        /// Removes the item; returns false, raising nothing, when the list does not hold it.
        /// </summary>
        public virtual bool Remove(T item)
        {
            int index = items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            items.RemoveAt(index);
            OnRemoved(item, index);
            return true;
        }
    }
}
