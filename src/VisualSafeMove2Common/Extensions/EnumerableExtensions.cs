using System.Collections.Generic;
using System.Linq;

namespace VisualSafeMove2Common.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Whether both hold the same items the same number of times, in any order.
        /// </summary>
        public static bool CollectionEquals<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            var remaining = second.ToList();
            foreach (var item in first)
            {
                if (!remaining.Remove(item))
                {
                    return false;
                }
            }
            return remaining.Count == 0;
        }
    }
}
