// Stand-in for the maker's custom reports wizard (Reporter.CustomReports): one page with the
// fields that its type needs, OK and Cancel. It writes custom reports to the plug-in's data file,
// scheduled reports to the host's schedule file, and a custom date range to the filter in memory.
namespace Reporter.CustomReports
{
	using System;
	using System.Drawing;
	using System.Globalization;
	using System.Windows.Forms;
	using reporterCRMI;

	public enum WizardType { NewFilter, EditFilter, NewScheduledReport, NewScheduledFilter, EditScheduledReport, EditInstantSchedule, EditInstantScheduleCustom }

	public class WizardData
	{
		public WizardType Type;
		public string FilterId;
		public FilterFramework FilterFramework;
		public FilterQuery FilterQuery;
		public Filter UseFilter;
		public string ScheduleId, ApplicationId, ApplicationName, DataFileName, QueryId;
		public string ReportId, ReportName, ReportDescription, ReportTitle, ReportParentId, ReportFile, ReportFileSQL, ReportIconIndex;
		public Bitmap ReportIcon;
		public ScheduleSettings ScheduleSettings;
		private string m_sScheduleFileName;

		public WizardData(WizardType type)
		{
			Type = type;
		}

		public WizardData(WizardType type, string filterId) : this(type)
		{
			FilterId = filterId;
		}

		public string ScheduleFileName
		{
			get { return m_sScheduleFileName; }
			set
			{
				m_sScheduleFileName = value;
				Framework schedule = new Framework();
				schedule.SetXMLFileName(value);
				ScheduleSettings = schedule.ScheduleReports;
			}
		}
	}

	public class CustomReportsWizard : Form
	{
		public delegate WizardData PassControl(object sender);
		public PassControl passControl;

		private static readonly string[] Periods = { "Today", "Yesterday", "Last 7 days", "Last 30 days" };
		private static readonly CultureInfo EnUs = new CultureInfo("en-US", false);
		private WizardData m_data;
		private string m_sError = "";
		private readonly Label m_message = new Label { Left = 12, Top = 130, Width = 360, ForeColor = Color.Red };
		private TextBox m_name;
		private ComboBox m_period;
		private DateTimePicker m_first, m_last;

		public CustomReportsWizard(ResStrings strings, WizardData data)
		{
			m_data = data;
			Text = "PRINODOR Reports Wizard";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ClientSize = new Size(384, 200);
			Button ok = new Button { Text = "OK", Name = "OK", Left = 210, Top = 160 };
			Button cancel = new Button { Text = "Cancel", Name = "Cancel", Left = 295, Top = 160, DialogResult = DialogResult.Cancel };
			ok.Click += OnOk;
			Controls.AddRange(new Control[] { ok, cancel, m_message });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public string GetError()
		{
			return m_sError;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (passControl != null)
				m_data = passControl(this);
			if (m_data == null)
			{
				m_sError = "The wizard got no data for its report.";
				DialogResult = DialogResult.Abort;
				return;
			}

			switch (m_data.Type)
			{
				case WizardType.NewFilter:
					m_name = AddField("Custom report name:", new TextBox(), 0);
					break;
				case WizardType.EditFilter:
					m_name = AddField("Custom report name:", new TextBox(), 0);
					m_name.Text = m_data.FilterFramework.FindFilter(m_data.FilterId).GetProperty("name", false);
					break;
				case WizardType.EditInstantSchedule:
				case WizardType.EditInstantScheduleCustom:
					m_first = AddField("From:", new DateTimePicker(), 0);
					m_last = AddField("To:", new DateTimePicker(), 1);
					break;
				default:
					m_name = AddField("Description:", new TextBox(), 0);
					m_period = AddField("Period:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 1);
					m_period.Items.AddRange(Periods);
					m_period.SelectedIndex = 0;
					if (m_data.Type == WizardType.EditScheduledReport && m_data.ScheduleSettings.MoveToReport(m_data.ScheduleId))
					{
						m_name.Text = m_data.ScheduleSettings.GetProperty("description");
						m_data.ScheduleSettings.SetScheduledWorkingNode("tabPeriod");
						int relativeVal;
						if (int.TryParse(m_data.ScheduleSettings.GetProperty("relativeVal"), out relativeVal) && relativeVal >= 0 && relativeVal < Periods.Length)
							m_period.SelectedIndex = relativeVal;
					}
					break;
			}
		}

		private T AddField<T>(string label, T field, int row) where T : Control
		{
			Controls.Add(new Label { Text = label, Left = 12, Top = 20 + row * 40, Width = 120 });
			field.Left = 135;
			field.Top = 16 + row * 40;
			field.Width = 230;
			Controls.Add(field);
			return field;
		}

		private void OnOk(object sender, EventArgs e)
		{
			if (m_name != null && m_name.Text.Trim().Length == 0)
			{
				m_message.Text = "Please enter a name.";
				return;
			}

			string id = DateTime.Now.Ticks.ToString();
			ScheduleSettings schedule = m_data.ScheduleSettings;
			switch (m_data.Type)
			{
				case WizardType.NewFilter:
					Filter filter = m_data.FilterFramework.AddFilter("filter" + id, m_name.Text.Trim());
					filter.SetProperty("imageIndex", false, m_data.ReportIconIndex);
					filter.SaveFilters(m_data.DataFileName);
					m_data.FilterId = "filter" + id;
					break;
				case WizardType.EditFilter:
					filter = m_data.FilterFramework.FindFilter(m_data.FilterId);
					filter.SetProperty("name", false, m_name.Text.Trim());
					filter.SaveFilters(m_data.DataFileName);
					break;
				case WizardType.NewScheduledReport:
				case WizardType.NewScheduledFilter:
					schedule.AddReport("sched" + id);
					schedule.SetProperty("parentID", m_data.ReportId);
					schedule.SetProperty("applicationID", m_data.ApplicationId);
					m_data.ScheduleId = "sched" + id;
					SaveSchedule(schedule);
					break;
				case WizardType.EditScheduledReport:
					schedule.MoveToReport(m_data.ScheduleId);
					SaveSchedule(schedule);
					break;
				default:
					m_data.UseFilter.SelectTab("tabPeriod");
					m_data.UseFilter.SetProperty("selectedType", true, "3");
					m_data.UseFilter.SetProperty("rangeFirst", true, m_first.Value.Date.ToOADate().ToString(EnUs));
					m_data.UseFilter.SetProperty("rangeLast", true, m_last.Value.Date.AddSeconds(86399).ToOADate().ToString(EnUs));
					break;
			}
			DialogResult = DialogResult.OK;
		}

		private void SaveSchedule(ScheduleSettings schedule)
		{
			schedule.SetProperty("description", m_name.Text.Trim());
			schedule.SetScheduledWorkingNode("tabGeneral");
			schedule.SetProperty("reportTitle", m_data.ReportTitle);
			schedule.SetScheduledWorkingNode("tabPeriod");
			schedule.SetProperty("selectedType", "0");
			schedule.SetProperty("relativeVal", m_period.SelectedIndex.ToString());
			schedule.SaveConfigFile(m_data.ScheduleFileName);
		}
	}
}
