using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PelsaVik.Utils.Config
{
    /// <summary>
    /// Extended ListView class, which implements the sorting and column swap functions.
    /// </summary>
    public class ListViewEx : ListView
    {
        #region Initializer

        /// <summary>
        /// Initializes a new instance of the ListViewEx class.
        /// </summary>
        public ListViewEx()
        {
            // AllowDrop is set through this property, so drag and drop is enabled from the start.
            IsAllowRowReorder = true;
            base.OwnerDraw = true;
            base.View = View.Details;
        }

        #endregion

        #region Fields

        /// <summary>
        /// The drag payload started in OnItemDrag. Drag-over and drag-enter only accept data whose
        /// string value equals this.
        /// </summary>
        private const string cReorder = "Reorder";

        /// <summary>Enables the swapping of rows.</summary>
        private bool _allowRowReorder = true;

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the value, which indicates, that it is possible to change rows in ListView with drag&drop.
        /// </summary>
        public bool IsAllowRowReorder
        {
            get
            {
                return _allowRowReorder;
            }
            set
            {
                _allowRowReorder = value;
                AllowDrop = value;
            }
        }

        /// <summary>
        /// Hides or sets the value, that determines, whether drawing method.
        /// </summary>
        [Browsable(false)]
        public new bool OwnerDraw
        {
            get
            {
                return base.OwnerDraw;
            }
        }

        /// <summary>
        /// Hides or sets the value that determines, how items are displayed in ListView control.
        /// </summary>
        [Browsable(false)]
        public new View View
        {
            get
            {
                return base.View;
            }
        }

        /// <summary>
        /// Hides or sets the value, which indicates, that items are organized in ListView control.
        /// </summary>
        public new SortOrder Sorting
        {
            // Built-in sorting is always off. Any value assigned is replaced with None, so item
            // order is only what reordering produces.
            get
            {
                return SortOrder.None;
            }
            set
            {
                base.Sorting = SortOrder.None;
            }
        }


        #endregion


        #region Methods

        /// <summary>
        /// Clears sort images into column.
        /// </summary>
        public void ClearSortImagesIntoColumn()
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                // Resets every column header to image index 0.
                Columns[i].ImageIndex = 0;
            }
        }

        /// <summary>
        /// Disables the default sort.
        /// </summary>
        public void DisableDefaultSort()
        {
            ClearSortImagesIntoColumn();
            // Without this, an active sorter would re-sort the items and undo the order produced
            // by the drop.
            ListViewItemSorter = new EmptyComparer();
        }

        /// <summary>
        /// Raises the DragDrop event when the drag-and-drop operation is completed.
        /// </summary>
        /// <param name="drgevent">A DragEventArgs that includes the event data.</param>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            if (drgevent == null)
            {
                return;
            }

            DisableDefaultSort();
            base.OnDragDrop(drgevent);

            if (!IsAllowRowReorder || (SelectedItems.Count == 0))
            {
                return;
            }

            Point pos = PointToClient(new Point(drgevent.X, drgevent.Y));
            ListViewItem dragToItem = GetItemAt(pos.X, pos.Y);

            if (dragToItem == null)
            {
                return;
            }

            int dropIndex = dragToItem.Index;

            // When dropping below the first selected item, the insert goes after the target row,
            // so the target ends up above the moved rows.
            if (dropIndex > SelectedItems[0].Index)
            {
                dropIndex++;
            }

            ArrayList selectedItems = new ArrayList(SelectedItems.Count);

            foreach (ListViewItem listViewItem in SelectedItems)
            {
                // Clones are inserted before the originals are removed, so dropIndex stays valid
                // while inserting.
                selectedItems.Add(listViewItem.Clone());
            }


            // Inserting in reverse at one index keeps the selected rows in their original relative
            // order.
            for (int i = selectedItems.Count - 1; i >= 0; i--)
            {
                ListViewItem listViewItem = (ListViewItem)selectedItems[i];
                Items.Insert(dropIndex, listViewItem);
            }

            // The originals remain selected while the clones are not, so only the originals are
            // removed here.
            foreach (ListViewItem removeItem in SelectedItems)
            {
                Items.Remove(removeItem);
            }
        }

        /// <summary>
        /// Raises the DragOver event when an object is dragged into the control's bounds.
        /// </summary>
        /// <param name="drgevent">A DragEventArgs that includes the event data.</param>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            if (drgevent == null)
            {
                return;
            }

            if (SetEffect(drgevent))
            {
                return;
            }

            Point cp = PointToClient(new Point(drgevent.X, drgevent.Y));
            ListViewItem dragToItem = GetItemAt(cp.X, cp.Y);

            if (dragToItem == null)
            {
                drgevent.Effect = DragDropEffects.None;
                return;
            }

            foreach (ListViewItem item in SelectedItems)
            {
                // Dropping onto one of the rows being dragged is refused.
                if (item.Index == dragToItem.Index)
                {
                    drgevent.Effect = DragDropEffects.None;
                    dragToItem.EnsureVisible();

                    return;
                }
            }

            base.OnDragOver(drgevent);

            if (((string)drgevent.Data.GetData(cReorder.GetType())).CompareTo(cReorder) == 0)
            {
                drgevent.Effect = DragDropEffects.Move;
                dragToItem.EnsureVisible();
            }
            else
            {
                drgevent.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Raises the DragEnter event when an object is dragged into the control's bounds.
        /// </summary>
        /// <param name="drgevent">A DragEventArgs that includes the event data.</param>
        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            if (drgevent == null)
            {
                return;
            }

            base.OnDragEnter(drgevent);

            if (SetEffect(drgevent))
            {
                return;
            }

            if (((string)drgevent.Data.GetData(cReorder.GetType())).CompareTo(cReorder) == 0)
            {
                drgevent.Effect = DragDropEffects.Move;
            }
            else
            {
                drgevent.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Raises the ItemDrag event.
        /// </summary>
        /// <param name="e">An ItemDragEventArgs that contains the event data.</param>
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);

            if (!IsAllowRowReorder)
            {
                return;
            }

            DoDragDrop(cReorder, DragDropEffects.Move);
        }

        /// <summary>
        /// Occurs when a ColumnHeader must be drawn.
        /// </summary>
        /// <param name="e">A DrawListViewColumnHeaderEventArgs that contains event data.</param>
        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Headers are drawn by the system; only rows are custom painted.
            e.DrawDefault = true;
            base.OnDrawColumnHeader(e);
        }

        /// <summary>
        /// Raises the DrawSubItem event.
        /// </summary>
        /// <param name="e">A DrawListViewSubItemEventArgs that contains the event data.</param>
        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            base.OnDrawSubItem(e);

            e.DrawBackground();
            e.DrawText(TextFormatFlags.VerticalCenter);

            // Selected rows get a 2-pixel highlight frame inset by 1 pixel, drawn on top of the
            // background and text painted above.
            if (e.Item.Selected)
            {
                Rectangle rect = e.Item.Bounds;
                rect.Inflate(-1, -1);

                using (Pen pen = new Pen(SystemColors.Highlight, 2f))
                {
                    e.Graphics.DrawRectangle(pen, rect);
                }
            }
        }

        // Sets the effect of drag and drop.
        private bool SetEffect(DragEventArgs e)
        {
            // Returns true when the drop is refused and the effect is already set, so the caller
            // stops there.
            if (!IsAllowRowReorder || !e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effect = DragDropEffects.None;
                return true;
            }

            return false;
        }


        #endregion

    }
}
