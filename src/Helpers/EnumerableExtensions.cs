using System;
using System.Collections.Generic;

namespace ZalnoVex.AnalysisApplication.Helpers
{
    /// <summary>
    /// Small helpers on sequences and lists.
    /// </summary>
    public static class EnumerableExtensions
    {
        #region Methods
        /// <summary>
        /// Runs <paramref name="action"/> on each item.
        /// </summary>
        public static void ForEachDo<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// A new list of the items converted one by one, in order.
        /// </summary>
        public static List<TOut> ConvertAll<TIn, TOut>(this IReadOnlyList<TIn> items, Converter<TIn, TOut> converter)
        {
            List<TOut> result = new List<TOut>(items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                result.Add(converter(items[i]));
            }

            return result;
        }
        #endregion Methods
    }
}
