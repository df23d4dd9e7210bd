/*
 * Checks how the plug-in's report params turn a stored custom report or schedule into a SQL
 * condition, a table of report parameters, and a sort clause. Filters and schedules are built from
 * XML tabs by MakeFilter and MakeSchedule, or read from the test data with FindFilter. The
 * conditions of filterUsbOnReception in that data are UsbConditions joined to November2026.
 */
using System;
using LandeNo;
using reporterCRMI;
using Xunit;

namespace PRINODOR.Tests
{
	// The conditions, parameters and sort order of custom and scheduled reports.
	public class ReportParamsTests : PluginDataTest
	{
		/// <summary>
		/// The two general conditions stored for filterUsbOnReception, each in parentheses, joined
		/// by AND and wrapped in one more pair.
		/// </summary>
		private const string UsbConditions = "( ([AGENT_LOGS].[COMPUTER_NAME] = 'RECEPTION-01') AND ([AGENT_LOGS].[CONN_PORT] LIKE '%USB%'))";
		/// <summary>
		/// A whole-month bound, from the first day at midnight to the last day at 23:59:59.
		/// </summary>
		private static readonly string November2026 = " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= " + OADate(new DateTime(2026, 11, 1))
			+ " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= " + OADate(new DateTime(2026, 11, 30, 23, 59, 59));
		/// <summary>
		/// In the tests below this tab gives the same period as November2026.
		/// </summary>
		private const string MonthTab = "<tab name=\"tabPeriod\" selectedType=\"2\" monthYear=\"2026\" monthMonth=\"10\" />";
		/// <summary>
		/// The half in rangeLast makes the range end twelve hours after its start, as
		/// ParametersOfTheFiltersPeriod checks.
		/// </summary>
		private const string RangeTab = "<tab name=\"tabPeriod\" selectedType=\"3\" rangeFirst=\"46023\" rangeLast=\"46023.5\" />";

		private readonly PlugInClass m_plugin = new PlugInClass();

		private static string Query(string name, string condition, string op, string value)
		{
			// Builds one tabGeneral query. The operator joins it to the query before it, and the
			// value is inserted as it is, so it must be valid XML text.
			return "<query name=\"" + name + "\" stringcondition=\"" + condition + "\" operator=\"" + op + "\">" + value + "</query>";
		}

		[Fact]
		public void CustomReportConditionsAreItsFiltersAndItsPeriod()
		{
			string[] conditions = m_plugin.GetReportParams().GetDataParam(m_plugin, FindFilter("filterUsbOnReception"));

			Assert.Equal(UsbConditions + " AND " + November2026, conditions[0]);
		}

		[Fact]
		public void ConditionValuesAreEscaped()
		{
			Filter filter = MakeFilter("<tab name=\"tabGeneral\">" + Query("User", "is", "", "O'Brien [x] 50%*#") + "</tab>");

			// Values are escaped for LIKE: a quote is doubled, and each of [, ], %, * and # is
			// wrapped in brackets, so [x] becomes [[]x[]].
			Assert.Equal(" ([AGENT_LOGS].[USERNAME] = 'O''Brien [[]x[]] 50[%][*][#]')", ReportParamsClass.GetTabGeneralDataParam("Custom", filter, new PluginConfig("mainPluginPRINODORId").FilterQueriesFile));
		}

		[Fact]
		public void UnknownQueryOrConditionIsLeftOut()
		{
			// Printer is not a known query and sounds like is not a known condition, so both are
			// dropped. The kept query keeps its own OR, which then leads the text.
			Filter filter = MakeFilter("<tab name=\"tabGeneral\">" + Query("Printer", "is", "", "x") + Query("User", "sounds like", "AND", "x")
				+ Query("User", "contains", "OR", "anna") + "</tab>" + MonthTab);

			Assert.Equal(" OR ([AGENT_LOGS].[USERNAME] LIKE '%anna%') AND " + November2026, m_plugin.GetReportParams().GetDataParam(m_plugin, filter)[0]);
		}

		[Fact]
		public void MissingPeriodGivesTheFiltersAlone()
		{
			Filter filter = MakeFilter("<tab name=\"tabGeneral\">" + Query("User", "is", "", "anna") + "</tab>");

			// With no period tab, no AND and no period bounds follow the conditions.
			Assert.Equal(" ([AGENT_LOGS].[USERNAME] = 'anna')", m_plugin.GetReportParams().GetDataParam(m_plugin, filter)[0]);
		}

		[Fact]
		public void ParametersOfACustomReport()
		{
			// Rows are parameters and column 1 holds their values: 1, title, description, the
			// readable conditions one per line, period start, period end, and user name. The
			// Yesterday run sets the period here, although the filter stores a period of its own.
			string[,] values = m_plugin.GetReportParams().GetParametersValues(FindFilter("filterUsbOnReception"), "PRINODOR3_Yesterday");

			Assert.Equal("1", values[0, 1]);
			Assert.Equal("USB devices at the reception", values[1, 1]);
			Assert.Equal("USB devices used on the reception computer", values[2, 1]);
			Assert.Equal("Computer is RECEPTION-01\nAND Connection port contains USB", values[3, 1]);
			Assert.Equal(DateTime.Today.AddDays(-1).ToString(), values[4, 1]);
			Assert.Equal(DateTime.Today.AddSeconds(-1).ToString(), values[5, 1]);
			Assert.Equal(Environment.UserName, values[6, 1]);
		}

