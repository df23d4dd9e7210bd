/*
 * Checks that ListViewItemComparer.SortList orders a details list by date values in a date column
 * and by text in a text column, and that it sets the header image indexes by column and direction.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BelroRo;
using Xunit;

namespace PRINODOR.Tests
{
	public class ListViewItemComparerTests
	{
		private static readonly DateTime[] Dates = { new DateTime(2024, 2, 3), new DateTime(2024, 10, 1), new DateTime(2023, 12, 25) };

		/// <summary>
		/// Returns the second column's texts in their new order, then each column's ImageIndex, so
		/// one string shows both the order and the header marks.
		/// </summary>
		private static string Sorted(ListView list, int column, SortOrder order)
		{
			ListViewItemComparer.SortList(list, column, order);
			return string.Join(",", list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text))
				+ " " + string.Join(",", list.Columns.Cast<ColumnHeader>().Select(c => c.ImageIndex));
		}

		[Fact]
		public void SortListSortsDatesAsDatesAndTextAsText()
		{
			ListView list = new ListView { View = View.Details };
			list.CreateControl();
			list.Columns.Add("Date");
			list.Columns.Add("Computer");
			string[] computers = { "b", "c", "a" };
			for (int i = 0; i < Dates.Length; i++)
				list.Items.Add(new ListViewItem(new[] { Dates[i].ToShortDateString(), computers[i] }));

			// By date value a holds the earliest date and c the latest, so ascending gives a,b,c.
			// The expected image indexes change with both the sorted column and the direction.
			Assert.Equal("a,b,c 1,3", Sorted(list, 0, SortOrder.Ascending));
			Assert.Equal("c,b,a 2,3", Sorted(list, 0, SortOrder.Descending));
			Assert.Equal("c,b,a 3,2", Sorted(list, 1, SortOrder.Descending));
		}
	}
}
