using System.Collections.Generic;

namespace DORVIREN.MINDASuite.Core.Utilities
{
    /// <summary>
    /// Orders sequences item by item, the shorter first when one starts the other; items of different types
    /// (numbers and text of a split name) put the non-text first, so "Paddock 2" comes before "Paddock 10".
    /// </summary>
    public class EnumerableComparer<T> : IComparer<IEnumerable<T>>
    {
        public int Compare(IEnumerable<T> x, IEnumerable<T> y)
        {
            using (var xItems = x.GetEnumerator())
            using (var yItems = y.GetEnumerator())
            {
                while (true)
                {
                    var hasX = xItems.MoveNext();
                    var hasY = yItems.MoveNext();
                    if (!hasX || !hasY)
                    {
                        return hasX.CompareTo(hasY);
                    }

                    var result = CompareItems(xItems.Current, yItems.Current);
                    if (result != 0)
                    {
                        return result;
                    }
                }
            }
        }

        private static int CompareItems(T x, T y)
        {
            if (x is null || y is null || x.GetType() == y.GetType())
            {
                return Comparer<T>.Default.Compare(x, y);
            }

            if (x is string != y is string)
            {
                return x is string ? 1 : -1;
            }

            return string.CompareOrdinal(x.ToString(), y.ToString());
        }
    }
}
