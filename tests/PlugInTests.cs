/*
 * Calls the plug-in directly, with a recording framework in place of the host. Nodes are selected
 * through OnRequest, and the tests then check the menus and toolbar built for each kind of node,
 * the embedded icon, and the SQL built from stored queries. They also check the period conditions
 * for instant runs and what a refused run does. xUnit builds a new instance for each test, so each
 * test gets a new plug-in.
 */
using System;
using System.IO;
using System.Linq;
using CommInterface;
using GfiLogging;
using LandeNo;
using Xunit;

namespace PRINODOR.Tests
{
	// The host's calls into the plug-in.
	public class PlugInTests : PluginDataTest
	{
		private readonly PlugInClass m_plugin = new PlugInClass();
		private readonly RecordingFramework m_framework = new RecordingFramework();

		public PlugInTests()
		{
			m_plugin._Framework = m_framework;
		}

		private IPlugin Select(string id)
		{
			((IPlugin)m_plugin).OnRequest(null, "SelectItem", new object[] { id });
			return m_plugin;
		}

		private static string Names(ActionsCollection actions)
		{
			// Nested actions print as Name(sub,sub), recursively, so a single string compares the
			// whole menu tree.
			return string.Join(",", actions.Select(a => a.Name + (a.SubActions.Count > 0 ? "(" + Names(a.SubActions) + ")" : "")));
		}

		/// <summary>
		/// Custom reports add Edit and Delete and have no date submenu; fav-prefixed nodes offer
		/// only Run and removal. Names are compared exactly, including AddtoFavoritesList on the
		/// custom context menu, which FavoritesTests clicks by that name.
		/// </summary>
		[Theory]
		[InlineData("repPlugInDeviceAccess",
			"Default:Run(Default:RunForToday,Default:RunForYesterday,Default:RunForLast7Days,Default:RunForLast30Days,Default:RunForCustomDateRange),Default:AddToFavoritesList,Default:New(Default:NewCustomReport,Default:NewScheduledReport)",
			"TbDefault:RunForToday,TbDefault:RunForYesterday,TbDefault:RunForLast7Days,TbDefault:RunForLast30Days,TbDefault:RunForCustomDateRange,TbDefault:AddToFavoritesList,TbDefault:NewCustomReport,TbDefault:NewScheduledReport")]
		[InlineData("filterUsbOnReception",
			"Custom:Run,Custom:Edit,Custom:Delete,Custom:AddtoFavoritesList,Custom:New(Custom:NewScheduledReport)",
			"TbCustom:Run,TbCustom:Edit,TbCustom:Delete,TbCustom:AddToFavoritesList,TbCustom:NewScheduledReport")]
		[InlineData("favrepPlugInDeviceAccess",
			"Default:Run(Default:RunForToday,Default:RunForYesterday,Default:RunForLast7Days,Default:RunForLast30Days,Default:RunForCustomDateRange),Default:RemoveFromFavoritesList",
			"TbDefault:RunForToday,TbDefault:RunForYesterday,TbDefault:RunForLast7Days,TbDefault:RunForLast30Days,TbDefault:RunForCustomDateRange,TbDefault:RemoveFromFavoritesList")]
		[InlineData("favfilterUsbOnReception",
			"Custom:Run,Custom:RemoveFromFavoritesList",
			"TbCustom:Run,TbCustom:RemoveFromFavoritesList")]
		public void MenusOfTheSelectedNode(string id, string context, string toolbar)
		{
			ActionsCollection contextActions = Select(id).ContextMenuActions;
			ActionsCollection toolbarActions = Select(id).ToolbarActions;

			Assert.Equal(context, Names(contextActions));
			Assert.Equal(toolbar, Names(toolbarActions));
			Assert.Equal("Run", contextActions[0].Text);
			// Every toolbar action must carry a 16 pixel wide image and a handler.
			Assert.All(toolbarActions, a => Assert.Equal(16, a.Image.Width));
			Assert.All(toolbarActions, a => Assert.NotNull(a.Handler));
		}

		[Fact]
		public void IconIsTheEmbeddedBitmap()
		{
			Assert.Equal(16, m_plugin.GetIcon("report.png").Width);
			Assert.Null(m_plugin.GetIcon(""));
		}

