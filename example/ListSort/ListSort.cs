// The short example of BelroRo.ListViewItemComparer: a ListView of a few rows; clicking a column
// header sorts the rows by that column, ascending, then descending on the next click.
namespace ListSort
{
	using System;
	using System.Windows.Forms;
	using BelroRo;

	public class ListSortForm : Form
	{
		private readonly ListView m_list = new ListView { View = View.Details, Dock = DockStyle.Fill, FullRowSelect = true };
		private int m_nColumn = -1;
		private SortOrder m_order = SortOrder.None;

		[STAThread]
		public static void Main()
		{
			Application.Run(new ListSortForm());
		}

		public ListSortForm()
		{
			Text = "ListViewItemComparer";
			Width = 520;
			Height = 240;
			m_list.Columns.Add("Date", 120);
			m_list.Columns.Add("Computer", 160);
			m_list.Columns.Add("Device", 200);
			AddRow(new DateTime(2024, 2, 3), "RECEPTION-01", "USB stick");
			AddRow(new DateTime(2024, 10, 1), "ACCOUNTS-02", "Printer");
			AddRow(new DateTime(2023, 12, 25), "LAB-07", "Camera");
			AddRow(new DateTime(2024, 1, 15), "BOARDROOM", "Smartphone");
			m_list.ColumnClick += OnColumnClick;
			Controls.Add(m_list);
		}

		// Dates are written in the current culture, which is how ListViewItemComparer reads them.
		private void AddRow(DateTime date, string computer, string device)
		{
			m_list.Items.Add(new ListViewItem(new[] { date.ToShortDateString(), computer, device }));
		}

		private void OnColumnClick(object sender, ColumnClickEventArgs e)
		{
			m_order = e.Column == m_nColumn && m_order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
			m_nColumn = e.Column;
			ListViewItemComparer.SortList(m_list, e.Column, m_order);
		}
	}
}
