/*
 * Implements a report plug-in that builds context-menu and toolbar actions for default reports,
 * custom reports (filters) and their favorite copies, and turns those menu choices into report
 * runs, wizards, favorite changes and deletions. Report settings live in several XML files (plugin
 * config, data with filters, filter queries, SQL queries, scheduled reports), and the actions
 * reload them into fresh Framework objects each time they run. The scheduling and delete actions
 * show a modal progress dialog on the UI thread. Meanwhile a worker thread takes a named global
 * mutex, closes the dialog, fills the shared wizData, and marshals the wizard back onto the UI
 * thread with Control.Invoke through private events. Most handlers catch exceptions and write them
 * to the log instead of rethrowing.
 */
namespace LandeNo
{
	using System;
	using System.Threading;
	using System.Windows.Forms;
	using AppPlugin;
	using ProgressDialog;
	using reporterCRMI;
	using Reporter.CustomReports;
	using GfiLogging;	
	using System.Drawing;
	
	/// <summary>
	/// Host-facing plug-in: the host reads its icon, control and action collections through the
	/// explicit interface members, and calls the public overrides to get SQL and run parameters.
	/// All of this works on the item selected in the tree, held in the inherited m_strItemId, whose
	/// prefix ("rep", "filter", "favrep", "favfilter") decides which menu and which lookup path is
	/// used.
	/// </summary>
	public class PlugInClass : AppPlugIn, CommInterface.IPlugin
	{   
		/// <summary>
		/// Set by GetIcon and read by the Icon getter; an empty value makes the getter return null
		/// instead of loading a resource.
		/// </summary>
		private string m_strImageIndex;
        /// <summary>
        /// Resolves toolbar image keys such as TOOLBAR_RUN_TODAY to files on disk, built from the
        /// settings XML and images folder in the constructor.
        /// </summary>
        private PluginImages m_pluginImages;
        /// <summary>
        /// Modal progress dialog shown while a worker thread waits for the mutex; the worker closes
        /// it, which lets ShowDialog return on the UI thread.
        /// </summary>
        private LoadReportDialog m_LoadReportDialog;
		/// <summary>
		/// Recreated by each action that starts a worker thread, so one instance serves one mutex
		/// acquire/release cycle.
		/// </summary>
		private MutexClass mut;
		/// <summary>
		/// These framework, filter and tool fields hold whatever the most recent action loaded;
		/// every action overwrites them before use, so no value carries meaning between actions.
		/// </summary>
		private Framework crmiFramework_config;	
		private FilterQuery filterQuery;
		private Framework crmiFramework_filter;
		private Framework crmiFramework_query;
		private FilterFramework filterFramework;
		private Filter filterSpecial;
		private FxTool curTool;
		/// <summary>
		/// Written only by the wizard-opening methods on the UI thread; worker threads, MsgThread
		/// and GetInstantParamList read it after the Invoke that opened the wizard has returned.
		/// </summary>
		private DialogResult dlgRes;  //holds wizard's dialog result value
		/// <summary>
		/// Control whose thread runs the wizards. Worker threads call ctrl.Invoke on it, so it must
		/// have a window handle on the UI thread; the starters either create one with CreateControl
		/// or use the host's control.
		/// </summary>
		private UserControl ctrl;
		/// <summary>
		/// Shared between the worker thread that fills it, the wizard opened with it on the UI
		/// thread, and PassDataToWizard, which may replace it while the wizard runs.
		/// </summary>
		private WizardData wizData;

		/// <summary>
		/// Schedule id handed to EditScheduledDefaultReportSettings and read later by WorkerThread
		/// and PassDataToWizard on other threads.
		/// </summary>
		private string tempScheduleID = "";
		/// <summary>
		/// True only while this instance owns the mutex; each release path checks and clears it, so
		/// release runs once even though several finally blocks test it.
		/// </summary>
		private bool havingMutex = false;
		/// <summary>
		/// String switch for the worker threads: WorkerThread matches "EditScheduledDefaultReport",
		/// "NewScheduledDefaultReport" and "NewScheduledCustomReport"; WorkerSpecialThread tests
		/// for "CustomDate". It must be set before the thread starts.
		/// </summary>
		private string WizardType = "";
		/// <summary>
		/// Busy-wait flag: GetInstantParamList spins while it is true, and openSpecialWizard clears
		/// it when the wizard closes.
		/// </summary>
		private bool SpecialWizardOpened = false;

		/// <summary>
		/// Parameterless signature so the events below can be passed directly to Control.Invoke.
		/// </summary>
		private delegate void myWizardDelegate();

		/// <summary>
		/// Each event gets exactly one handler in the constructor, and each is raised only through
		/// ctrl.Invoke, so the handler runs on ctrl's thread while the calling worker blocks until
		/// it returns.
		/// </summary>
		private event myWizardDelegate OnDelegateEditScheduledDefaultReports;
		private event myWizardDelegate OnDelegateNewScheduledDefaultReports;
		private event myWizardDelegate OnDelegateNewScheduledCustomReports;
		private event myWizardDelegate OnDelegateWizardForcedToClose;
		private event myWizardDelegate OnDelegateSpecialWizard;

		#region Interface Member Functions
		/// <summary>
		/// Loads the icon from an embedded resource: the Bitmap(Type, string) constructor looks the
		/// name up within the namespace of PlugInClass, so index "x.bmp" becomes resource
		/// "Icons.x.bmp".
		/// </summary>
		System.Drawing.Bitmap CommInterface.IPlugin.Icon
		{
			get
			{
				Bitmap bmp;
				// The field starts as "" from the constructor, so before the first GetIcon call
				// this returns null rather than looking up "Icons.".
				if (m_strImageIndex.Length > 0)
					bmp = new Bitmap(typeof(PlugInClass), "Icons." + m_strImageIndex);
				else
					bmp = null;

				return bmp;
			}
		}

		System.Windows.Forms.UserControl CommInterface.IPlugin.PluginControl
		{
			get
			{
				// The control comes from the inherited GetPluginControl.
				return (GetPluginControl());
			}
		}

		/// <summary>
		/// Items whose id starts with "fav" are favorite copies and get the reduced favorites menu;
		/// every other id gets the full menu.
		/// </summary>
		CommInterface.ActionsCollection CommInterface.IPlugin.ContextMenuActions
		{
			get
			{
				if (m_strItemId.StartsWith("fav"))
					return FavoriteReportsMenu(MenuType.Context);
				else
					return NormalMenu(MenuType.Context);
			}
		}

		CommInterface.ActionsCollection CommInterface.IPlugin.ToolbarActions
		{
			get
			{
				if (m_strItemId.StartsWith("fav"))
					return FavoriteReportsMenu(MenuType.Toolbar);
				else
					return NormalMenu(MenuType.Toolbar);
			}
		}

		/// <summary>
		/// Stores the index first because the Icon getter takes no argument and reads it from the
		/// field.
		/// </summary>
		public override Bitmap GetIcon(string p_strImageIndex)
		{
			m_strImageIndex = p_strImageIndex;
			return ((CommInterface.IPlugin)this).Icon;
		}
		#endregion
		
		/// <summary>
		/// Sets up config paths, images and the event wiring that the worker threads later rely on;
		/// the plugin id is assigned before PluginConfig is built from it.
		/// </summary>
		public PlugInClass() : base()
		{
			m_sMainPluginId = "mainPluginPRINODORId";
			m_plugin = new PluginConfig(m_sMainPluginId);
			
			CreateBrowserPlugin();

			m_sConfigFile = m_plugin.PluginConfigFile;

			m_sDataFile = m_plugin.PluginDataFile;
			m_strImageIndex = "";
            m_pluginImages = new PluginImages(m_plugin.SettingsXMLFile, m_plugin.ImagesFolder);
					
					
			// Without this wiring the Invoke calls in the worker threads would receive null
			// delegates and the wizards would never open.
			this.OnDelegateEditScheduledDefaultReports += new myWizardDelegate(this.openEditScheduledDefaultReportWizard);
			this.OnDelegateNewScheduledDefaultReports += new myWizardDelegate(this.openNewScheduledDefaultReportWizard);
			this.OnDelegateNewScheduledCustomReports += new myWizardDelegate(this.openNewScheduledCustomReportWizard);
			this.OnDelegateWizardForcedToClose += new myWizardDelegate(this.MsgThread);			
			this.OnDelegateSpecialWizard += new myWizardDelegate(this.openSpecialWizard);
		}
		
		void CommInterface.IPlugin.Initialize()
		{
		}
		
