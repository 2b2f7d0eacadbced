using System;
using System.Collections.Generic;
using System.Linq;

namespace VisualSafeMove2Common.Events
{
    /// <summary>
    /// Carries the items that were added to or removed from a list.
    /// </summary>
    public class ListEventArgs<T> : EventArgs
    {
        public IEnumerable<T> Items { get; private set; }

        public ListEventArgs(IEnumerable<T> items)
        {
            // A copy, so the handlers see the items of this change even if the source changes.
            Items = items.ToList();
        }
    }
}
