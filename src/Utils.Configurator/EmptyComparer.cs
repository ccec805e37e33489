using System.Collections;

namespace PelsaVik.Utils.Config
{
    /// <summary>
    /// Comparer which treats all items as equal, so no sorting takes place.
    /// </summary>
    public class EmptyComparer : IComparer
    {
        /// <summary>
        /// Initializes a new instance of the EmptyComparer class.
        /// </summary>
        public EmptyComparer()
        {
        }

        /// <summary>
        /// Compares two objects and always reports them as equal.
        /// </summary>
        /// <param name="x">First object to be compared</param>
        /// <param name="y">Second object to be compared</param>
        /// <returns>Always "0".</returns>
        int IComparer.Compare(object x, object y)
        {
            return 0;
        }
    }
}
