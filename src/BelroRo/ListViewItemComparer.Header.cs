namespace BelroRo
{
    internal partial class ListViewItemComparer
    {
        // Shows the image of the header image list (see SetHeaderImageList) on a column header:
        // SortList uses 1 for ascending, 2 for descending and 3 for an unsorted column.
        static public void SetHeaderImage(System.Windows.Forms.ColumnHeader header, int imageIndex)
        {
            // The index is looked up in whatever image list the header holds.
            header.ImageIndex = imageIndex;
        }
    }
}
