/*
 * Splits a sequence lazily into consecutive groups of size items, with a shorter final group for
 * any remainder; for example, 5 items with size 2 give [1,2], [3,4], [5].
 */
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDASuite.Core.Utilities
{
    public static class LINQExtensions
    {
        public static IEnumerable<IEnumerable<TSource>> Batch<TSource>(this IEnumerable<TSource> source, int size)
        {
            TSource[] bucket = null;
            var count = 0;

            foreach (var item in source)
            {
                // A fresh array is made for each group, so later items never overwrite a group
                // that was already handed out.
                if (bucket == null)
                    bucket = new TSource[size];

                bucket[count++] = item;
                if (count != size)
                    continue;

                yield return bucket;

                bucket = null;
                count = 0;
            }

            // Return the last bucket with all remaining elements
            if (bucket != null && count > 0)
                yield return bucket.Take(count);
        }
    }
}
