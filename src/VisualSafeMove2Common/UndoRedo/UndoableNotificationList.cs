/*
 * Extends the notification list so that each item added or removed is recorded on the parent as an
 * ItemChange that keeps the item's index. Undoing an add or redoing a remove calls TakeOut. The
 * reverse calls PutBack, which inserts the item again at its index, clipped to the current count.
 * Items that implement IUndoableCollectionItem get their ContainingCollection set, and are told of
 * each move that undo or redo makes.
 */
using System.Collections.Generic;
using RobotStudio.API.Core;
using VisualSafeMove2Common.Collections;

namespace VisualSafeMove2Common.UndoRedo
{
    /// <summary>
    /// A <see cref="NotificationList{T}"/> that records each add and remove on its parent. Undo
    /// and redo take the item out again or put it back at its place.
    /// </summary>
    public class UndoableNotificationList<T> : NotificationList<T>
    {
        private readonly IUndoableObject parent;

        public UndoableNotificationList(IUndoableObject parent, int maxCount, bool uniqueItems)
            : base(maxCount, uniqueItems)
        {
            this.parent = parent;
        }

        public override void AddRange(IEnumerable<T> itemsToAdd)
        {
            int first = Count;
            // The base skips duplicates in a unique list, and throws before adding anything when
            // the maximum would be passed, so nothing is then recorded.
            base.AddRange(itemsToAdd);
            // The added items are appended, so they are the ones from the old count on.
            for (int index = first; index < Count; index++)
            {
                SetContainingCollection(this[index], true);
                // For example, when a list of 3 gains 2 items, changes are recorded at indices 3
                // and 4.
                parent.AddUndoChange(new ItemChange(this, this[index], index, true));
            }
        }

        public override bool Remove(T item)
        {
            // The index is taken before removal, so that undo can put the item back where it was.
            int index = IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            TakeOut(item);
            parent.AddUndoChange(new ItemChange(this, item, index, false));
            return true;
        }

        private void SetContainingCollection(T item, bool contained)
        {
            if (item is IUndoableCollectionItem collectionItem)
            {
                collectionItem.ContainingCollection = contained ? this : null;
            }
        }

        private void TakeOut(T item)
        {
            // This calls the base Remove and not the override, so an undo or redo records no new
            // change.
            base.Remove(item);
            SetContainingCollection(item, false);
            (item as IUndoableCollectionItem)?.OnUndoRedoRemovedFromCollection();
        }

        private void PutBack(T item, int index)
        {
            // Min clips the index: an item recorded at index 5 goes back at the end of a list that
            // now holds 3. AddRange is bypassed, so size and uniqueness are not checked.
            items.Insert(System.Math.Min(index, Count), item);
            // OnAdded runs after the insert, so that its IndexOf finds the item's new position.
            OnAdded(new[] { item });
            SetContainingCollection(item, true);
            (item as IUndoableCollectionItem)?.OnUndoRedoReInsertedIntoCollection();
        }

        private class ItemChange : IUndoChange
        {
            private readonly UndoableNotificationList<T> list;
            private readonly T item;
            private readonly int index;
            private readonly bool wasAdded;

            public ItemChange(UndoableNotificationList<T> list, T item, int index, bool wasAdded)
            {
                this.list = list;
                this.item = item;
                this.index = index;
                this.wasAdded = wasAdded;
            }

            public void Undo()
            {
                // Undo does the opposite of the recorded action: an add is taken out and a remove
                // is put back.
                Apply(!wasAdded);
            }

            public void Redo()
            {
                Apply(wasAdded);
            }

            public void OnCloseDeltaState()
            {
            }

            public void OnReopenDeltaState()
            {
            }

            private void Apply(bool add)
            {
                if (add)
                {
                    list.PutBack(item, index);
                }
                else
                {
                    list.TakeOut(item);
                }
            }
        }
    }
}
