/*
 * Drives the report center host through creating, renaming and deleting custom reports and running
 * a report over a picked date range, then checks both the host's tree and the XML files the
 * plug-in writes. Each wizard is answered by a handler that Then queues before the action that
 * opens it. The handlers built by Wizard and Name return false for any window that is not a
 * CustomReportsWizard, so the queue waits for the right window. The delete-thread test sets the
 * plug-in's private fields through PrivateFields, as its handler would, before starting the
 * worker.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ProgressDialog;
using reporterCRMI;
using Reporter.CustomReports;
using Xunit;

namespace PRINODOR.Tests
{
	// New, edit and delete custom reports, and a custom date range run, from the example host.
	public class CustomReportTests : HostTest
	{
		/// <summary>
		/// Wraps a fill action as an answer that returns false for every other form, so
		/// HostTest.Answer keeps it queued until the wizard is open.
		/// </summary>
		private static Func<Form, bool> Wizard(Action<CustomReportsWizard> fill)
		{
			return form =>
			{
				CustomReportsWizard wizard = form as CustomReportsWizard;
				if (wizard == null)
					return false;
				fill(wizard);
				return true;
			};
		}

		private static Func<Form, bool> Name(string name, string button)
		{
			// Writes the name into the wizard's first text box in depth-first control order, then
			// presses the given button.
			return Wizard(w => { Controls<TextBox>(w).First().Text = name; Press(button)(w); });
		}

		[Theory]
		[InlineData("Default:NewCustomReport")]
		[InlineData("TbDefault:NewCustomReport")]
		public void NewCustomReport(string action)
		{
			RunInHost(() =>
			{
				Select("repPlugInDeviceAccess");
				// A blank name is given first and the real one second; RunInHost ends only when
				// both answers are used, and the last node must carry the real name.
				Then(Name(" ", "OK"));
				Then(Name("Night shift", "OK"));
				// The action is either a toolbar button or a context menu item; Click tries the
				// toolbar first.
				Click(action);
				Assert.Equal("Night shift", Host.FindNode("repPlugInDeviceAccess").LastNode.Text);
			});

			// Read after the host is closed: the tool must now hold a filter with this name, an id
			// starting with filter, and a period tab.
			XmlElement filter = (XmlElement)Xml(DataFile).SelectSingleNode("//tool[@id='repPlugInDeviceAccess']/filter[@name='Night shift']");
			Assert.StartsWith("filter", filter.GetAttribute("id"));
			Assert.NotNull(filter.SelectSingleNode("tab[@name='tabPeriod']"));
		}

		[Fact]
		public void EditCustomReport()
		{
			// a custom report with no default attribute is shown too
			XmlDocument data = Xml(DataFile);
			((XmlElement)data.SelectSingleNode("//filter[@id='filterUsbOnReception']")).RemoveAttribute("default");
			// Saved before RunInHost, so the host loads the changed file when it starts.
			data.Save(DataFile);
			RunInHost(() =>
			{
				Select("filterUsbOnReception");
				// This answer only checks that the wizard opened with the stored name, and returns
				// true so it is used up; the next answer renames in the same wizard on a later
				// tick.
				Then(Wizard(w => Assert.Equal("USB devices at the reception", Controls<TextBox>(w).First().Text)));
				Then(Name("USB at the reception", "OK"));
				Click("TbCustom:Edit");
				Assert.Equal("USB at the reception", Host.FindNode("filterUsbOnReception").Text);
			});

			// FindFilter reads the saved data, so the rename must have reached the file, not only
			// the tree.
			Assert.Equal("USB at the reception", FindFilter("filterUsbOnReception").GetProperty("name", false));
		}

		[Fact]
		public void DeleteCustomReportStopsAtTheLicenceCheck()
		{
			RunInHost(() =>
			{
				Select("filterUsbOnReception");
				// The delete is expected to change nothing: the node stays in the tree and the
				// filter stays in the data file.
				Click("Custom:Delete");
				Assert.NotNull(Host.FindNode("filterUsbOnReception"));
			});

			Assert.NotNull(FindFilter("filterUsbOnReception"));
		}

		[Fact]
		public void DeleteReportThreadRemovesTheCustomReportItsSchedulesAndFavorite()
		{
			// The report is marked as a favorite and given two schedules, with a third schedule
			// under the tool, so the test can check that only the report's own schedules and
			// favorite go.
			SetAttribute(DataFile, "//filter[@id='filterUsbOnReception']", "favorite", "1");
			File.WriteAllText(Config.ScheduledReportsFile, "<scheduledReports>"
				+ "<report id=\"s1\" parentID=\"filterUsbOnReception\" applicationID=\"mainPluginPRINODORId\" description=\"One\" />"
				+ "<report id=\"s2\" parentID=\"filterUsbOnReception\" applicationID=\"mainPluginPRINODORId\" description=\"Two\" />"
				+ "<report id=\"s3\" parentID=\"repPlugInDeviceAccess\" applicationID=\"mainPluginPRINODORId\" description=\"Three\" /></scheduledReports>");

			RunInHost(() =>
			{
				Select("filterUsbOnReception");
				// Sets the fields the worker reads, as the plug-in's own handler would: a progress
				// dialog, a mutex, and a control whose handle is created here on the UI thread.
				var plugin = new PrivateFields(Host.Plugin);
				plugin["m_LoadReportDialog"] = new LoadReportDialog(true);
				plugin["mut"] = new MutexClass();
				UserControl ctrl = new UserControl();
				ctrl.CreateControl();
				plugin["ctrl"] = ctrl;
				// The worker runs on its own thread while ShowDialog holds this thread in the
				// dialog's message loop. Nothing in the test closes the dialog, so the worker must
				// close it before the test can go on.
				Thread delete = new Thread(() => plugin.Call("DeleteReportThread"));
				delete.Start();
				((Form)plugin["m_LoadReportDialog"]).ShowDialog();
				WaitFor(() => !delete.IsAlive);
				Assert.Null(Host.FindNode("filterUsbOnReception"));
				Assert.Null(Host.FindNode("favfilterUsbOnReception"));
				Assert.Null(Host.Tree.SelectedNode);
				Assert.Empty(Host.Toolbar.Items);
				// Only the schedule under the tool is left under the scheduled node.
				Assert.Equal(new[] { "s3" }, Host.FindNode("scheduled").Nodes.Cast<TreeNode>().Select(n => n.Name));
			});

			Assert.Null(FindFilter("filterUsbOnReception"));
			Assert.Equal(1, Xml(Config.ScheduledReportsFile).SelectNodes("//report").Count);
		}

		[Theory]
		[InlineData("repPlugInDeviceAccess", true)]
		[InlineData("favrepPlugInDeviceAccess", true)]
		[InlineData("repPlugInDeviceAccess", false)]
		public void RunForCustomDateRange(string id, bool ok)
		{
			// Makes the tool a favorite so the fav-prefixed node exists for the second case.
			SetAttribute(ConfigFile, "//tool[@id='repPlugInDeviceAccess']", "favorite", "1");
			string[] conditions = null;

			RunInHost(() =>
			{
				Select(id);
				Then(Wizard(w =>
				{
					// The first two date pickers in control order are the start and end of the
					// range.
					DateTimePicker[] range = Controls<DateTimePicker>(w).ToArray();
					range[0].Value = new DateTime(2026, 3, 2);
					range[1].Value = new DateTime(2026, 3, 4);
					Press(ok ? "OK" : "Cancel")(w);
				}));
				// No click is made: with CustomDate this call is expected to open the wizard
				// itself. The queued answer fills it from the timer, which still ticks inside the
				// wizard's modal loop on this thread.
				conditions = Host.Plugin.GetInstantParamList("CustomDate", "", "DB_MSACCESS", ((CommInterface.IPlugin)Host.Plugin).PluginControl);
			});

			if (!ok)
				Assert.Null(conditions);
			else
			{
				// The upper bound is the last second of the end day, so the whole final day is
				// included; both bounds are the values OADate gives.
				Assert.Equal(" CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= " + OADate(new DateTime(2026, 3, 2))
					+ " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= " + OADate(new DateTime(2026, 3, 4, 23, 59, 59)), conditions[0]);
				Assert.Equal(" ORDER BY [MESSAGE_TIMESTAMP] DESC", conditions[1]);
			}
		}
	}

	// The plug-in's private fields and methods, to start its worker as its handler would.
	public class PrivateFields
	{
		/// <summary>
		/// Instance with NonPublic finds private instance members declared on the target's runtime
		/// type; for an unknown name GetField and GetMethod return null, and the following call
		/// then throws.
		/// </summary>
		private const System.Reflection.BindingFlags Flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
		private readonly object m_target;

		public PrivateFields(object target)
		{
			m_target = target;
		}

		public object this[string field]
		{
			get { return m_target.GetType().GetField(field, Flags).GetValue(m_target); }
			set { m_target.GetType().GetField(field, Flags).SetValue(m_target, value); }
		}

		public void Call(string method)
		{
			// Invokes the parameterless method synchronously on the calling thread, which is why
			// the test starts it on a thread of its own.
			m_target.GetType().GetMethod(method, Flags).Invoke(m_target, null);
		}
	}
}
