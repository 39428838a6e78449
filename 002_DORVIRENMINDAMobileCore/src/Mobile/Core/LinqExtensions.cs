using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core
{
    public static class LinqExtensions
    {
        // Implements a set difference which returns the difference without re-ordering the first set
        public static IEnumerable<T> ButNot<T>(this IEnumerable<T> original, IEnumerable<T> current)
        {
            foreach (T originalElement in original)
                if (!current.Contains(originalElement))
                    yield return originalElement;
        }

    }
}
