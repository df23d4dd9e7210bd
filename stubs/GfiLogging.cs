// Stand-in for the maker's GfiLogging library: appends one line a log entry to
// PRINODOR.log in the application's folder.
namespace GfiLogging
{
	using System;
	using System.IO;

	public enum GFILogType { Error, Info, Information, System_Error }

	public static class GFILog
	{
		private static readonly object m_lock = new object();

		public static string LogFile
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PRINODOR.log"); }
		}

		public static void LogEntry(GFILogType type, string message)
		{
			lock (m_lock)
				File.AppendAllText(LogFile, DateTime.Now.ToString("s") + "\t" + type + "\t" + message + Environment.NewLine);
		}

		public static void LogEntry(GFILogType type, string format, params object[] args)
		{
			LogEntry(type, string.Format(format, args));
		}
	}
}