		/// <summary>
		/// Builds the actions for a favorite copy, choosing by id prefix: "favrep" for a default
		/// report and "favfilter" for a custom one. An id matching neither prefix yields an empty
		/// collection.
		/// </summary>
		private CommInterface.ActionsCollection FavoriteReportsMenu(MenuType menuType)
		{
			CommInterface.ActionsCollection actions = new CommInterface.ActionsCollection();
			Strings.SetModule("ContextMenus");

			switch (menuType)
			{
				//if user right clicks a favorite report - use these options
				case MenuType.Context:
					if (m_strItemId.StartsWith("favrep"))
					{
						// The action names are a contract with EventOnAction_RunReport, which
						// switches on them to pick the period; renaming one here sends it to the
						// "Custom" default there.
						CommInterface.ActionItem defRun = actions.Add("Default:Run",Strings.GetString("IDS_Run"), false);					
						defRun.SubActions.Add("Default:RunForToday", Strings.GetString("IDS_ForToday"), false, new CommInterface.EventOnAction(EventOnAction_RunReport));
						defRun.SubActions.Add("Default:RunForYesterday", Strings.GetString("IDS_ForYesterday"), false, new CommInterface.EventOnAction(EventOnAction_RunReport));
						defRun.SubActions.Add("Default:RunForLast7Days", Strings.GetString("IDS_ForLast7Days"), false, new CommInterface.EventOnAction(EventOnAction_RunReport));
						defRun.SubActions.Add("Default:RunForLast30Days", Strings.GetString("IDS_ForLast30Days"), false, new CommInterface.EventOnAction(EventOnAction_RunReport));
						defRun.SubActions.Add("Default:RunForCustomDateRange", Strings.GetString("IDS_ForCustomDate"), false, new CommInterface.EventOnAction(EventOnAction_RunReport));						
						// Removal only clears the favorite flag and the favorites node; the report
						// itself stays.
						actions.Add("Default:RemoveFromFavoritesList", Strings.GetString("IDS_RemoveFavList"), false, new CommInterface.EventOnAction(EventOnAction_RemoveFavoriteReport));
					}
					if (m_strItemId.StartsWith("favfilter"))
					{
						// "Custom:Run" matches no case in EventOnAction_RunReport, so it runs with
						// the "Custom" condition.
						actions.Add("Custom:Run", Strings.GetString("IDS_Run"), false, new CommInterface.EventOnAction(EventOnAction_RunReport));						
						actions.Add("Custom:RemoveFromFavoritesList", Strings.GetString("IDS_RemoveFavList"), false, new CommInterface.EventOnAction(EventOnAction_RemoveFavoriteReport));
					}
					break;
				
				//toolbar buttons for a favorite report
				case MenuType.Toolbar:
					// The toolbar repeats the context choices as flat buttons, each with its own
					// bitmap loaded from the image file resolved by key.
					if (m_strItemId.StartsWith("favrep"))
						{
							actions.Add("TbDefault:RunForToday", Strings.GetString("IDS_ForToday"), true, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_RUN_TODAY")), new CommInterface.EventOnAction(EventOnAction_RunReport));
							actions.Add("TbDefault:RunForYesterday", Strings.GetString("IDS_ForYesterday"), false, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_RUN_YESTERDAY")), new CommInterface.EventOnAction(EventOnAction_RunReport));
							actions.Add("TbDefault:RunForLast7Days", Strings.GetString("IDS_ForLast7Days"), false, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_RUN_LAST7DAYS")), new CommInterface.EventOnAction(EventOnAction_RunReport));
							actions.Add("TbDefault:RunForLast30Days", Strings.GetString("IDS_ForLast30Days"), false, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_RUN_LAST30DAYS")), new CommInterface.EventOnAction(EventOnAction_RunReport));
							actions.Add("TbDefault:RunForCustomDateRange", Strings.GetString("IDS_ForCustomDate"), false, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_RUN_YESTERDAY")), new CommInterface.EventOnAction(EventOnAction_RunReport));
							actions.Add("TbDefault:RemoveFromFavoritesList", Strings.GetString("IDS_RemoveFavList"), false, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_REMOVE_FAVORITE")), new CommInterface.EventOnAction(EventOnAction_RemoveFavoriteReport));
						}
					if (m_strItemId.StartsWith("favfilter"))
						{
							actions.Add("TbCustom:Run", Strings.GetString("IDS_Run"), true, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_RUN_CUSTOM")), new CommInterface.EventOnAction(EventOnAction_RunReport));
							actions.Add("TbCustom:RemoveFromFavoritesList", Strings.GetString("IDS_RemoveFavList"), false, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_REMOVE_FAVORITE")), new CommInterface.EventOnAction(EventOnAction_RemoveFavoriteReport));
						}
					break;
			}

			return actions;
		}

		/// <summary>
		/// Builds the actions for a report in the main tree: ids starting "rep" are default reports
		/// and ids starting "filter" are custom reports; any other id gives an empty collection.
		/// </summary>
		private CommInterface.ActionsCollection NormalMenu(MenuType menuType)
		{
			CommInterface.ActionsCollection actions = new CommInterface.ActionsCollection();
			Strings.SetModule("ContextMenus");

			switch (menuType)
			{
				//if user right clicks a report - use these options
				case MenuType.Context:
					if (m_strItemId.StartsWith("rep"))
						{
							CommInterface.ActionItem defRun = actions.Add("Default:Run",Strings.GetString("IDS_Run"), false);					
							defRun.SubActions.Add("Default:RunForToday", Strings.GetString("IDS_ForToday"), false, new CommInterface.EventOnAction(EventOnAction_RunReport));
							defRun.SubActions.Add("Default:RunForYesterday", Strings.GetString("IDS_ForYesterday"), false, new CommInterface.EventOnAction(EventOnAction_RunReport));
							defRun.SubActions.Add("Default:RunForLast7Days", Strings.GetString("IDS_ForLast7Days"), false, new CommInterface.EventOnAction(EventOnAction_RunReport));
							defRun.SubActions.Add("Default:RunForLast30Days", Strings.GetString("IDS_ForLast30Days"), false, new CommInterface.EventOnAction(EventOnAction_RunReport));
							defRun.SubActions.Add("Default:RunForCustomDateRange", Strings.GetString("IDS_ForCustomDate"), false, new CommInterface.EventOnAction(EventOnAction_RunReport));
							actions.Add("Default:AddToFavoritesList", Strings.GetString("IDS_AddFavList"), false, new CommInterface.EventOnAction(EventOnAction_AddFavoriteReport));
							// The "New" parent carries no handler itself; only its sub-actions do
							// something.
							CommInterface.ActionItem createNew = actions.Add("Default:New", Strings.GetString("IDS_New"), true);
							createNew.SubActions.Add("Default:NewCustomReport", Strings.GetString("IDS_CustomRep"), false, new CommInterface.EventOnAction(EventOnAction_NewCustomReport));
							createNew.SubActions.Add("Default:NewScheduledReport", Strings.GetString("IDS_ScheduledRep"), false, new CommInterface.EventOnAction(EventOnAction_NewScheduledDefaultReport));
						}
					if (m_strItemId.StartsWith("filter"))
						{
							// A custom report is run as a whole with its stored conditions, so it
							// has no period choices.
							actions.Add("Custom:Run", Strings.GetString("IDS_Run"), false, new CommInterface.EventOnAction(EventOnAction_RunReport));						
							actions.Add("Custom:Edit", "Edit", false, new CommInterface.EventOnAction(EventOnAction_EditCustomReport));	
							actions.Add("Custom:Delete", "Delete", false, new CommInterface.EventOnAction(EventOnAction_DeleteCustomReport));	
							actions.Add("Custom:AddtoFavoritesList", "Add To Favorites List", false, new CommInterface.EventOnAction(EventOnAction_AddFavoriteReport));							
							// Custom reports can only spawn scheduled reports, not further custom
							// reports.
							CommInterface.ActionItem createNew = actions.Add("Custom:New", "New", true);
							createNew.SubActions.Add("Custom:NewScheduledReport", "Scheduled Report", false, new CommInterface.EventOnAction(EventOnAction_NewScheduledCustomReport));
						}
					break;
				
				//toolbar buttons for a report
				case MenuType.Toolbar:	
					// The default-report toolbar flattens the Run and New submenus into separate
					// buttons with the same action names, prefixed "Tb".
					if (m_strItemId.StartsWith("rep"))
						{
							actions.Add("TbDefault:RunForToday", "Run For Today", true, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_RUN_TODAY")), new CommInterface.EventOnAction(EventOnAction_RunReport));
							actions.Add("TbDefault:RunForYesterday", "Run For Yesterday", false, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_RUN_YESTERDAY")), new CommInterface.EventOnAction(EventOnAction_RunReport));
							actions.Add("TbDefault:RunForLast7Days", "Run For Last 7 Days", false, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_RUN_LAST7DAYS")), new CommInterface.EventOnAction(EventOnAction_RunReport));
							actions.Add("TbDefault:RunForLast30Days", "Run For Last 30 Days", false, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_RUN_LAST30DAYS")), new CommInterface.EventOnAction(EventOnAction_RunReport));
							actions.Add("TbDefault:RunForCustomDateRange", "Run For Custom Date Range", false, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_RUN_YESTERDAY")), new CommInterface.EventOnAction(EventOnAction_RunReport));
							actions.Add("TbDefault:AddToFavoritesList", "Add To Favorites List", false, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_ADD_FAVORITE")), new CommInterface.EventOnAction(EventOnAction_AddFavoriteReport));
							actions.Add("TbDefault:NewCustomReport", "New Custom Report", true, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_NEW_CUSTOM")), new CommInterface.EventOnAction(EventOnAction_NewCustomReport));
							actions.Add("TbDefault:NewScheduledReport", "New Scheduled Report", false, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_NEW_SCHEDULED")), new CommInterface.EventOnAction(EventOnAction_NewScheduledDefaultReport));
						}
					if (m_strItemId.StartsWith("filter"))
						{
							// The custom-report toolbar mirrors the context menu; the "TbCustom"
							// names also fall to the default "Custom" case when run.
							actions.Add("TbCustom:Run", Strings.GetString("IDS_Run"), true, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_RUN_CUSTOM")), new CommInterface.EventOnAction(EventOnAction_RunReport));						
							actions.Add("TbCustom:Edit", Strings.GetString("IDS_Edit"), false, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_EDIT_CUSTOM")), new CommInterface.EventOnAction(EventOnAction_EditCustomReport));
							actions.Add("TbCustom:Delete", Strings.GetString("IDS_Delete"), false, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_DELETE_CUSTOM")), new CommInterface.EventOnAction(EventOnAction_DeleteCustomReport));
							actions.Add("TbCustom:AddToFavoritesList", Strings.GetString("IDS_AddFavList"), false, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_ADD_FAVORITE")), new CommInterface.EventOnAction(EventOnAction_AddFavoriteReport));
							actions.Add("TbCustom:NewScheduledReport", Strings.GetString("IDS_NewScheduledRep"), true, new Bitmap(m_pluginImages.GetImageFile("TOOLBAR_NEW_SCHEDULED")), new CommInterface.EventOnAction(EventOnAction_NewScheduledCustomReport));
						}
					break;
			}

			return actions;
		}
		

		
		/// <summary>
		/// Joins the non-null, non-empty entries with " AND " and returns them as a one-element
		/// array. For example, {"a=1", null, "b=2"} gives "a=1 AND b=2". If every entry is empty,
		/// the single element is null.
		/// </summary>
		private string[] GetCustomParamList(string[] p_list)
		{
			string[] results = new string[1];
			string paramList = null;
			for (int i = 0; i < p_list.Length; i++)
			{
				// paramList stays null until the first usable entry, so that entry starts the
				// string and later ones are appended with " AND ".
				if (paramList != null)
				{
					if (p_list[i] != null && p_list[i].Length > 0)
						paramList = paramList + " AND " + p_list[i];
				}
				else
				{
					if ((p_list[i] != null) && (p_list[i].Length > 0))
						paramList = p_list[i];
				}
			}

			results[0] = paramList;
			return results;
		}

		/// <summary>
		/// Fetches the stored SQL for a sub-report, then fills the two condition placeholders from
		/// p_saConditions[0]. For example, "x=1" becomes " WHERE x=1" and " AND x=1". With no
		/// condition both placeholders are removed. Any failure is logged and "" is returned.
		/// </summary>
		public override string GetSQLForSubReport(string p_sSubreport, string[] p_saConditions)
		{
			try
			{			
				string SQLString;
				// Passing null conditions makes GetSqlString return the query with its
				// placeholders untouched, so the replacement is done here.
				SQLString = GetSqlString(p_sSubreport, null);
								
				// Only the first element is used; it is checked for null and empty before indexing
				// past it.
				if((p_saConditions != null) && (p_saConditions[0] != null) && (p_saConditions[0].Length > 0))
				{
					string whereCondition = null;
					string andCondition = null;
					whereCondition = " WHERE " + p_saConditions[0];
					andCondition = " AND " + p_saConditions[0];

					SQLString = SQLString.Replace("[%wherecondition]", whereCondition);
					SQLString = SQLString.Replace("[%andcondition]", andCondition);
				}
				else
				{
					SQLString = SQLString.Replace("[%wherecondition]", "");
					SQLString = SQLString.Replace("[%andcondition]", "");
				}

				return SQLString;
			}			
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.Message);
				return "";
			}
		}


		/// <summary>
		/// Returns run parameters: [0] is the combined SQL condition and [1] the sort condition.
		/// For fixed periods the condition comes from the period alone and [1] stays null. For
		/// "CustomDate" a wizard asks for the range first, and null is returned if it is not
		/// confirmed. Exceptions are logged and also give null.
		/// </summary>
		public override string[] GetInstantParamList(string sRunCondition, string sConnectionString, string sDatabaseType, System.Windows.Forms.UserControl AppCtrl)
		{
			try
			{
				string[] tempList = new string[3];
				string[] results = new string[2];

				// Fixed periods such as those set by EventOnAction_RunReport need no filter, so a
				// null filter is passed.
				if(sRunCondition != "CustomDate")
				{
					//get selected filter's sql condition
					tempList[0] = ReportParamsClass.GetTabPeriodDataParam(sRunCondition, null);
					results[0] = GetCustomParamList(tempList)[0];
				}
				//load wizard
				else					
				{
					// The custom-date path loads the data file to find the filter whose settings
					// the wizard edits and whose sort order is returned.
					crmiFramework_config = new Framework();
					crmiFramework_config.SetXMLFileName(m_sDataFile);

					// Below, a leading "fav" is removed from m_strItemId itself, not from a copy,
					// so later code in this instance sees the id without the prefix. Default
					// reports then use their default filter, custom reports use the filter with
					// their own id, and any other id leaves filterSpecial null.
					FilterFramework dataFF = crmiFramework_config.LNSSData;
					dataFF.MoveToTool(m_strItemId);

					//IMPORTANT!!!
					//if current item is a default/favorite report move to the first available filter
					filterSpecial = null;
					
					//remove "fav" characters from itemId string before checking
					if (m_strItemId.StartsWith("fav"))
						m_strItemId = m_strItemId.Remove(0,3);

					//if is default report
					if (m_strItemId.StartsWith("repPlugIn"))
						filterSpecial = dataFF.GetDefaultFilter();
					//if is custom report
					else if (m_strItemId.StartsWith("filter"))
						filterSpecial = dataFF.FindFilter(m_strItemId);
					
					//load special wizard
					if (sRunCondition == "CustomDate")
					{
						// The flag is set before the thread starts so the wait loop below cannot
						// see a stale false and skip the wizard.
						this.SpecialWizardOpened = true;
						this.WizardType = sRunCondition;
						
						// The worker marshals the wizard onto AppCtrl's thread, which is this
						// calling thread.
						this.ctrl = AppCtrl;

						// A foreground thread fills wizData and then calls Invoke back onto this
						// thread; it cannot simply open the wizard itself because the form must
						// live on the UI thread.
						Thread control = new Thread(new ThreadStart(WorkerSpecialThread));
						control.IsBackground = false;
						control.Start();
						
						// This thread must keep pumping messages or the worker's Invoke could
						// never run and both threads would wait forever. DoEvents processes the
						// Invoke, the wizard runs inside it, and openSpecialWizard clears the flag
						// to end the loop.
						while(this.SpecialWizardOpened == true)
						{
							Application.DoEvents();
							Thread.Sleep(1);
						}
						
					}
					
					// dlgRes was written by openSpecialWizard; any result other than OK means the
					// range was not confirmed.
					if ((sRunCondition == "CustomDate") && (dlgRes != DialogResult.OK))
						return null;

					// With no filter, [0] is left null and the miss is logged, but [1] is still
					// requested for a null filter.
					if (filterSpecial != null)
						tempList[0] = ReportParamsClass.GetTabPeriodDataParam(sRunCondition, filterSpecial);					
					else
						GFILog.LogEntry(GFILogType.Error, "Cannot find the filter with id: " + m_strItemId);

					results[0] = GetCustomParamList(tempList)[0];
					results[1] = ReportParamsClass.GetSortConditionParam(filterSpecial);
				}
				return results;
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Runs on the thread started by GetInstantParamList: it prepares wizData for an instant
		/// edit of filterSpecial and then opens the wizard on ctrl's thread.
		/// </summary>
		private void WorkerSpecialThread()
		{
			Strings.SetModule("Wizards");

			//create wizdata object
			if (this.WizardType == "CustomDate")
				this.wizData = new WizardData(Reporter.CustomReports.WizardType.EditInstantSchedule);
			else
				this.wizData = new WizardData(Reporter.CustomReports.WizardType.EditInstantScheduleCustom);
			
			wizData.UseFilter = filterSpecial;
			wizData.ReportId = m_strItemId;
			wizData.DataFileName = this.m_sDataFile;
			// Invoke blocks this worker until openSpecialWizard returns, which is when the wizard
			// has closed.
			ctrl.Invoke(this.OnDelegateSpecialWizard);
		}

		public override string GetPropertyPageTitle(bool bAddFilter)
		{
			// The flag picks the title for adding a filter versus showing report properties.
			return (bAddFilter)?"Add PRINODOR Report Filter":"PRINODOR Report Properties";
		}

		public override IEntityPlugin GetReportParams()
		{
			// A new parameter object is built on every call from the plugin config and the current
			// string table.
			return new ReportParamsClass(m_plugin, Strings);
		}


		/// <summary>
		/// Loads the query by id for the current database type from the queries file, which is
		/// reread on every call. Null conditions return it raw with placeholders intact. Otherwise
		/// [0] fills the where/and placeholders, or blanks them, and [1] fills the sort
		/// placeholder. Exceptions are logged and give null.
		/// </summary>
		public override string GetSqlString(string p_sQueryId, string[] p_strConditions)
		{
			try
			{
				Framework syscomFramework_config = new Framework();
				syscomFramework_config.SetXMLFileName(m_plugin.PluginQueriesFile);
				FilterFramework queriesFF = syscomFramework_config.SqlQueries;
				
				string SQLString; 
				
				// The same query id can hold different SQL per database type, chosen by
				// m_sDatabaseType.
				SQLString = queriesFF.GetSqlQuery(p_sQueryId, m_sDatabaseType);

				// Callers such as GetSQLForSubReport rely on this early return to do their own
				// placeholder handling.
				if (p_strConditions == null)
					return SQLString;

				string whereCondition = "";
				string andCondition = "";

				// sets conditions to empty strings if there are not any (also a precaution)
				if ((p_strConditions[0] != null) && (p_strConditions[0].Length > 0))
				{
					whereCondition = " WHERE " + p_strConditions[0];
					andCondition = " AND " + p_strConditions[0];
				}

				// The sort placeholder is replaced only when exactly two conditions are passed and
				// the second is non-null; otherwise "[%sortcondition]" stays in the returned text.
				// An empty array throws when [0] is read and ends in the catch, returning null.
				SQLString = SQLString.Replace("[%wherecondition]", whereCondition);
				SQLString = SQLString.Replace("[%andcondition]", andCondition);
				
				//Build Sorting SQL String
				if (p_strConditions.Length == 2)
					if (p_strConditions[1] != null)
						SQLString = SQLString.Replace("[%sortcondition]", p_strConditions[1]);

				return SQLString;

			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.Message);
				return null;
			}
		}		

		/// <summary>
		/// Opens the new-custom-report wizard for the selected default report. On OK it adds the
		/// new filter as a child node in the tree; on cancel it logs either the wizard's error or a
		/// plain cancellation.
		/// </summary>
		private void EventOnAction_NewCustomReport(object sender)
		{
			try
			{
				Strings.SetModule("Wizards");
				
				//get the filter framework
				crmiFramework_filter = new Framework();
				crmiFramework_filter.SetXMLFileName(m_sDataFile);
				filterFramework = crmiFramework_filter.LNSSData;
				filterFramework.MoveToTool(m_strItemId);
				
				crmiFramework_query = new Framework();
				crmiFramework_query.SetXMLFileName(m_plugin.FilterQueriesFile);
				filterQuery = crmiFramework_query.LNSSFilterQuery;

				crmiFramework_config = new Framework();
				crmiFramework_config.SetXMLFileName(m_sConfigFile);
				// The selected item is a default report, so its config tool is found by the item
				// id itself.
				curTool = crmiFramework_config.MainTool.FindTool(m_strItemId);
				
				//create wizdata object	
				wizData = new WizardData(Reporter.CustomReports.WizardType.NewFilter);
				wizData.FilterFramework = filterFramework;
				wizData.FilterQuery = filterQuery;
				wizData.ReportId = m_strItemId;
				wizData.ReportName = curTool.GetProperty("name");
				wizData.ReportDescription = curTool.GetProperty("description");
				// The same icon path serves both the wizard and the new tree node added on
				// success.
				string iconPath = System.IO.Path.Combine(m_plugin.ImagesFolder, curTool.GetProperty("imageIndex"));
				wizData.ReportIcon = new Bitmap(iconPath);
				wizData.ReportIconIndex = curTool.GetProperty("imageIndex");
				wizData.DataFileName = this.m_sDataFile;
				wizData.ReportParentId = curTool.GetProperty("parentId");
				wizData.QueryId = curTool.GetProperty("queryId");
				wizData.ReportFile = curTool.GetProperty("reportFile");
				wizData.ReportFileSQL = curTool.GetProperty("reportFileSQL");

				//we have to support this here as well since the default report may has been renamed
				Filter filterDefault = filterFramework.GetDefaultFilter();
				// The title is read from the default filter's general tab rather than from the
				// tool, so a renamed default report shows its current title.
				filterDefault.SelectTab("tabGeneral");
				wizData.ReportTitle = filterDefault.GetProperty("reportTitle", true);
				
				//show wizard	
				CustomReportsWizard customReportsWiz = new CustomReportsWizard(Strings, wizData);
				// ShowDialog blocks this UI-thread handler; dlgRes is also stored in the shared
				// field.
				dlgRes = customReportsWiz.ShowDialog();		

				//if successfull - add filter and refresh Applications node
				if (dlgRes == DialogResult.OK)
				{
					// The wizard writes the new filter's id into wizData.FilterId, which is used
					// to read back its name for the node.
					filterDefault = filterFramework.FindFilter(wizData.FilterId);				
					_Framework.AddSubnodes(this, m_strItemId, m_sMainPluginId, filterDefault.GetProperty("name", false), wizData.FilterId, iconPath, iconPath, false, false);
				}
				else
				{
					// An empty GetError string distinguishes a user cancel, logged as info, from a
					// wizard failure, logged as an error.
					if (customReportsWiz.GetError() == "")
						GFILog.LogEntry(GFILogType.Info, "Wizard has been canceled by the user.");
					else
						GFILog.LogEntry(GFILogType.Error, customReportsWiz.GetError());				
				}
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.Message);
			}
		}

		/// <summary>
		/// Opens the edit wizard for the selected custom report and renames its tree node if the
		/// user confirms.
		/// </summary>
		private void EventOnAction_EditCustomReport(object sender)
		{
			try
			{
				Strings.SetModule("Wizards");
				
				//get the filter framework
				crmiFramework_filter = new Framework();
				crmiFramework_filter.SetXMLFileName(m_sDataFile);
				filterFramework = crmiFramework_filter.LNSSData;
				filterFramework.MoveToTool(m_strItemId);

				// The item here is a custom report, so the filter is found by its own id, while
				// the tool comes from the filter framework's parent id.
				Filter filter = filterFramework.FindFilter(m_strItemId);
				
				//get other references
				crmiFramework_query = new Framework();
				crmiFramework_query.SetXMLFileName(m_plugin.FilterQueriesFile);
				filterQuery = crmiFramework_query.LNSSFilterQuery;

				crmiFramework_config = new Framework();
				crmiFramework_config.SetXMLFileName(m_sConfigFile);
				curTool = crmiFramework_config.MainTool.FindTool(filterFramework.GetParentID());
							
				//create wizData object			
				wizData = new WizardData(Reporter.CustomReports.WizardType.EditFilter, m_strItemId);
				wizData.FilterFramework = filterFramework;
				wizData.FilterQuery = filterQuery;
				wizData.ReportId = curTool.GetProperty("id");
				wizData.ReportName = curTool.GetProperty("name");
				wizData.ReportDescription = curTool.GetProperty("description");
				wizData.ReportIcon = new Bitmap(System.IO.Path.Combine(m_plugin.ImagesFolder, curTool.GetProperty("imageIndex")));
				wizData.DataFileName = this.m_sDataFile;
				wizData.ReportParentId = curTool.GetProperty("parentId");				
				wizData.ReportFile = curTool.GetProperty("reportFile");
				wizData.ReportFileSQL = curTool.GetProperty("reportFileSQL");
				// The query id comes from the filter, not from the parent tool, because each
				// custom report stores its own.
				wizData.QueryId = filter.GetProperty("queryId", false);
						
				//we have to support this here as well since the default report may has been renamed
				Filter filterDefault = filterFramework.GetDefaultFilter();
				filterDefault.SelectTab("tabGeneral");
				wizData.ReportTitle = filterDefault.GetProperty("reportTitle", true);

				//show wizard					
				CustomReportsWizard customReportsWiz = new CustomReportsWizard(Strings, wizData);
				
				// The filter is looked up again after OK so the rename uses the name the wizard
				// just saved.
				if (customReportsWiz.ShowDialog() == DialogResult.OK)
				{
					//get filter
					filter = filterFramework.FindFilter(m_strItemId);				
				
					//rename node in the main view
					RenameNodeOnly( filter.GetProperty("name", false));
				}
				else
				{
					if (customReportsWiz.GetError() == "")
						GFILog.LogEntry(GFILogType.Info, "Wizard has been canceled by the user.");
					else
						GFILog.LogEntry(GFILogType.Error, customReportsWiz.GetError());
				}
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.Message);
			}
		}


		/// <summary>
		/// After a license check and a Yes answer, deletes the selected custom report on a worker
		/// thread that first takes the shared mutex, then removes the schedules based on it, the
		/// filter, its tree node and its favorite copy.
		/// </summary>
		public void EventOnAction_DeleteCustomReport(object sender)
		{
			try
			{
				// Without a valid license the method returns silently, before any prompt.
				if(GetValidLicenseKey() == false) return;

				Strings.SetModule("MessageBoxes");
				
				string strMsg  = Strings.GetString("IDS_DeleteCustomRep");
				string strHead = Strings.GetString("IDS_Confirm");
				
				DialogResult answer = MessageBox.Show(null, strMsg, strHead, MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1);
				if (answer == DialogResult.Yes)
				{
					// The progress dialog is created before the thread starts, because
					// DeleteReportThread reads it as its progress callback right away.
					m_LoadReportDialog = new LoadReportDialog(true);

					try
					{
						havingMutex = false;
						mut = new MutexClass();

						// CreateControl gives ctrl a handle on this UI thread so the worker can
						// Invoke the forced-close message here.
						ctrl = new UserControl();
						ctrl.CreateControl();					
						
						Thread control = new Thread(new ThreadStart(DeleteReportThread));
						control.IsBackground = false;
						control.Start();

						// ShowDialog blocks here until the worker closes the dialog after the
						// mutex phase; the deletion itself continues on the worker afterwards.
						m_LoadReportDialog.ShowDialog();
					}
					catch (Exception ex)
					{
						GFILog.LogEntry(GFILogType.Error, ex.Message);
					}				
				}
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.Message);
			}
		}

		/// <summary>
		/// Runs a report for the period picked by the clicked action's name. The inherited loading
		/// flag is raised during the run, and the host is asked to refresh the node before the run
		/// and after it.
		/// </summary>
		public void EventOnAction_RunReport(object sender)
		{
			try
			{
				// This return sits inside the try, so the finally block still runs: the flag is
				// cleared and the toolbar and node refresh requests are sent even when nothing
				// runs.
				if (sender == null || GetValidLicenseKey() == false || this.IsSchedulingServiceRunning() == false)
					return;

				this.m_bLoading = true;

				// A favorite copy runs its source report: "favrep1" becomes "rep1". A local is
				// used, so m_strItemId keeps its prefix.
				string sToolId;

				if (m_strItemId.StartsWith("fav"))
					sToolId = m_strItemId.Remove(0, 3);
				else
					sToolId = m_strItemId;

				_Framework.SendRequest(null, "MainApp", "RefreshNodeBefore", false);

				CommInterface.ActionItem menuItem = (CommInterface.ActionItem)sender;

				// The cases must match the names given in the menu builders. Every name not
				// listed, including all "Custom" and "TbCustom" runs, falls to the default case.
				switch (menuItem.Name)
				{
					case "Default:RunForToday":
					case "TbDefault:RunForToday":
						LoadReport(sToolId, "PRINODOR3_Today");
						break;
					case "Default:RunForYesterday":
					case "TbDefault:RunForYesterday":
						LoadReport(sToolId, "PRINODOR3_Yesterday");
						break;
					case "Default:RunForLast7Days":
					case "TbDefault:RunForLast7Days":
						LoadReport(sToolId, "PRINODOR3_Last7Days");
						break;
					case "Default:RunForLast30Days":
					case "TbDefault:RunForLast30Days":
						LoadReport(sToolId, "PRINODOR3_Last30Days");
						break;
					case "Default:RunForCustomDateRange":
					case "TbDefault:RunForCustomDateRange":
						// "CustomDate" is the same condition string that GetInstantParamList tests
						// to open the date-range wizard.
						LoadReport(sToolId, "CustomDate");
						break;
					default:
						LoadReport(sToolId, "Custom");
						break;
				}
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.Message);
			}
			finally
			{
				// The flag is cleared before UpdateToolbar so the toolbar is rebuilt in the idle
				// state.
				this.m_bLoading = false;
				_Framework.SendRequest(this, "MainApp", "UpdateToolbar", false);				
				_Framework.SendRequest(null, "MainApp", "RefreshNodeAfter", false);
			}
		}
		
		/// <summary>
		/// Starts the scheduled-report wizard for a default report. WizardType tells WorkerThread
		/// which case to prepare, the progress dialog covers the mutex wait, and the wizard itself
		/// opens later through Invoke.
		/// </summary>
		public void EventOnAction_NewScheduledDefaultReport(object sender)
		{
			this.WizardType = "NewScheduledDefaultReport";
			m_LoadReportDialog = new LoadReportDialog(true);

			try
			{
				havingMutex = false;
				Strings.SetModule("Wizards");
                mut = new MutexClass();

				// A fresh control created on this UI thread is where WorkerThread marshals the
				// wizard and any forced-close message.
				ctrl = new UserControl();

				ctrl.CreateControl();					
												
				Thread control = new Thread(new ThreadStart(WorkerThread));
				control.IsBackground = false;
				control.Start();

				// Returns once WorkerThread closes the dialog after its mutex phase; the wizard
				// appears afterwards through Invoke.
				m_LoadReportDialog.ShowDialog();
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.Message);
			}

		}

		/// <summary>
		/// Runs on the UI thread via OnDelegateNewScheduledDefaultReports. It shows the wizard
		/// built from wizData and, on OK, asks the scheduler component to add the new scheduled
		/// report.
		/// </summary>
		private void openNewScheduledDefaultReportWizard()
		{
			try
			{
				CustomReportsWizard customReportsWiz = new CustomReportsWizard(Strings, wizData);
				// The wizard can call back into PassDataToWizard to get a rebuilt wizData.
				customReportsWiz.passControl = new CustomReportsWizard.PassControl(PassDataToWizard);
				customReportsWiz.StartPosition = FormStartPosition.CenterScreen;
				dlgRes = customReportsWiz.ShowDialog();

				// Abort and Ignore are left to WorkerThread, which checks dlgRes after the Invoke
				// returns and then shows MsgThread's message.
				if(dlgRes == DialogResult.OK)
				{
					_Framework.SendRequest(this, "ScheduledReport", "AddNewScheduledReport", false);
				}
				else if(dlgRes == DialogResult.Abort || dlgRes == DialogResult.Ignore)
				{
					//wizard closed for some reason
				}
				else
				{
					if (customReportsWiz.GetError() == "")
						GFILog.LogEntry(GFILogType.Info, "Wizard has been canceled.");
					else
						GFILog.LogEntry(GFILogType.Error, customReportsWiz.GetError());
				}
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.ToString());
			}
		}
		
		/// <summary>
		/// Runs on ctrl's thread via Invoke. It shows an information box only when dlgRes is Abort
		/// or Ignore; any other result shows nothing.
		/// </summary>
		private void MsgThread()
		{
			Strings.SetModule("Wizards");

			if (dlgRes == DialogResult.Abort)
			{
				MessageBox.Show(Strings.GetString("IDS_MSGTHREAD_DIALOGRES_ABORT"), Strings.GetString("IDS_WIZARD_CLOSED"), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}

			if (dlgRes == DialogResult.Ignore)
			{
				MessageBox.Show(Strings.GetString("IDS_MSGTHREAD_DIALOGRES_IGNORE"), Strings.GetString("IDS_WIZARD_CLOSED"), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}	
		}

		/// <summary>
		/// Callback for the wizard: rebuilds the shared wizData for the wizard's current type from
		/// the XML files and returns it. A type not handled below returns wizData unchanged. In the
		/// edit case null is returned when the schedule or parent icon cannot be found. An
		/// exception is logged and the partly filled object is returned.
		/// </summary>
		private WizardData PassDataToWizard(object sender)
		{
			try
			{        
				switch(wizData.Type)
				{		
					//prepares a wizdata object for the creation of scheduled default report
					case (Reporter.CustomReports.WizardType.NewScheduledReport):
					{
																
						//get reference to the framework filter
						crmiFramework_filter = new Framework();
						// Same lookup as the NewScheduledDefaultReport case in WorkerThread:
						// config tool by item id, with the title from the default filter.
						crmiFramework_filter.SetXMLFileName(m_sDataFile);
						filterFramework = crmiFramework_filter.LNSSData;
						filterFramework.MoveToTool(m_strItemId);

						//get other references
						crmiFramework_query = new Framework();
						crmiFramework_query.SetXMLFileName(m_plugin.FilterQueriesFile);
						filterQuery = crmiFramework_query.LNSSFilterQuery;

						crmiFramework_config = new Framework();
						crmiFramework_config.SetXMLFileName(m_sConfigFile);
						curTool = crmiFramework_config.MainTool.FindTool(m_strItemId);

						//fill wizdata object
						wizData = new WizardData(Reporter.CustomReports.WizardType.NewScheduledReport);
						wizData.FilterFramework = filterFramework;
						wizData.ScheduleFileName = Config.ScheduledReportsFile;
						wizData.DataFileName = this.m_sDataFile;
						wizData.FilterQuery = filterQuery;
						wizData.ReportId = m_strItemId;
						wizData.ReportName = curTool.GetProperty("name");
						wizData.ReportDescription = curTool.GetProperty("description");
						string iconFile = curTool.GetProperty("imageIndex");
						wizData.ReportIcon = new Bitmap(System.IO.Path.Combine(m_plugin.ImagesFolder, iconFile));
						wizData.ReportIconIndex = iconFile;
						wizData.ApplicationId = m_sMainPluginId;
						wizData.ApplicationName = m_plugin.ProductName;
						wizData.ReportParentId = curTool.GetProperty("parentId");
						wizData.ScheduleId = "";						

						//we have to support this here as well since the default report may has been renamed
						Filter filterDefault = filterFramework.GetDefaultFilter();
						filterDefault.SelectTab("tabGeneral");
						wizData.ReportTitle = filterDefault.GetProperty("reportTitle", true);
	
						break;
					}

					//the sender of this eventhandler is the toolbar button delegate - prepares a wizdata object for new scheduled custom report
					case (Reporter.CustomReports.WizardType.NewScheduledFilter):
					{						
					
						//get reference to the framework filter
						crmiFramework_filter = new Framework();
						// For a scheduled custom report the parent tool supplies the icon, while
						// the filter found by the item id supplies the query, report files and
						// title.
						crmiFramework_filter.SetXMLFileName(m_sDataFile);
						filterFramework = crmiFramework_filter.LNSSData;
						filterFramework.MoveToTool(m_strItemId);

						//get other references
						crmiFramework_query = new Framework();
						crmiFramework_query.SetXMLFileName(m_plugin.FilterQueriesFile);
						filterQuery = crmiFramework_query.LNSSFilterQuery;

						crmiFramework_config = new Framework();
						crmiFramework_config.SetXMLFileName(m_sConfigFile);
						curTool = crmiFramework_config.MainTool.FindTool(filterFramework.GetParentID());

						//fill wizdata object
						wizData = new WizardData(Reporter.CustomReports.WizardType.NewScheduledFilter);						
						wizData.ScheduleFileName = Config.ScheduledReportsFile;
						wizData.DataFileName = this.m_sDataFile;
						wizData.ReportId = m_strItemId;
						string icon = curTool.GetProperty("imageIndex");
						wizData.ReportIcon = new Bitmap(System.IO.Path.Combine(m_plugin.ImagesFolder, icon));						
						wizData.ReportIconIndex = icon;
						wizData.ApplicationId = m_sMainPluginId;
						wizData.ApplicationName = m_plugin.ProductName;
						wizData.FilterQuery = filterQuery;
						wizData.ReportParentId = curTool.GetProperty("parentId");
						Filter currentFilter = filterFramework.FindFilter(m_strItemId);
						if (currentFilter == null)				
							GFILog.LogEntry(GFILogType.Error, "Unable to find parent custom report in xml file.");
						// After the null check logs, the code still reads from currentFilter, so a
						// missing filter ends in the catch below.
						wizData.QueryId = currentFilter.GetProperty("queryId", false);

						wizData.ReportFile = currentFilter.GetProperty("reportFile", false);
						wizData.ReportFileSQL = currentFilter.GetProperty("reportFileSQL", false);
						
						currentFilter.SelectTab("tabGeneral");
						wizData.ReportTitle = currentFilter.GetProperty("reportTitle", true);
						
						break;
					}

					//scheduled event has expired - open corresponding wizard
					case (Reporter.CustomReports.WizardType.EditScheduledReport):
					{
						
						//prepare wizdata object with scheduled report refernce
						crmiFramework_query = new Framework();
						crmiFramework_query.SetXMLFileName(m_plugin.FilterQueriesFile);
						filterQuery = crmiFramework_query.LNSSFilterQuery;
						
						wizData = new WizardData(Reporter.CustomReports.WizardType.EditScheduledReport);
						wizData.ScheduleFileName = Config.ScheduledReportsFile;
						wizData.FilterQuery = filterQuery;
						wizData.ScheduleId = this.tempScheduleID;
						wizData.ApplicationId = m_sMainPluginId;
						// Before filling in the report, the schedule id is checked against the
						// schedule file; if MoveToReport finds no entry, null is returned to the
						// wizard.
						wizData.ApplicationName = m_plugin.ProductName;
						
						//check if scheduler xml file is available							
						if (wizData.ScheduleSettings.MoveToReport(wizData.ScheduleId) == false)
							return null;
						
						//get scheduled report's node					
						string id = wizData.ScheduleSettings.GetProperty("parentID");
						
						//set wizdata's report id

						wizData.ReportId = id;
						
						//get filter framework for the target filter
						crmiFramework_filter = new Framework();
						// The parentID saved in the schedule entry says which report the schedule
						// runs, and so which tool the filter framework moves to.
						crmiFramework_filter.SetXMLFileName(m_sDataFile);	
						filterFramework = crmiFramework_filter.LNSSData;
						filterFramework.MoveToTool(id);
						wizData.FilterFramework = filterFramework;

						//set wizdata's image
						string icon = "";
						// Ids starting "repPlugIn" are default reports with the icon on their
						// config tool; any other id is treated as a custom report whose filter
						// carries the icon.
						if (id.StartsWith("repPlugIn"))
						{
							crmiFramework_config = new Framework();
							crmiFramework_config.SetXMLFileName(m_sConfigFile);
							curTool = crmiFramework_config.MainTool.FindTool(id);
							icon = curTool.GetProperty("imageIndex");
						}
						else
						{
							crmiFramework_filter = new Framework();
							crmiFramework_filter.SetXMLFileName(m_sDataFile);	
							filterFramework = crmiFramework_filter.LNSSData;
							filterFramework.MoveToTool(id);
							Filter tFilter = filterFramework.FindFilter(id);
							if (tFilter != null)
								icon = tFilter.GetProperty("imageIndex", false);
						}
						
						// With no icon found, the parent report is taken as missing and null is
						// returned.
						if (icon != "")
						{
							wizData.ReportIcon = new Bitmap(System.IO.Path.Combine(m_plugin.ImagesFolder, icon));
							wizData.ReportIconIndex = icon;
						}
						else
						{
							GFILog.LogEntry(GFILogType.Info, "Unable to focus to parent report!");
							return null;
						}

						//set wizdata's report title
						wizData.ScheduleSettings.SetScheduledWorkingNode("tabGeneral");
						// The title comes from the general tab of the schedule entry, not from the
						// report.
						wizData.ReportTitle = wizData.ScheduleSettings.GetProperty("reportTitle");
						
						break;
					}
					
				}						
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.Message);
			}

			return wizData;
		}


		/// <summary>
		/// Starts the scheduled-report wizard for a custom report; same dialog, thread and Invoke
		/// sequence as the default-report version, with a different WizardType.
		/// </summary>
		public void EventOnAction_NewScheduledCustomReport(object sender)
		{
			this.WizardType = "NewScheduledCustomReport";
			m_LoadReportDialog = new LoadReportDialog(true);

			try
			{
				havingMutex = false;
				Strings.SetModule("Wizards");
                mut = new MutexClass();

				//prepare and run a thread to prepare and load the wizard from the main thread
				ctrl = new UserControl();
				ctrl.CreateControl();					
												
				Thread control = new Thread(new ThreadStart(WorkerThread));
				control.IsBackground = false;
				control.Start();

				m_LoadReportDialog.ShowDialog();
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.Message);
			}
		}

		/// <summary>
		/// UI-thread counterpart of openNewScheduledDefaultReportWizard for custom reports, with
		/// the same OK, Abort/Ignore and cancel handling.
		/// </summary>
		private void openNewScheduledCustomReportWizard()
		{
			try
			{
				CustomReportsWizard customReportsWiz = new CustomReportsWizard(Strings, wizData);
				customReportsWiz.passControl = new CustomReportsWizard.PassControl(PassDataToWizard);
				
				customReportsWiz.StartPosition = FormStartPosition.CenterScreen;
				dlgRes = customReportsWiz.ShowDialog();

				if(dlgRes == DialogResult.OK)
				{
					_Framework.SendRequest(this, "ScheduledReport", "AddNewScheduledReport", false);
				}
				else if(dlgRes == DialogResult.Abort || dlgRes == DialogResult.Ignore)
				{
					//the wizard closed for some reason
				}
				else
				{
					if (customReportsWiz.GetError() == "")
						GFILog.LogEntry(GFILogType.Info, "Wizard has been canceled.");
					else
						GFILog.LogEntry(GFILogType.Error, customReportsWiz.GetError());
				}
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.ToString());
			}
		}
		

		
		
		/// <summary>
		/// Marks the selected report as a favorite after a confirmation. It asks the host to add a
		/// node with id "fav" + item id, so "rep1" becomes "favrep1" and "filter1" becomes
		/// "favfilter1", which are the prefixes FavoriteReportsMenu tests. It then saves
		/// favorite="1" to the matching XML file.
		/// </summary>
		public void EventOnAction_AddFavoriteReport(object sender)
		{
			try
			{
				Strings.SetModule("MessageBoxes");

				//dealing with a default report
				if (m_strItemId.StartsWith("rep"))
				{
					Framework syscomFramework_config = new Framework();
					syscomFramework_config.SetXMLFileName(m_sConfigFile);

					//get current FxTool
					FxTool currentTool = syscomFramework_config.MainTool.FindTool(m_strItemId);
					// The stored flag "1" blocks adding the same report twice; the user is told
					// and nothing changes.
					if (currentTool.GetProperty("favorite") == "1")
					{
						MessageBox.Show(Strings.GetString("IDS_AlreadyFavorite"), Strings.GetString("IDS_FavRepExists"), MessageBoxButtons.OK, MessageBoxIcon.Information);
						return;
					}
					if (MessageBox.Show(Strings.GetString("IDS_AddFavoriteRep"), Strings.GetString("IDS_Confirm"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{                        
                        // The same image path is passed twice to the host.
                        string sImage = System.IO.Path.Combine(m_plugin.ImagesFolder, currentTool.GetProperty("imageIndex"));
                        
						_Framework.SendRequest(this, "MainApp", "AddFavoriteReport", false, this, currentTool.GetProperty("name"),
							"fav" + m_strItemId, sImage, sImage, m_sMainPluginId);


						// The flag is saved only after the host request, so a failure before this
						// point leaves the config file unchanged.
						currentTool.SetProperty("favorite", "1");
						currentTool.SaveConfig(m_sConfigFile);
					}
				}

					//dealing with a custom report
				else
				{
					//get the filter framework
					Framework syscomFramework_filter = new Framework();
					// A custom report's favorite flag lives on its filter in the data file, not in
					// the config file.
					syscomFramework_filter.SetXMLFileName(m_sDataFile);
					FilterFramework filterFramework = syscomFramework_filter.LNSSData;
					filterFramework.MoveToTool(m_strItemId);

					Filter filter = filterFramework.FindFilter(m_strItemId);
					if (filter.GetProperty("favorite", false) == "1")
					{
						MessageBox.Show(Strings.GetString("IDS_AlreadyFavorite"), Strings.GetString("IDS_FavRepExists"), MessageBoxButtons.OK, MessageBoxIcon.Information);
						return;
					}
					else
					{
						//ask if user really wants to add this custom report to his favorites
						if (MessageBox.Show(Strings.GetString("IDS_AddFavoriteRep"), Strings.GetString("IDS_Confirm"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
						{
							//get the default report parent's tool node
							Framework syscomFramework_config = new Framework();
							syscomFramework_config.SetXMLFileName(m_sConfigFile);
							// Custom reports have no icon of their own here, so the parent default
							// report's tool provides it.
							FxTool currentTool = syscomFramework_config.MainTool.FindTool(filterFramework.GetParentID());

							string sImage = System.IO.Path.Combine(this.m_plugin.ImagesFolder, currentTool.GetProperty("imageIndex"));
							_Framework.SendRequest(this, "MainApp", "AddFavoriteReport", false, this, filter.GetProperty("name", false),
								"fav" + m_strItemId, sImage, sImage, m_sMainPluginId);

							filter.SetProperty("favorite", false, "1");
							filter.SaveFilters(m_sDataFile);
						}
					}
				}
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.Message);
			}
		}

		/// <summary>
		/// After a confirmation, clears the favorite flag on the source report and asks the host to
		/// remove the favorite node for the current item id.
		/// </summary>
		public void EventOnAction_RemoveFavoriteReport(object sender)
		{
			try
			{
				Strings.SetModule("MessageBoxes");

				if (MessageBox.Show(Strings.GetString("IDS_RemoveFavoriteRep"), Strings.GetString("IDS_Confirm"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{					
					//removing a default report
					if (m_strItemId.StartsWith("favrep"))
					{
						Framework syscomFramework_config = new Framework();
						syscomFramework_config.SetXMLFileName(m_sConfigFile);
						// The tool is looked up with m_strItemId as it stands, including its
						// prefix.
						FxTool currentTool = syscomFramework_config.MainTool.FindTool(m_strItemId);
						currentTool.SetProperty("favorite", "0");
						currentTool.SaveConfig(m_sConfigFile);
					}

					//removing a custom report
					else
					{
						//get the filter framework
						Framework syscomFramework_filter = new Framework();
						syscomFramework_filter.SetXMLFileName(m_sDataFile);
						FilterFramework filterFramework = syscomFramework_filter.LNSSData;
						filterFramework.MoveToTool(m_strItemId);

						Filter filter = filterFramework.FindFilter(m_strItemId);
						filter.SetProperty("favorite", false, "0");
						filter.SaveFilters(m_sDataFile);
					}

					// The host request runs for both branches, after the XML change has been
					// saved.
					_Framework.SendRequest(this, "MainApp", "RemoveFavoriteReport", false, m_strItemId, m_sMainPluginId);
				}
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.Message);
			}
		}

		/// <summary>
		/// Worker for EventOnAction_DeleteCustomReport, in two phases. First it waits for the named
		/// global mutex while advancing the progress dialog, then closes the dialog. Then it edits
		/// the schedule and data files and updates the tree. If the mutex cannot be created or
		/// obtained it returns before the second phase.
		/// </summary>
		private void DeleteReportThread()
		{
			// initialize the label and progress bar
			IProgressCallback progress = m_LoadReportDialog;
			// The dialog doubles as the progress callback; it is read through the field that
			// EventOnAction_DeleteCustomReport set just before starting this thread.
			progress.SetText(Strings.GetString("IDS_SYNCH"));
		
			try
			{
				//obtaining mutex
				GFILog.LogEntry(GFILogType.Info, "Attempting to create mutex.");
				// The "Global\\" prefix makes the named mutex visible across sessions. Any return
				// code other than 1 ends the method, and only the finally block runs to close the
				// dialog.
				if (mut.createMutex(false, "Global\\My.Mutex.Test") != 1)
				{
					GFILog.LogEntry(GFILogType.Info, "Error or locked mutex");
					return;
				}
				else
				{
					// Up to 20 waits of 500 ms, about 10 seconds in all. Each attempt adds 5, so
					// the bar reaches 100 exactly when the attempts run out (20 × 5 = 100).
					for (int i = 1; i <= 20; i++)
					{

						progress.Increment(5);

						if (mut.waitMutex(500, false) == true)
						{
							havingMutex = true;
							progress.StepTo(100);
							// The short sleep leaves the full bar visible briefly before the
							// dialog closes.
							System.Threading.Thread.Sleep(50);
							break;
						}
					}

					// After 20 failed waits the user gets the forced-close message on the UI
					// thread, and the deletion phase is skipped by the return.
					if (havingMutex == false)
					{
						GFILog.LogEntry(GFILogType.Info, "Aborting synchronization process ...");
						progress.End();

						// Invoke runs MsgThread, which shows a box only if dlgRes currently holds
						// Abort or Ignore.
						ctrl.Invoke(this.OnDelegateWizardForcedToClose);
						return;
					}
				}

				GFILog.LogEntry(GFILogType.Info, "Having mutex.");
				progress.StepTo(100);
				progress.End();
				havingMutex = true;

			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.ToString());
			}

            finally
            {
				// This finally runs on every path out of the first phase, including the returns,
				// so the modal dialog always closes and ShowDialog returns on the UI thread.
				if (progress != null)
					progress.End();
				m_LoadReportDialog.Close();
            }
			// Second phase, reached only without a return in the first: deletes schedules based on
			// this report, then the filter, node and favorite.
			try
			{								
				//retrieve a reference to the data framework
				Framework syscomFramework_filter = new Framework();
				syscomFramework_filter.SetXMLFileName(m_sDataFile);	
				FilterFramework currentFF = syscomFramework_filter.LNSSData;
				currentFF.MoveToTool(m_strItemId);

				//delete scheduled reports scheduled on current report

				Framework syscomFramework_schedule = new Framework();
				syscomFramework_schedule.SetXMLFileName(Config.ScheduledReportsFile);
				ScheduleSettings xml = syscomFramework_schedule.ScheduleReports;				

				string parentId = "";
				
				//move to reports and then next report
				bool bRes = xml.MoveFirstReport();
				// Walks every scheduled report and removes those whose parentID is this custom
				// report's id.
				while(bRes)
				{
					//retrieve scheduled report's parent's ID
					parentId = xml.GetProperty("parentID");				
					
					if (parentId == m_strItemId)
					{
						GFILog.LogEntry(GFILogType.Info, "Found scheduled report with id=" + xml.GetProperty("id") + " having its parent report the current custom report with id=" + m_strItemId + ". Deleting scheduled report with id=" + xml.GetProperty("id"));						
						xml.RemoveReport(xml.GetProperty("id"));
						// After a removal the loop reads the current report instead of moving
						// next, and continues while that call returns true.
						bRes = xml.GetCurrentReport();
					}
					else
					{
						bRes = xml.MoveNextReport();
					}
				}
				
				// The schedule file is saved and the scheduler asked to refresh before the mutex
				// is released, so the shared schedule file is only written while the mutex is
				// held.
				xml.SaveConfigFile(Config.ScheduledReportsFile);
				GFILog.LogEntry(GFILogType.Info, "Scheduler xml file saved.");				

				//tell the scheduler to refresh itself
				_Framework.SendRequest(this, "ScheduledReport", "RefreshScheduledList", false, m_sMainPluginId);

				try
				{
					if (havingMutex == true)
					{
						mut.releaseMutex();
						havingMutex = false;
						GFILog.LogEntry(GFILogType.Info, "Released the mutex.");
					}
				}
				catch (Exception ex)
				{
					GFILog.LogEntry(GFILogType.Error, "An exception occurred. " + ex.Message);
				}

				//remove the filter from  XML
				currentFF.RemoveFilter(m_strItemId);
				// The filter and node are removed after the mutex release; these changes touch the
				// data file and the tree, not the schedule file.
				currentFF.SaveFilters(m_sDataFile);

				//remove the report
				_Framework.DeleteNode(m_strItemId);
				// The id is dropped from the inherited collection of generated report plug-ins
				// only if present, so a report never run leaves it unchanged.
				if (m_hGeneratedReportPlugins.Contains(m_strItemId))
					m_hGeneratedReportPlugins.Remove(m_strItemId);
				
				//refresh favorites view
				_Framework.SendRequest(this, "MainApp", "RemoveFavoriteReport", false, "fav" + m_strItemId, m_sMainPluginId);
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.ToString());
			}
            finally
            {                
                try
                {
                    // Releases the mutex if an exception skipped the release above; the flag check
                    // stops a second release.
                    if (havingMutex == true)
                    {
                        mut.releaseMutex();
						havingMutex = false;
                        GFILog.LogEntry(GFILogType.Info, "Released the mutex.");
                    }
                }
                catch (Exception ex)
                {
                    GFILog.LogEntry(GFILogType.Error, "An exception occurred. " + ex.Message);
                }
            }
		}


		#region Scheduling Methods
		/// <summary>
		/// Host entry point for editing a schedule. It stores the id and wizard type for
		/// WorkerThread, shows the progress dialog while the worker waits for the mutex, and
		/// returns 1 once the dialog closes, or -1 if starting fails.
		/// </summary>
		public override int EditScheduledDefaultReportSettings(string sScheduleId)
		{
			
			this.tempScheduleID = sScheduleId;
			this.WizardType = "EditScheduledDefaultReport";

			m_LoadReportDialog = new LoadReportDialog(true);

			try
			{
				havingMutex = false;
				Strings.SetModule("Wizards");
				mut = new MutexClass();
				
				ctrl = new UserControl();
				ctrl.CreateControl();					
												
				Thread control = new Thread(new ThreadStart(WorkerThread));
				control.IsBackground = false;
				control.Start();
        		
				//wait until dialog closes				
				m_LoadReportDialog.ShowDialog();				
				// The return value is set when the progress dialog closes and does not carry the
				// wizard's result; the wizard opens later through Invoke.
				return 1;

			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.Message);
				return -1;
			}															
        }

		/// <summary>
		/// Shared worker for the three scheduling wizards. It takes the mutex as in
		/// DeleteReportThread, closes the progress dialog, fills wizData according to WizardType,
		/// releases the mutex and opens the matching wizard on ctrl's thread. Afterwards it shows
		/// the forced-close message if the wizard ended with Abort or Ignore.
		/// </summary>
		private void WorkerThread()
		{


			// initialize the label and progress bar
			IProgressCallback progress = m_LoadReportDialog;
			progress.SetText(Strings.GetString("IDS_SYNCH"));

			try
			{
				//obtaining mutex
				GFILog.LogEntry(GFILogType.Info, "Attempting to create mutex.");
				// A failed create returns at once; the finally below still closes the dialog, and
				// the wizard phase is skipped.
				if (mut.createMutex(false, "Global\\My.Mutex.Test") != 1)
				{
					GFILog.LogEntry(GFILogType.Info, "Error or locked mutex");
					return;
				}
				else
				{
					for (int i = 1; i <= 20; i++)
					{

						progress.Increment(5);

						if (mut.waitMutex(500, false) == true)
						{
							havingMutex = true;
							progress.StepTo(100);
							System.Threading.Thread.Sleep(50);
							break;
						}
					}

					if (havingMutex == false)
					{
						GFILog.LogEntry(GFILogType.Info, "Aborting synchronization process ...");
						progress.End();

						ctrl.Invoke(this.OnDelegateWizardForcedToClose);
						return;
					}
				}

				GFILog.LogEntry(GFILogType.Info, "Having mutex.");
				progress.StepTo(100);
				progress.End();
				havingMutex = true;


			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.ToString());
			}

			finally
			{
				if (progress != null)
					progress.End();
				m_LoadReportDialog.Close();
			}


			// Wizard phase: each case releases the mutex before its Invoke, so the mutex is not
			// held while the modal wizard is open.
			try
			{            
				// An unknown WizardType is only logged by the default case; no wizard opens.
				switch (this.WizardType)
				{
						//prepares wizard for editing scheduled report
					case ("EditScheduledDefaultReport"):
					{
						//prepare and load the wizard
						GFILog.LogEntry(GFILogType.Info, "Preparing data for Wizard...");
						
						//get queries referrence: these information will be contained in the wizdata object
						crmiFramework_filter = new Framework();
						crmiFramework_filter.SetXMLFileName(m_plugin.FilterQueriesFile);
						filterQuery = crmiFramework_filter.LNSSFilterQuery;

						//prepare wizdata object for the custom report wizard				
						wizData = new WizardData(Reporter.CustomReports.WizardType.EditScheduledReport);
						wizData.ScheduleFileName = Config.ScheduledReportsFile;
						wizData.FilterQuery = filterQuery;
						wizData.ScheduleId = this.tempScheduleID;
						wizData.ApplicationId = m_sMainPluginId;
						wizData.ApplicationName = m_plugin.ProductName;

						//check if scheduler xml file is available
						string id = "";
						// If the schedule is missing, id stays "" and the report title is not set;
						// the icon lookup below then finds nothing and the method returns.
						if (wizData.ScheduleSettings.MoveToReport(wizData.ScheduleId))
						{
							//get scheduled report's node
							id = wizData.ScheduleSettings.GetProperty("parentID");

							wizData.ScheduleSettings.SetScheduledWorkingNode("tabGeneral");
							wizData.ReportTitle = wizData.ScheduleSettings.GetProperty("reportTitle");						
						}
						else
							GFILog.LogEntry(GFILogType.Error, "Unable to find the scheduled report.");

						//set wizdata's report id
						wizData.ReportId = id;						

						//get framework for the target filter
						crmiFramework_filter = new Framework();
						// The filter framework is positioned on the schedule's parent report so
						// the wizard edits that report's filters.
						crmiFramework_filter.SetXMLFileName(m_sDataFile);	
						filterFramework = crmiFramework_filter.LNSSData;
						filterFramework.MoveToTool(id);
						wizData.FilterFramework = filterFramework;

						//set wizdata's image
						string icon = "";
						// Same default-versus-custom icon lookup as in PassDataToWizard: a
						// "repPlugIn" id reads the config tool, any other id reads its filter.
						if (id.StartsWith("repPlugIn"))
						{
							crmiFramework_config = new Framework();
							crmiFramework_config.SetXMLFileName(m_sConfigFile);
							curTool = crmiFramework_config.MainTool.FindTool(id);
							icon = curTool.GetProperty("imageIndex");
						}
						else
						{
							crmiFramework_filter = new Framework();
							crmiFramework_filter.SetXMLFileName(m_sDataFile);
							filterFramework = crmiFramework_filter.LNSSData;
							filterFramework.MoveToTool(id);
							Filter tFilter = filterFramework.FindFilter(id);
							if (tFilter != null)
								icon = tFilter.GetProperty("imageIndex", false);
						}
						
						if (icon != "")
						{
							wizData.ReportIcon = new Bitmap(System.IO.Path.Combine(m_plugin.ImagesFolder, icon));
							wizData.ReportIconIndex = icon;
						}
						else
						{
							GFILog.LogEntry(GFILogType.Info, "Unable to focus to parent report!");
							// Returning here skips the Invoke; the outer finally still releases
							// the mutex.
							return;
						}

						//exit mutex
						if (havingMutex == true)
						{
							mut.releaseMutex();
							havingMutex = false;
							GFILog.LogEntry(GFILogType.Info, "Released the mutex.");
						}

						// Blocks until openEditScheduledDefaultReportWizard returns, so dlgRes
						// holds this wizard's result when the check at the end runs.
						ctrl.Invoke(this.OnDelegateEditScheduledDefaultReports);

						break;
					}
						//prepares wizard for creating new scheduled default report
					case ("NewScheduledDefaultReport"):
					{
						//prepare and load the wizard
						GFILog.LogEntry(GFILogType.Info, "Preparing data for Wizard...");
						
						//get reference to the framework filter
						crmiFramework_filter = new Framework();
						crmiFramework_filter.SetXMLFileName(m_sDataFile);	
						filterFramework = crmiFramework_filter.LNSSData;
						filterFramework.MoveToTool(m_strItemId);

						//get queries referrence: these information will be contained in the wizdata object
						crmiFramework_query = new Framework();
						crmiFramework_query.SetXMLFileName(m_plugin.FilterQueriesFile);
						filterQuery = crmiFramework_query.LNSSFilterQuery;

						//get other references
						crmiFramework_config = new Framework();
						crmiFramework_config.SetXMLFileName(m_sConfigFile);
						// A default report's tool is found directly by the item id, unlike the
						// custom-report case, which goes through the filter's parent id.
						curTool = crmiFramework_config.MainTool.FindTool(m_strItemId);

						//prepare wizdata object for the custom report wizard
						wizData = new WizardData(Reporter.CustomReports.WizardType.NewScheduledReport);
						wizData.FilterFramework = filterFramework;
						wizData.ScheduleFileName = Config.ScheduledReportsFile;
						wizData.DataFileName = this.m_sDataFile;
						wizData.FilterQuery = filterQuery;
						wizData.ReportId = m_strItemId;
						wizData.ReportName = curTool.GetProperty("name");
						wizData.ReportDescription = curTool.GetProperty("description");
						string iconFile = curTool.GetProperty("imageIndex");
						wizData.ReportIcon = new Bitmap(System.IO.Path.Combine(m_plugin.ImagesFolder, iconFile));
						wizData.ReportIconIndex = iconFile;
						wizData.ApplicationId = m_sMainPluginId;
						wizData.ApplicationName = m_plugin.ProductName;
						wizData.ReportParentId = curTool.GetProperty("parentId");
						// Report files and query id come from the tool, which holds them for
						// default reports.
						wizData.ReportFile = curTool.GetProperty("reportFile");
						wizData.ReportFileSQL = curTool.GetProperty("reportFileSQL");
						wizData.ScheduleId = "";
						wizData.QueryId = curTool.GetProperty("queryId");						
						
						//we have to support this here as well since the default report may has been renamed
						Filter filterDefault = filterFramework.GetDefaultFilter();
						filterDefault.SelectTab("tabGeneral");
						wizData.ReportTitle = filterDefault.GetProperty("reportTitle", true);
                                                
						//exit mutex
						if (havingMutex == true)
						{
							mut.releaseMutex();
							havingMutex = false;
							GFILog.LogEntry(GFILogType.Info, "Released the mutex.");
						}						
						
						ctrl.Invoke(this.OnDelegateNewScheduledDefaultReports);

						break;
					}

						//prepares wizard for creating new scheduled custom report
					case ("NewScheduledCustomReport"):
					{

						//prepare and load the wizard
						GFILog.LogEntry(GFILogType.Info, "Preparing data for Wizard...");
						
						//get reference to the framework filter
						crmiFramework_filter = new Framework();
						crmiFramework_filter.SetXMLFileName(m_sDataFile);
						filterFramework = crmiFramework_filter.LNSSData;
						filterFramework.MoveToTool(m_strItemId);

						//get other references
						crmiFramework_config = new Framework();
						crmiFramework_config.SetXMLFileName(m_sConfigFile);
						// The item is a custom report, so its parent default report's tool
						// supplies icon and parent id.
						curTool = crmiFramework_config.MainTool.FindTool(filterFramework.GetParentID());

						//prepare wizdata object for the custom report wizard
						wizData = new WizardData(Reporter.CustomReports.WizardType.NewScheduledFilter);
						wizData.ScheduleFileName = Config.ScheduledReportsFile;
						wizData.DataFileName = this.m_sDataFile;
						wizData.ReportId = m_strItemId;
						string icon = curTool.GetProperty("imageIndex");
						wizData.ReportIcon = new Bitmap(System.IO.Path.Combine(m_plugin.ImagesFolder, icon));
						wizData.ReportIconIndex = icon;
						wizData.ApplicationId = m_sMainPluginId;
						wizData.ApplicationName = m_plugin.ProductName;
						wizData.ReportParentId = curTool.GetProperty("parentId");
						Filter currentFilter = filterFramework.FindFilter(m_strItemId);
						if (currentFilter == null)				
							GFILog.LogEntry(GFILogType.Error, "Unable to find parent custom report in xml file.");				
						// The description comes from the filter itself, while the title below
						// still comes from the default filter of the same tool.
						wizData.ReportDescription = currentFilter.GetProperty("description", false);

						//we have to support this here as well since the default report may has been renamed
						Filter filterDefault = filterFramework.GetDefaultFilter();
						filterDefault.SelectTab("tabGeneral");
						wizData.ReportTitle = filterDefault.GetProperty("reportTitle", true);

						if (havingMutex == true)
						{
							mut.releaseMutex();
							havingMutex = false;
							GFILog.LogEntry(GFILogType.Info, "Released the mutex.");
						}
						
						ctrl.Invoke(this.OnDelegateNewScheduledCustomReports);

						break;
					}
					default:
						GFILog.LogEntry(GFILogType.Error, "Incorrect wizardType value!");
						break;
				}
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Exception occurred: " + ex.Message);
			}

			finally
			{
				try
				{
					// Covers every exit from the switch, including returns and exceptions before a
					// case's own release.
					if (havingMutex == true)
					{
						mut.releaseMutex();
						havingMutex = false;
						GFILog.LogEntry(GFILogType.Info, "Released the mutex.");
					}
				}
				catch (Exception ex)
				{
					GFILog.LogEntry(GFILogType.Error, "Exception occurred: " + ex.Message);
				}
			}

			// dlgRes was set by the wizard that the Invoke above ran; Abort or Ignore means it
			// closed without the user, so the explanation is shown on the UI thread.
			if (dlgRes == DialogResult.Abort || dlgRes == DialogResult.Ignore) 
				ctrl.Invoke(this.OnDelegateWizardForcedToClose);
		}
		#endregion


		/// <summary>
		/// Runs on the UI thread via OnDelegateEditScheduledDefaultReports. On OK the wizard has
		/// already saved the schedule, so nothing else happens; Abort and Ignore are reported
		/// afterwards by WorkerThread.
		/// </summary>
		private void openEditScheduledDefaultReportWizard()
		{
			try
			{
				//show wizard
				CustomReportsWizard customReportsWiz = new CustomReportsWizard(Strings, wizData);
				customReportsWiz.passControl = new CustomReportsWizard.PassControl(PassDataToWizard);
				customReportsWiz.StartPosition = FormStartPosition.CenterScreen;
				dlgRes = customReportsWiz.ShowDialog();
				
				if (dlgRes == DialogResult.OK)
				{
					//nothing more to do
				}
				else if(dlgRes == DialogResult.Abort || dlgRes == DialogResult.Ignore)
				{
					//wizard closed for some reason
				}
				else
				{
					if (customReportsWiz.GetError() == "")
						GFILog.LogEntry(GFILogType.Info, "Wizard has been canceled by the user.");
					else
						GFILog.LogEntry(GFILogType.Error, customReportsWiz.GetError());
				}
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, ex.ToString());
			}
		}

		/// <summary>
		/// Runs on the UI thread via Invoke from WorkerSpecialThread while GetInstantParamList
		/// pumps messages. It stores the wizard result in dlgRes for GetInstantParamList to read,
		/// and clears SpecialWizardOpened on OK, on cancel and on error so the wait loop can end.
		/// </summary>
		private void openSpecialWizard()
		{
			CustomReportsWizard customReportsWiz = new CustomReportsWizard(Strings, wizData);
			customReportsWiz.StartPosition = FormStartPosition.CenterScreen;
			dlgRes = customReportsWiz.ShowDialog();

			// On OK the data file is reloaded and a leading "fav" is again stripped from
			// m_strItemId before the filter is chosen by prefix.
			if(dlgRes == DialogResult.OK)
			{
				//get reference to the framework filter
				crmiFramework_config = new Framework();
				crmiFramework_config.SetXMLFileName(m_sDataFile);
			
				filterFramework = crmiFramework_config.LNSSData;
				filterFramework.MoveToTool(m_strItemId);

				//IMPORTANT!!!
				//if current item is a default/fav report move to the first available filter
				Filter currentFilter = null;

				//remove "fav" characters from itemId string before checking
				if (m_strItemId.StartsWith("fav"))
					m_strItemId = m_strItemId.Remove(0,3);

				//if is default report
				if (m_strItemId.StartsWith("repPlugIn"))
					currentFilter = filterFramework.GetDefaultFilter();
						//if is custom report
				else if (m_strItemId.StartsWith("filter"))
					currentFilter = filterFramework.FindFilter(m_strItemId);

				GFILog.LogEntry(GFILogType.Info, "The wizard has been succeeded.");
			}	
			else if (dlgRes == DialogResult.Cancel)
			{
				GFILog.LogEntry(GFILogType.Info, "The wizard has been canceled by the user.");
				// Clearing the flag before returning ends the wait loop in GetInstantParamList,
				// which then sees a non-OK dlgRes and returns null.
				this.SpecialWizardOpened = false;
				return;
			}
			else
			{
				GFILog.LogEntry(GFILogType.Error, customReportsWiz.GetError());
				this.SpecialWizardOpened = false;
				return;
			}

			this.SpecialWizardOpened = false;	
		}






		int CommInterface.IPlugin.OnRequest(CommInterface.IPlugin sender, string sRequest, object[] oArgs)
		{
			// All requests are forwarded to the inherited handler.
			return (base.OnRequest(sender, sRequest, oArgs));
		}
    }
}
