using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    public static class ListUtils
    {
        /// <summary>
        /// returns a list of lists with each element combined with each other list
        /// e.g. ((a, b), (1, 2), (x, y)) => ((a, 1, x), (a, 1, y), (a, 2, x), (a, 2, y), (b, 1, x), (b, 1, y), (b, 2, x), (b, 2, y))
        /// </summary>
        public static IEnumerable<IEnumerable<T>> CartesianProduct<T>(this IEnumerable<IEnumerable<T>> sequences)
        {
            IEnumerable<IEnumerable<T>> emptyProduct = new[] { Enumerable.Empty<T>() };
            return sequences.Aggregate(
                emptyProduct,
                (accumulator, sequence) =>
                    from accseq in accumulator
                    from item in sequence
                    select accseq.Concat(new[] { item }));
        }
    }
}
