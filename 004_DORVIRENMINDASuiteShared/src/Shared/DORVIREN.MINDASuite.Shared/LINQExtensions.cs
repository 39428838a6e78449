using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDASuite.Core.Utilities
{
    public static class LINQExtensions
    {   
        /// <summary>
        /// Break an IEnumerable into a batch of sets.
        /// </summary>
        /// <typeparam name="TSource">Enumerable type</typeparam>
        /// <param name="source">Input enumerable</param>
        /// <param name="batchSize">Size of batches to create</param>
        /// <returns>Batched enumerable of enumerations</returns>
        public static IEnumerable<IEnumerable<TSource>> Batch<TSource>(this IEnumerable<TSource> source, int batchSize)
        {

            TSource[] bucket = null;
            var count = 0;

            foreach (var item in source)
            {
                if (bucket == null)
                {
                    bucket = new TSource[batchSize];
                }

                bucket[count++] = item;
                if (count != batchSize)
                {
                    continue;
                }

                yield return bucket;

                bucket = null;
                count = 0;
            }

            // Return the last bucket with all remaining elements
            if (bucket != null && count > 0)
            {
                yield return bucket.Take(count);
            }
        }
    }
}