		[Theory]
		[InlineData(MonthTab, "2026-11-01T00:00:00", "2026-11-30T23:59:59")]
		[InlineData("<tab name=\"tabPeriod\" selectedType=\"1\" dayDate=\"46023.75\" />", "2026-01-01T00:00:00", "2026-01-01T23:59:59")]
		[InlineData(RangeTab, "2026-01-01T00:00:00", "2026-01-01T12:00:00")]
		public void ParametersOfTheFiltersPeriod(string periodTab, string from, string to)
		{
			// With Custom the filter's own period tab is used: a whole month, a single day whose
			// time part is dropped (dayDate .75 still starts at midnight), or the exact range.
			string[,] values = m_plugin.GetReportParams().GetParametersValues(MakeFilter(periodTab), "Custom");

			Assert.Equal(DateTime.Parse(from).ToString(), values[4, 1]);
			Assert.Equal(DateTime.Parse(to).ToString(), values[5, 1]);
		}

		[Fact]
		public void ParametersWithoutAPeriodTypeAreRefused()
		{
			// A selectedType that is not a known number gives null for the whole table.
			Assert.Null(m_plugin.GetReportParams().GetParametersValues(MakeFilter("<tab name=\"tabPeriod\" selectedType=\"relative\" />"), "Custom"));
		}

		[Fact]
		public void ParametersOfAScheduledReport()
		{
			ScheduleSettings schedule = MakeSchedule("repPlugInDeviceAccess", "<tab name=\"tabGeneral\" reportTitle=\"Weekly\" />" + RangeTab);

			// For a schedule, row 2 is Scheduled instead of a description, the title comes from
			// the schedule's tabGeneral, and the period comes from its tabPeriod.
			string[,] values = m_plugin.GetReportParams().GetParametersValues(schedule, "Custom", FindFilter("defaultDeviceAccess"));

			Assert.Equal("Scheduled", values[2, 1]);
			Assert.Equal("Weekly", values[1, 1]);
			Assert.Equal(new DateTime(2026, 1, 1).ToString(), values[4, 1]);
			Assert.Equal(new DateTime(2026, 1, 1, 12, 0, 0).ToString(), values[5, 1]);
		}

		[Fact]
		public void ParametersOfAScheduledCustomReportTakeTheFiltersPeriod()
		{
			ScheduleSettings schedule = MakeSchedule("filterUsbOnReception", "<tab name=\"tabGeneral\" reportTitle=\"Weekly\" />" + RangeTab);

			string[,] values = m_plugin.GetReportParams().GetParametersValues(schedule, "Custom", FindFilter("filterUsbOnReception"));

			// When the schedule's parent is a custom report, the report's own period is used
			// instead of the schedule's range.
			Assert.Equal(new DateTime(2026, 11, 1).ToString(), values[4, 1]);
		}

		[Fact]
		public void ScheduledReportConditions()
		{
			ScheduleSettings schedule = MakeSchedule("repPlugInDeviceAccess", RangeTab);
			string range = " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= " + OADate(new DateTime(2026, 1, 1))
				+ " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= " + OADate(new DateTime(2026, 1, 1, 12, 0, 0));

			// A schedule on a tool takes the conditions of the filter passed in together with its
			// own range; a schedule on the custom report keeps the report's period.
			Assert.Equal(UsbConditions + " AND " + range, m_plugin.GetReportParams().GetDataParam(m_plugin, schedule, "", "DB_MSACCESS", FindFilter("filterUsbOnReception"))[0]);
			schedule = MakeSchedule("filterUsbOnReception", RangeTab);
			Assert.Equal(UsbConditions + " AND " + November2026, m_plugin.GetReportParams().GetDataParam(m_plugin, schedule, "", "DB_MSACCESS", FindFilter("filterUsbOnReception"))[0]);
		}

		/// <summary>
		/// sortSelected indexes into sortFields: date maps to MESSAGE_TIMESTAMP and device_class to
		/// the class name. An empty direction leaves a trailing space, and an unmapped field gives
		/// empty text. An index past the list, or the list disabled, gives null.
		/// </summary>
		[Theory]
		[InlineData("computer,user,date", "2", "descending", " ORDER BY [MESSAGE_TIMESTAMP] DESC")]
		[InlineData("computer,device_class", "1", "ascending", " ORDER BY [DEVICE_CLASSES].[NAME] ASC")]
		[InlineData("computer,user", "0", "", " ORDER BY [COMPUTER_NAME] ")]
		[InlineData("computer,serial", "1", "ascending", "")]
		[InlineData("computer,user", "2", "ascending", null)]
		[InlineData("disabled", "0", "ascending", null)]
		public void SortOrder(string fields, string selected, string direction, string expected)
		{
			string tab = "<tab name=\"tabGeneral\" sortFields=\"" + fields + "\" sortSelected=\"" + selected + "\" sortDirection=\"" + direction + "\" />";

			Assert.Equal(expected, ReportParamsClass.GetSortConditionParam(MakeFilter(tab)));
			// The same tab must give the same clause in a filter and in a schedule.
			Assert.Equal(expected, ReportParamsClass.GetSortConditionParam(MakeSchedule("repPlugInDeviceAccess", tab)));
		}
	}
}
