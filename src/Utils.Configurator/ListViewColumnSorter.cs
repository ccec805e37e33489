using System;
using System.Collections;
using System.Windows.Forms;

namespace PelsaVik.Utils.Config
{
    /// <summary>
    /// Summery description fro ListViewColumnSorter
    /// </summary>
    public class ListViewColumnSorter : IComparer
    {
        /// <summary>
        /// Specify the <paramref name="SortColumn"/> of ListView of case insensitivity and Compare two values.
        /// </summary>
        private CaseInsensitiveComparer ObjectCompare;

        /// <summary>
        /// Initializes a new instance of the ListViewColumnSorter class.
        /// </summary>
        public ListViewColumnSorter()
        {
            // Initializes column
            SortColumn = 0;
            // Initializes sort order to none
            Order = SortOrder.None;
            // Initialize a case insensitivity and Compare two values
            ObjectCompare = new CaseInsensitiveComparer();
        }

        /// <summary>
        /// This method is inherited from the IComparer interface.
        /// It compares the two objects passed using a case insensitive comparison.
        /// </summary>
        /// <param name="x">First object to be compared</param>
        /// <param name="y">Second object to be compared</param>
        /// <returns>The result of the comparison. "0" if equal, negative if 'x' is less than 'y' and positive if 'x' is greater than 'y'</returns>
        int IComparer.Compare(object x, object y)
        {
            // Compare the two items
            int result;
            ListViewItem itemX = (ListViewItem)x;
            ListViewItem itemY = (ListViewItem)y;
            Int32 intX = 0;
            Int32 intY = 0;

            if (Int32.TryParse(itemX.SubItems[SortColumn].Text, out intX)
                && Int32.TryParse(itemY.SubItems[SortColumn].Text, out intY))
            {
                result = intX.CompareTo(intY);
            }
            else
            {
                result = ObjectCompare.Compare(itemX.SubItems[SortColumn].Text, itemY.SubItems[SortColumn].Text);
            }
            // Calculate correct return value based on object comparison
            switch (Order)
            {
                case SortOrder.Ascending:
                    // Ascending sort is selected, return normal result of compare operation
                    return result;

                case SortOrder.Descending:
                    // Descending sort is selected, return negative result of compare operation
                    return (-result);

                default:
                    // Return '0' to indicate they are equal
                    return 0;
            }
        }

        /// <summary>
        /// Gets or sets the number of the column to which to apply the sorting operation (Defaults to '0').
        /// </summary>
        public int SortColumn
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
        /// </summary>
        public SortOrder Order
        {
            get;
            set;
        }
    }
}