		[Fact]
		public void SqlStringFillsThePlaceholdersForTheDatabaseType()
		{
			// The first condition follows WHERE and the second, the sort text, is appended after
			// it. qryDeviceClasses already has a WHERE, so its condition joins with AND, and its
			// sort placeholder remains because no second entry is given.
			string sql = m_plugin.GetSqlString("qryDeviceAccess", new[] { "[AGENT_LOGS].[USERNAME] = 'anna'", " ORDER BY [USERNAME] ASC" });
			string grouped = m_plugin.GetSqlString("qryDeviceClasses", new[] { "[AGENT_LOGS].[USERNAME] = 'anna'" });

			Assert.StartsWith("SELECT [AGENT_LOGS].[COMPUTER_NAME]", sql);
			Assert.EndsWith("[DEVICE_CLASSES].[ID] WHERE [AGENT_LOGS].[USERNAME] = 'anna' ORDER BY [USERNAME] ASC", sql);
			Assert.DoesNotContain("[dbo]", sql);
			Assert.Contains("[DEVICE_CLASSES].[ID] AND [AGENT_LOGS].[USERNAME] = 'anna' GROUP BY [DEVICE_CLASSES].[NAME][%sortcondition]", grouped);
			// A null array leaves the where placeholder as it is; a null first entry adds no WHERE
			// and leaves the sort placeholder.
			Assert.Contains("[%wherecondition]", m_plugin.GetSqlString("qryDeviceAccess", null));
			Assert.EndsWith("[DEVICE_CLASSES].[ID][%sortcondition]", m_plugin.GetSqlString("qryDeviceAccess", new string[] { null }));
		}

		[Fact]
		public void SqlForSubReport()
		{
			Assert.EndsWith("[DEVICE_CLASSES].[ID] WHERE [AGENT_LOGS].[USERNAME] = 'anna'", m_plugin.GetSQLForSubReport("subDeviceClassUsers", new[] { "[AGENT_LOGS].[USERNAME] = 'anna'" }));
			Assert.EndsWith("[DEVICE_CLASSES].[ID]", m_plugin.GetSQLForSubReport("subDeviceClassUsers", null));
			// An unknown query name gives an empty string rather than null.
			Assert.Equal("", m_plugin.GetSQLForSubReport("noSuchQuery", null));
		}

		[Theory]
		[InlineData("PRINODOR3_Today", 0, 0)]
		[InlineData("PRINODOR3_Yesterday", -1, -1)]
		[InlineData("PRINODOR3_Last7Days", -6, 0)]
		[InlineData("PRINODOR3_Last30Days", -29, 0)]
		public void InstantRunGivesThePeriodCondition(string runCondition, int fromDays, int toDays)
		{
			Select("repPlugInDeviceAccess");
			string[] conditions = m_plugin.GetInstantParamList(runCondition, "", "DB_MSACCESS", null);
			// The period runs from the first day's midnight to one second before the day after the
			// last; with Last7Days, today minus 6 through today 23:59:59. The first part of Period
			// follows the first CAST, and the second ends the condition.
			string[] period = Period(DateTime.Today.AddDays(fromDays), DateTime.Today.AddDays(toDays + 1).AddSeconds(-1)).Split('|');

			Assert.StartsWith(" CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) " + period[0] + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7))", conditions[0]);
			Assert.EndsWith(period[1], conditions[0]);
		}

		[Fact]
		public void RunFromTheMenuStopsAtTheLicenceCheck()
		{
			IPlugin plugin = Select("repPlugInDeviceAccess");
			ActionItem today = plugin.ToolbarActions[0];

			// Calls the first toolbar handler, the Today run, as the host would, passing the
			// action itself.
			today.Handler(today);

			Assert.Equal("", plugin.PluginControl.Controls[0].Text);
			Assert.Contains("No valid licence key is installed.", File.ReadAllLines(GFILog.LogFile).Last());
			// The refused run must only ask the host to update the toolbar and then refresh the
			// node, in that order.
			Assert.Equal(new[] { "MainApp:UpdateToolbar", "MainApp:RefreshNodeAfter" }, m_framework.Calls);
		}

		[Fact]
		public void PropertyPageTitle()
		{
			Assert.Equal("Add PRINODOR Report Filter", m_plugin.GetPropertyPageTitle(true));
			Assert.Equal("PRINODOR Report Properties", m_plugin.GetPropertyPageTitle(false));
		}
	}
}
