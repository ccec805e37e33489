using System.Collections;

namespace PelsaVik.Core.CommonTypes.Extentions
{
    /// <summary>
    /// Extension methods of the common types.
    /// </summary>
    public static class Extentions
    {
        /// <summary>
        /// Indicates whether the sequence (an array, a list or a string) is null or holds no item.
        /// </summary>
        /// <param name="source">The sequence to check.</param>
        /// <returns>true when the sequence is null or empty.</returns>
        public static bool IsNullOrEmpty(this IEnumerable source)
        {
            return source == null || !source.GetEnumerator().MoveNext();
        }
    }
}
