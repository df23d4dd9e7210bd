/*
 * Sorts ListView rows by one column and marks the column headers. Cell texts are compared as dates
 * when both parse, and as plain strings otherwise. SortList first calls SetHeaderImage on every
 * column, then installs a new comparer holding the column index and direction, sorts, and finally
 * marks the chosen column. SetHeaderImageList uses Win32 messages to attach an image list to the
 * list view's header control.
 */
namespace BelroRo
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    internal partial class ListViewItemComparer : System.Collections.IComparer
    {
        /// <summary>
        /// Subitem index read from both rows; it must exist in every item, because the string
        /// fallback reads the same subitem again.
        /// </summary>
        private int m_nColumn;
        private System.Windows.Forms.SortOrder order;

        [System.Runtime.InteropServices.DllImport("USER32.DLL", EntryPoint = "SendMessage")]
        public static extern System.IntPtr SendMessage(System.IntPtr hwnd, int msg, System.IntPtr wParam, System.IntPtr lParam);

        public ListViewItemComparer()
        {
            this.m_nColumn = 0;
            this.order = System.Windows.Forms.SortOrder.Ascending;
        }
        public ListViewItemComparer(int p_nColumn, System.Windows.Forms.SortOrder order)
        {
            this.m_nColumn = p_nColumn;
            this.order = order;
        }
        public int Compare(object x, object y)
        {
            int result;
            try
            {
                // If either text fails to parse, the catch compares both texts as strings, so a
                // pair where only one cell holds a date is still ordered by string.
                System.DateTime timeX = System.DateTime.Parse(((System.Windows.Forms.ListViewItem)x).SubItems[this.m_nColumn].Text);
                System.DateTime timeY = System.DateTime.Parse(((System.Windows.Forms.ListViewItem)y).SubItems[this.m_nColumn].Text);
                result = System.DateTime.Compare(timeX, timeY);
            }
            catch
            {
                result = string.Compare(((System.Windows.Forms.ListViewItem)x).SubItems[this.m_nColumn].Text, ((System.Windows.Forms.ListViewItem)y).SubItems[this.m_nColumn].Text);

            }
            // Descending flips the sign, so -1 becomes 1.
            if (this.order == System.Windows.Forms.SortOrder.Descending)
                result *= -1;
            return result;
        }

        static public void SetHeaderImageList(System.Windows.Forms.ListView lv, System.Windows.Forms.ImageList il)
        {
            int LVM_FIRST = 0x1000;
            // 0x1000 + 31 gives 0x101F, the message that returns the header control's handle.
            int LVM_GETHEADER = LVM_FIRST + 31;
            System.IntPtr HeaderHwnd = ListViewItemComparer.SendMessage(lv.Handle, LVM_GETHEADER, System.IntPtr.Zero, System.IntPtr.Zero);

            int HDM_FIRST = 0x1200;
            int HDM_SETIMAGELIST = (HDM_FIRST + 8);
            // The image list handle travels in lParam, and wParam is left at zero.
            ListViewItemComparer.SendMessage(HeaderHwnd, HDM_SETIMAGELIST, System.IntPtr.Zero, il.Handle);
        }

        static public void SortList(System.Windows.Forms.ListView lv, int columnIdx, System.Windows.Forms.SortOrder order)
        {
            // Passing 3 to every column first clears the marker that a previous sort left on
            // another column.
            for (int i = 0; i < lv.Columns.Count; i++)
                ListViewItemComparer.SetHeaderImage(lv.Columns[i], 3);
            lv.ListViewItemSorter = new ListViewItemComparer(columnIdx, order);
            lv.Sort();

            // The sorted column then gets 1 for ascending or 2 for descending.
            if (order == System.Windows.Forms.SortOrder.Ascending)
                ListViewItemComparer.SetHeaderImage(lv.Columns[columnIdx], 1);
            else
                ListViewItemComparer.SetHeaderImage(lv.Columns[columnIdx], 2);
        }
    }
}
