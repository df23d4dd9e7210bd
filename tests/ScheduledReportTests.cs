/*
 * Creates and edits scheduled reports through the host's wizard, then checks the scheduled node in
 * the tree and the schedules file. Schedule builds an answer that types a description, picks a
 * period by combo box index and presses a button. That index is what the file stores as
 * relativeVal of tabPeriod.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using reporterCRMI;
using Reporter.CustomReports;
using Xunit;

namespace PRINODOR.Tests
{
	// New and edited scheduled reports, from the example host.
	public class ScheduledReportTests : HostTest
	{
		private static Func<Form, bool> Schedule(string description, int period, string button)
		{
			return form =>
			{
				// Any other window gets false, so the answer stays queued until the wizard shows.
				if (!(form is CustomReportsWizard))
					return false;
				Controls<TextBox>(form).First().Text = description;
				Controls<ComboBox>(form).First().SelectedIndex = period;
				return Press(button)(form);
			};
		}

		[Theory]
		[InlineData("repPlugInDeviceAccess", "TbDefault:NewScheduledReport", "OK")]
		[InlineData("filterUsbOnReception", "Custom:NewScheduledReport", "OK")]
		[InlineData("repPlugInDeviceAccess", "Default:NewScheduledReport", "Cancel")]
		public void NewScheduledReport(string id, string action, string button)
		{
			RunInHost(() =>
			{
				Select(id);
				Then(Schedule("Nightly", 2, button));
				Click(action);
				// The count reaches 1 only after OK. Waiting until only the host is open also
				// makes sure the wizard has closed before the file is read.
				WaitFor(() => Host.FindNode("scheduled").Nodes.Count == (button == "OK" ? 1 : 0) && Application.OpenForms.Count == 1);
			});

			// A cancelled wizard must leave no schedules file at all.
			if (button == "Cancel")
				Assert.False(File.Exists(Config.ScheduledReportsFile));
			else
			{
				XmlElement report = (XmlElement)Xml(Config.ScheduledReportsFile).SelectSingleNode("//report");
				Assert.Equal(id, report.GetAttribute("parentID"));
				Assert.Equal("Nightly", report.GetAttribute("description"));
				Assert.Equal("2", ((XmlElement)report.SelectSingleNode("tab[@name='tabPeriod']")).GetAttribute("relativeVal"));
			}
		}

		[Fact]
		public void EditScheduledReport()
		{
			File.WriteAllText(Config.ScheduledReportsFile, "<scheduledReports><report id=\"s1\" parentID=\"repPlugInDeviceAccess\" applicationID=\"mainPluginPRINODORId\" description=\"Weekly\">"
				+ "<tab name=\"tabGeneral\" reportTitle=\"Device access\" /><tab name=\"tabPeriod\" selectedType=\"0\" relativeVal=\"2\" /></report></scheduledReports>");

			RunInHost(() =>
			{
				Host.Tree.SelectedNode = Host.FindNode("s1");
				// Fills the wizard only after checking that it opened with the stored description
				// and period index 2; otherwise the answer returns false, stays queued, and the
				// run times out.
				Then(form => form is CustomReportsWizard && Controls<TextBox>(form).First().Text == "Weekly" && Controls<ComboBox>(form).First().SelectedIndex == 2
					&& Schedule("Monthly", 3, "OK")(form));
				Click("Edit");
				Assert.Equal("Monthly", Host.FindNode("s1").Text);
				// The edited node must still be the selected one after its text changes.
				Assert.Same(Host.FindNode("s1"), Host.Tree.SelectedNode);
			});

			XmlElement report = (XmlElement)Xml(Config.ScheduledReportsFile).SelectSingleNode("//report[@id='s1']");
			Assert.Equal("Monthly", report.GetAttribute("description"));
			Assert.Equal("3", ((XmlElement)report.SelectSingleNode("tab[@name='tabPeriod']")).GetAttribute("relativeVal"));
		}
	}
}
