// Stand-in for the maker's AppPlugin library: the base class of report plug-ins. Its report
// loader is a plain stand-in of the host's: it builds the report's SQL through the plug-in and
// shows it in the report view. Its licence check always refuses.
namespace AppPlugin
{
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;
	using GfiLogging;
	using reporterCRMI;

	public enum MenuType { Context, Toolbar }

	public interface IEntityPlugin
	{
		UserControl PluginControl { get; }
		string GetLabel();
		string[,] GetParametersValues(Filter filter, string runCondition);
		string[,] GetParametersValues(ScheduleSettings schedSettings, string runCondition, Filter filter);
		string[] GetDataParam(AppPlugIn p_appPlugIn, Filter filter);
		string[] GetDataParam(AppPlugIn p_appPlugIn, ScheduleSettings schedSettings, string connectionString, string databaseType, Filter filter);
		void SaveData(Filter p_filter);
		bool ValidateData(bool Silent);
		void LoadData(AppPlugIn p_appPlugIn, Filter p_filter);
		void ProcessMessage(string p_strMessage, params object[] list);
	}

	public abstract class AppPlugIn : CommInterface.FrameworkPlugin
	{
		protected string m_sMainPluginId;
		protected PluginConfig m_plugin;
		protected string m_sConfigFile;
		protected string m_sDataFile;
		protected string m_sDatabaseType;
		protected bool m_bLoading;
		protected string m_strItemId = "";
		protected Hashtable m_hGeneratedReportPlugins = new Hashtable();
		protected ResStrings Strings;
		private UserControl m_reportView;
		private TextBox m_reportText;

		public abstract Bitmap GetIcon(string p_strImageIndex);
		public abstract string GetSQLForSubReport(string p_sSubreport, string[] p_saConditions);
		public abstract string[] GetInstantParamList(string sRunCondition, string sConnectionString, string sDatabaseType, UserControl AppCtrl);
		public abstract string GetPropertyPageTitle(bool bAddFilter);
		public abstract IEntityPlugin GetReportParams();
		public abstract string GetSqlString(string p_sQueryId, string[] p_strConditions);
		public abstract int EditScheduledDefaultReportSettings(string sScheduleId);

		protected void CreateBrowserPlugin()
		{
			Strings = new ResStrings(m_plugin.StringsFile);
			Framework settings = new Framework();
			settings.SetXMLFileName(m_plugin.SettingsXMLFile);
			m_sDatabaseType = settings.MainTool.GetProperty("databaseType");

			m_reportText = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both };
			m_reportView = new UserControl();
			m_reportView.Controls.Add(m_reportText);
		}

		public UserControl GetPluginControl()
		{
			return m_reportView;
		}

		public string GetDatabaseType()
		{
			return m_sDatabaseType;
		}

		// The maker's licence check: no licence key can be installed here, so it always refuses.
		protected bool GetValidLicenseKey()
		{
			GFILog.LogEntry(GFILogType.Error, "No valid licence key is installed.");
			return false;
		}

		// The scheduling service runs inside the host here: it runs when a host has loaded the plug-in.
		protected bool IsSchedulingServiceRunning()
		{
			return _Framework != null;
		}

		// The host's report loader: the report's conditions, then its SQL, shown in the report view.
		protected void LoadReport(string sToolId, string sRunCondition)
		{
			Framework config = new Framework();
			config.SetXMLFileName(m_sConfigFile);
			FxTool tool = config.MainTool.FindTool(sToolId);
			Framework data = new Framework();
			data.SetXMLFileName(m_sDataFile);
			Filter filter = data.LNSSData.FindFilter(sToolId);

			string[] conditions;
			if (sRunCondition == "Custom")
				conditions = GetReportParams().GetDataParam(this, filter);
			else
				conditions = GetInstantParamList(sRunCondition, "", m_sDatabaseType, GetPluginControl());
			if (conditions == null)
				return;

			string sql = GetSqlString(tool != null ? tool.GetProperty("queryId") : filter.GetProperty("queryId", false), conditions);
			m_reportText.Text = sql;
			GFILog.LogEntry(GFILogType.Info, "Report " + sToolId + " (" + sRunCondition + "): " + sql);
		}

		protected void RenameNodeOnly(string name)
		{
			_Framework.SendRequest((CommInterface.IPlugin)this, "MainApp", "RenameNode", false, m_strItemId, name);
		}

		public int OnRequest(CommInterface.IPlugin sender, string sRequest, object[] oArgs)
		{
			if (sRequest == "SelectItem" && oArgs != null && oArgs.Length > 0)
			{
				m_strItemId = (string)oArgs[0];
				return 1;
			}
			return 0;
		}
	}
}
