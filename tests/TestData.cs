/*
 * Sets up plug-in tests. Each fixture's constructor restores the plug-in folder from the source
 * tree and removes the scheduled-reports file. Static helpers then build Filter and
 * ScheduleSettings objects by pointing a new Framework at an XML file. Period and OADate turn
 * dates into range text. RecordingFramework stands in for the host and appends one string per call
 * to Calls, so a test can check what was asked and in which order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommInterface;
using reporterCRMI;

namespace PRINODOR.Tests
{
	// The plug-in's shipped data, put back before each test; filters and schedules made from XML.
	public abstract class PluginDataTest : IDisposable
	{
		public static readonly string PluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mainPluginPRINODORId");

		protected PluginDataTest()
		{
			string shipped = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up one directory at a time until an ancestor holds src/mainPluginPRINODORId;
			// the loop has no other exit.
			while (!Directory.Exists(Path.Combine(shipped, "src", "mainPluginPRINODORId")))
				shipped = Path.GetDirectoryName(shipped.TrimEnd(Path.DirectorySeparatorChar));
			foreach (string file in Directory.GetFiles(Path.Combine(shipped, "src", "mainPluginPRINODORId")))
				File.Copy(file, Path.Combine(PluginFolder, Path.GetFileName(file)), true);
			// Each test starts without the scheduled-reports file; File.Delete raises nothing when
			// it is already absent.
			File.Delete(Config.ScheduledReportsFile);
		}

		public virtual void Dispose()
		{
		}

		public static string DataFile { get { return Path.Combine(PluginFolder, "data.xml"); } }
		public static string ConfigFile { get { return Path.Combine(PluginFolder, "config.xml"); } }

		public static Filter FindFilter(string id)
		{
			Framework data = new Framework();
			data.SetXMLFileName(DataFile);
			return data.LNSSData.FindFilter(id);
		}

		// A filter of its own: <filter id="filterTest">{tabs}</filter> under a report.
		public static Filter MakeFilter(string tabs)
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "<data><tool id=\"repPlugInTest\"><filter id=\"filterTest\" name=\"Test\" description=\"Test filter\" showCoverPage=\"1\">" + tabs + "</filter></tool></data>");
			Framework data = new Framework();
			data.SetXMLFileName(file);
			File.Delete(file);
			return data.LNSSData.FindFilter("filterTest");
		}

		// The schedule file with one report "sched1" of the parent, moved to.
		public static ScheduleSettings MakeSchedule(string parentId, string tabs)
		{
			File.WriteAllText(Config.ScheduledReportsFile, "<scheduledReports><report id=\"sched1\" parentID=\"" + parentId + "\" description=\"Scheduled\">" + tabs + "</report></scheduledReports>");
			Framework schedule = new Framework();
			schedule.SetXMLFileName(Config.ScheduledReportsFile);
			ScheduleSettings settings = schedule.ScheduleReports;
			settings.MoveToReport("sched1");
			return settings;
		}

		public static string Period(DateTime from, DateTime to)
		{
			// Both bounds are inclusive and joined by a bar.
			return ">= " + OADate(from) + "|<= " + OADate(to);
		}

		public static string OADate(DateTime date)
		{
			// Example: midnight on 1 January 1900 has OA date 2, giving "0.0000000"; the invariant
			// culture keeps the dot as the decimal separator.
			return (date.ToOADate() - 2).ToString("F7", System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	// The host's side as a plain record of what the plug-in asked of it.
	public class RecordingFramework : IFramework
	{
		public readonly List<string> Calls = new List<string>();

		public int SendRequest(IPlugin sender, string target, string request, bool wait, params object[] args)
		{
			Calls.Add(target + ":" + request);
			// Every request reports 1, and wait and args are ignored.
			return 1;
		}

		public void AddSubnodes(IPlugin plugin, string parentId, string pluginId, string name, string id, string image, string selectedImage, bool expand, bool select)
		{
			Calls.Add("AddSubnodes:" + parentId + ":" + id);
		}

		public void DeleteNode(string id)
		{
			Calls.Add("DeleteNode:" + id);
		}
	}
}
