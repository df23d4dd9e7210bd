/*
 * Turns a report's filter or schedule settings into what the report host asks for. One product is
 * an 8-row table of cover-page parameters: title, description, readable filter list, date range
 * and user. The other is SQL text: a WHERE condition built from the filter queries and a date
 * range on [AGENT_LOGS].[MESSAGE_TIMESTAMP], plus an ORDER BY clause. Each task has an interactive
 * form reading a reporterCRMI.Filter and a scheduled form reading ScheduleSettings, where a
 * parentID starting "repPlugIn" makes the schedule's own tabPeriod supply the dates. Both sources
 * act as cursors: SelectTab or SetScheduledWorkingNode must come before GetProperty, and
 * MoveFirstQuery/MoveNextQuery walk the queries.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using AppPlugin;
using reporterCRMI;
using GfiLogging;

namespace LandeNo
{
	/// <summary>
	/// Host-facing plugin object. The host constructs it with its configuration and then calls
	/// GetParametersValues for cover-page values and GetDataParam for the WHERE text, each in an
	/// interactive or a scheduled overload. The static helpers below hold the real logic and share
	/// no state with the instance, so the public static ones can also be called without an
	/// instance.
	/// </summary>
	public class ReportParamsClass: AppPlugin.IEntityPlugin
	{
		private const string _MsAccessId    = "DB_MSACCESS";
		private const string _MsSQLServerId = "DB_MSSQLSERVER";

		/// <summary>
		/// Plugin configuration from the constructor. Both GetDataParam overloads read its
		/// FilterQueriesFile to load the query definitions, and the scheduled one also logs its
		/// PluginDataFile. If it is null, those reads throw inside the try blocks there, so the
		/// call logs the error and returns null instead of failing.
		/// </summary>
		private reporterCRMI.PluginConfig	    m_plugin;
		/// <summary>
		/// Resource strings handed in by the host alongside the configuration and kept for the
		/// object's lifetime.
		/// </summary>
		private reporterCRMI.ResStrings		    m_resStrings;

        /// <summary>
        /// Stores both references exactly as passed, without checks; no other work happens until
        /// the host calls the other members.
        /// </summary>
        public ReportParamsClass(reporterCRMI.PluginConfig pc, reporterCRMI.ResStrings resStrings)
		{				
			m_plugin	= pc;
			m_resStrings = resStrings;
		}		

        /// <summary>
        /// No embedded control is offered to the host; returning null is the whole implementation.
        /// </summary>
        System.Windows.Forms.UserControl IEntityPlugin.PluginControl
        {
            get { return null; }
        }

        /// <summary>
        /// The plugin gives the host an empty label string.
        /// </summary>
        public string GetLabel()
        {
            return "";
        }

        /// <summary>
        /// Interactive form: fills an 8 by 2 table whose column 0 holds a parameter name and column
        /// 1 its string value. Rows are 0 ShowCoverPage, 1 CP_RepTitle, 2 CP_RepDescription, 3
        /// CP_RepFilters, 4 CP_DateFrom, 5 CP_DateTo, 6 CP_GeneratedBy and 7 CP_RepTitle2. Rows 4
        /// and 5 stay null when runCondition matches no case or a Custom choice is outside the
        /// handled values. The whole result is null when the period tab holds an unparsable
        /// selectedType or relativeVal.
        /// </summary>
        public string[,] GetParametersValues(reporterCRMI.Filter filter, string runCondition)
        {
            // Eight rows are fixed. Adding a parameter means raising this size and taking a new
            // row index, since every row from 0 to 7 is already assigned below.
            string[,] retVal = new string[8, 2];

            CultureInfo culture = new System.Globalization.CultureInfo("en-US", false);

            // GetProperty reads from the selected tab, so the General tab has to be selected
            // before the cover-page values are read. The Custom branch later switches to
            // tabPeriod, which is why all General-tab reads and the query loop come first.
            filter.SelectTab("tabGeneral");

            // Show Cover Page
            retVal[0, 0] = "ShowCoverPage";
            // The value is passed through as the filter returns it, with no conversion to a
            // boolean.
            retVal[0, 1] = filter.GetProperty("showCoverPage", false);

            //CP_RepTitle
            retVal[1, 0] = "CP_RepTitle";
            retVal[1, 1] = filter.GetProperty("reportTitle", true);

            //CP_RepTitle2
            retVal[7, 0] = "CP_RepTitle2";
            // Row 7 is filled here, out of row order, with the same reportTitle value as row 1, so
            // in this method both parameter names carry identical text.
            retVal[7, 1] = filter.GetProperty("reportTitle", true);

            //CP_RepDescription
            retVal[2, 0] = "CP_RepDescription";
            retVal[2, 1] = filter.GetProperty("description", false);

            // CustomTab
            string filtersText = "";
            // Builds the readable filter list for the cover page by walking every query on the
            // General tab; MoveFirstQuery returning false leaves the text empty. Take two queries
            // whose parts are "Computer", "equals", "PC1" and "AND", "User", "contains", "bob".
            // They give "Computer equals PC1\nAND User contains bob".
            for (bool queryMoved = filter.MoveFirstQuery(); queryMoved; queryMoved = filter.MoveNextQuery())
            {
                // A newline goes in only before the second and later entries, so the text has no
                // leading or trailing line break.
                if (filtersText.Length != 0)
                    filtersText += "\n";

                // The joining operator, when present, starts the line followed by one space; an
                // empty operator adds nothing.
                if (filter.GetQueryProperty("operator").Length > 0)
                    filtersText += filter.GetQueryProperty("operator") + " ";

                // The last part is the property fetched with a null key, the same one
                // GetTabGeneralDataParam uses as a query's value unless hasSampleValue is "1".
                // Here it appears as stored, without the escaping the SQL path applies.
                filtersText += filter.GetQueryProperty("name") + " " + filter.GetQueryProperty("stringcondition") + " " + filter.GetQueryProperty(null);
            }
            retVal[3, 0] = "CP_RepFilters";
            retVal[3, 1] = filtersText;

            //Date filters
            int year    = DateTime.Now.Year;
            // year, month and day start as today's date and act as a working date that the
            // Yesterday and Last N Days cases step backwards. Only the range start is built from
            // them; the end of a multi-day range is rebuilt from DateTime.Now.
            int month   = DateTime.Now.Month;
            int day     = DateTime.Now.Day;

            // Four fixed run conditions compute a range from the clock; "CustomDate" and "Custom"
            // share one branch that reads the user's choice from tabPeriod. Any other value skips
            // the switch and leaves rows 4 and 5 null.
            switch (runCondition)
            {
                case "PRINODOR3_Today":     // Today

                    DateTime datStartDate;
                    DateTime datEndDate;

                    // Today runs from local midnight to 23:59:59 of the current date, the first
                    // and last whole second of the same calendar day.
                    datStartDate = new DateTime(year, month, day,  0,  0,  0);
                    datEndDate   = new DateTime(year, month, day, 23, 59, 59);

                    retVal[4, 0] = "CP_DateFrom";
                    retVal[4, 1] = datStartDate.ToString();
                    retVal[5, 0] = "CP_DateTo";
                    retVal[5, 1] = datEndDate.ToString();

                break;
                case "PRINODOR3_Yesterday":    // Yesterday
                    // Yesterday needs its own rollover. On 1 January it becomes 31 December of the
                    // previous year, on the first of any other month it becomes the last day of
                    // the previous month, and otherwise it is just the day before. For example, on
                    // 1 March 2024 month becomes 2 and DaysInMonth(2024, 2) gives 29, so the range
                    // is 29 February 2024 from 00:00:00 to 23:59:59.
                    if (DateTime.Now.Month == 1 && DateTime.Now.Day == 1)
                    {
                        year    = DateTime.Now.Year - 1;
                        month   = 12;
                        day     = 31;
                    }
                    else if (DateTime.Now.Day == 1)
                    {
                        month   = DateTime.Now.Month - 1;
                        // year can stay as it is here because month is at least 2 on this path, so
                        // month minus 1 stays within the current year.
                        day     = DateTime.DaysInMonth(year, month);
                    }
                    else
                        day   = DateTime.Now.Day - 1;

                    DateTime datStartDate1;
                    DateTime datEndDate1;

                    datStartDate1 = new DateTime(year, month, day,  0,  0,  0);
                    datEndDate1   = new DateTime(year, month, day, 23, 59, 59);

                    retVal[4, 0] = "CP_DateFrom";
                    retVal[4, 1] = datStartDate1.ToString();
                    retVal[5, 0] = "CP_DateTo";
                    retVal[5, 1] = datEndDate1.ToString();
                break;
                case "PRINODOR3_Last7Days":    //Last 7 Days
                    // Steps the working date back six times, one day per pass, so the range spans
                    // today plus the six days before it, seven calendar dates. On 3 February the
                    // passes give 2, 1, then 31 January, 30, 29 and 28, so the start is 28 January
                    // 00:00:00.
                    for (int i = 1; i < 7; i++)
                    {
                        // A step taken from 1 January moves to 31 December of the previous year;
                        // within six steps at most one month or year boundary is crossed.
                        if (day == 1 && month == 1)
                        {
                            year    = DateTime.Now.Year - 1;
                            month   = 12;
                            day     = 31;
                        }
                        else if (day == 1)
                        {
                            // Since six steps cross at most one boundary, the month before the
                            // current one is the only month this branch can move into, and
                            // DaysInMonth gives its last day.
                            month   = DateTime.Now.Month - 1;
                            day     = DateTime.DaysInMonth(year, month);
                        }
                        else
                            day-- ;                        
                    }
            
                    DateTime datStartDate2;
                    DateTime datEndDate2;

                    datStartDate2 = new DateTime(year, month, day,  0,  0,  0);
                    // The end bound is rebuilt from the clock, not from the stepped date, so it is
                    // the last second of today.
                    datEndDate2   = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

                    retVal[4, 0] = "CP_DateFrom";
                    retVal[4, 1] = datStartDate2.ToString();
                    retVal[5, 0] = "CP_DateTo";
                    retVal[5, 1] = datEndDate2.ToString();
                break;
                case "PRINODOR3_Last30Days":    // Last 30 Days
                    // Same stepping as the seven-day case but with 29 passes, so the range holds
                    // 30 calendar dates. On 5 March 2024 the first four passes reach 1 March, the
                    // fifth moves to 29 February, and 24 more end at 5 February.
                    for (int i = 1; i < 30; i++)
                    {
                        if (day == 1 && month == 1)
                        {
                            year = DateTime.Now.Year - 1;
                            month = 12;
                            day = 31;
                        }
                        else if (day == 1)
                        {
                            // Here the month is decremented from the working month, because 29
                            // steps can cross two boundaries when a short February lies between.
                            // From 1 March 2023 the first pass lands on 28 February, 27 more reach
                            // 1 February, and the last moves to 31 January.
                            month = month - 1;
                            day = DateTime.DaysInMonth(year, month);
                        }
                        else
                            day--;
                    }

                    DateTime datStartDate3;
                    DateTime datEndDate3;

                    datStartDate3 = new DateTime(year, month, day,  0,  0,  0);
                    // The end bound again comes from today, independent of the stepped start.
                    datEndDate3   = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

                    retVal[4, 0] = "CP_DateFrom";
                    retVal[4, 1] = datStartDate3.ToString();
                    retVal[5, 0] = "CP_DateTo";
                    retVal[5, 1] = datEndDate3.ToString();
                break;
                case "CustomDate":
                case "Custom":
                    // From here on GetProperty reads the Period tab, so the General-tab reads
                    // above must already be done.
                    filter.SelectTab("tabPeriod");
            
                    int selectedType = 0;
                    try
                    {
                        // Convert.ToInt32 yields 0 for a null string, so a missing selectedType
                        // behaves like 0. Non-numeric text throws, and the method returns null,
                        // discarding the rows already filled.
                        selectedType = Convert.ToInt32(filter.GetProperty("selectedType", true));
                    }
                    catch (Exception)
                    {
                        //should be caught on validate!
                        return null;
                    }
                    // selectedType picks how the period is given: 0 is a relative range chosen by
                    // relativeVal, 1 a single day from dayDate, 2 a whole month from monthYear and
                    // monthMonth, and 3 an explicit range from rangeFirst and rangeLast. Any other
                    // number leaves rows 4 and 5 null.
                    switch(selectedType)
                    {
                        case 0:
                            // The working date is reset to today before the relative cases step it
                            // back.
                            year    = DateTime.Now.Year;
                            month   = DateTime.Now.Month;
                            day     = DateTime.Now.Day;

                            int relativeVal = 0;
                            try
                            {
                                // int.Parse throws for null as well as for non-numeric text, so
                                // unlike selectedType, a missing relativeVal also makes the whole
                                // method return null.
                                relativeVal= int.Parse(filter.GetProperty("relativeVal", true));
                            }
                            catch (Exception)
                            {
                                //should be caught on validate!
                                return null;
                            }
					    
                            // relativeVal 0 to 3 repeats the Today, Yesterday, Last 7 Days and
                            // Last 30 Days calculations of the fixed run conditions; other values
                            // leave rows 4 and 5 unset.
                            switch(relativeVal)
                            {
                                case 0:
                                    DateTime datStartDate4 = new DateTime(year, month, day, 0, 0, 0);
                                    DateTime datEndDate4   = new DateTime(year, month, day, 23, 59, 59);

                                    retVal[4, 0] = "CP_DateFrom";
                                    retVal[4, 1] = datStartDate4.ToString();
                                    retVal[5, 0] = "CP_DateTo";
                                    retVal[5, 1] = datEndDate4.ToString();
                                break;
                                case 1:
                                    // Same day-before rollover as the Yesterday run condition: 1
                                    // January goes to 31 December of last year, and the first of
                                    // another month goes to the previous month's last day.
                                    if (DateTime.Now.Month == 1 && DateTime.Now.Day == 1)
                                    {
                                        year    = DateTime.Now.Year - 1;
                                        month   = 12;
                                        day     = 31;
                                    }
                                    else if (DateTime.Now.Day == 1)
                                    {
                                        month   = DateTime.Now.Month - 1;
                                        day     = DateTime.DaysInMonth(year, month);
                                    }
                                    else
                                        day = DateTime.Now.Day - 1;

                                    DateTime datStartDate5 = new DateTime(year, month, day, 0, 0, 0);
                                    DateTime datEndDate5   = new DateTime(year, month, day, 23, 59, 59);

                                    retVal[4, 0] = "CP_DateFrom";
                                    retVal[4, 1] = datStartDate5.ToString();
                                    retVal[5, 0] = "CP_DateTo";
                                    retVal[5, 1] = datEndDate5.ToString();
                                break;
                                case 2:
                                    // Six backward steps as in the Last 7 Days run condition; the
                                    // end stays today at 23:59:59.
                                    for (int i = 1; i < 7; i++)
                                    {
                                        if (day == 1 && month == 1)
                                        {
                                            year    = DateTime.Now.Year - 1;
                                            month   = 12;
                                            day     = 31;
                                        }
                                        else if (day == 1)
                                        {
                                            month   = DateTime.Now.Month - 1;
                                            day     = DateTime.DaysInMonth(year, month);
                                        }
                                        else
                                            day --;
                                    }
                            
                                    DateTime datStartDate6 = new DateTime(year, month, day, 0, 0, 0);
                                    DateTime datEndDate6   = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

                                    retVal[4, 0] = "CP_DateFrom";
                                    retVal[4, 1] = datStartDate6.ToString();
                                    retVal[5, 0] = "CP_DateTo";
                                    retVal[5, 1] = datEndDate6.ToString();
                                break;
                                case 3:
                                    // 29 backward steps, decrementing from the working month so
                                    // that a short February can be crossed, as in the Last 30 Days
                                    // run condition.
                                    for (int i = 1; i < 30; i++)
                                    {
                                        if (day == 1 && month == 1)
                                        {
                                            year    = DateTime.Now.Year - 1;
                                            month   = 12;
                                            day     = 31;
                                        }
                                        else if (day == 1)
                                        {
                                            month   = month - 1;
                                            day     = DateTime.DaysInMonth(year, month);
                                        }
                                        else
                                            day--;
                                    }

                                    DateTime datStartDate7 = new DateTime(year, month, day, 0, 0, 0);
                                    DateTime datEndDate7   = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

                                    retVal[4, 0] = "CP_DateFrom";
                                    retVal[4, 1] = datStartDate7.ToString();
                                    retVal[5, 0] = "CP_DateTo";
                                    retVal[5, 1] = datEndDate7.ToString();
                                break;
                            }
                        break;
                        case 1:
                            DateTime selectedDateFrom;
                            DateTime selectedDateTo;
                            try
                            {
                                // dayDate holds an OLE Automation day number as text with '.'
                                // decimals. FromOADate turns it into a DateTime and keeps any
                                // fractional day as a time, so a value ending in .75 gives 18:00
                                // on that day.
                                selectedDateFrom = (DateTime.FromOADate(Convert.ToDouble(filter.GetProperty("dayDate", true), culture)));
                                // Truncating to the date makes the start midnight, whatever time
                                // the stored value carried.
                                selectedDateFrom = selectedDateFrom.Date;
                                // The end is parsed from the same dayDate property, so both bounds
                                // fall on the same calendar day.
                                selectedDateTo = (DateTime.FromOADate(Convert.ToDouble(filter.GetProperty("dayDate", true), culture)));
                                // 86399 seconds is one second short of 24 hours (24 × 3600 − 1),
                                // so adding it to midnight gives 23:59:59 of the same day.
                                selectedDateTo = selectedDateTo.Date.AddSeconds(86399);
                            }
                            catch (Exception x)
                            {
                                // Malformed text, or a number FromOADate rejects, is logged and
                                // replaced by today's full day rather than aborting the table.
                                GfiLogging.GFILog.LogEntry(GFILogType.System_Error, "Unable to convert from OADate, using default values.");
                                selectedDateFrom = DateTime.Now.Date;
                                selectedDateTo   = DateTime.Now.Date.AddSeconds(86399);
                            }
                            retVal[4, 0] = "CP_DateFrom";
                            retVal[4, 1] = selectedDateFrom.ToString();
                            retVal[5, 0] = "CP_DateTo";
                            retVal[5, 1] = selectedDateTo.ToString();
                        break;
                        case 2:
                            try 
                            {
                                // monthMonth is zero-based, hence the + 1: "1" with monthYear
                                // "2024" selects February 2024.
                                year    = int.Parse(filter.GetProperty("monthYear", true));
                                month   = int.Parse(filter.GetProperty("monthMonth", true)) + 1;

                                DateTime StartMonth = new DateTime(year, month, 1, 0, 0, 0);
                                // DaysInMonth supplies the last day, so February 2024 ends on the
                                // 29th at 23:59:59 and February 2023 on the 28th.
                                DateTime EndMonth   = new DateTime(year, month, DateTime.DaysInMonth(year, month), 23, 59, 59);

                                retVal[4, 0] = "CP_DateFrom";
                                retVal[4, 1] = StartMonth.ToString();
                                retVal[5, 0] = "CP_DateTo";
                                retVal[5, 1] = EndMonth.ToString();
                            }
                            catch (Exception)
                            {
                                // Besides parse failures, this catch receives the
                                // ArgumentOutOfRangeException that new DateTime throws when
                                // monthMonth is outside 0 to 11; for example "12" gives month 13.
                                // Either way the range falls back to today, and the log text is
                                // the one shared with the OA-date branches.
                                GfiLogging.GFILog.LogEntry(GFILogType.System_Error, "Unable to convert from OADate, using default values.");
                                DateTime defaultStartDate = DateTime.Now.Date;
                                DateTime defaultEndDate   = DateTime.Now.Date.AddSeconds(86399);
                                retVal[4, 0] = "CP_DateFrom";
                                retVal[4, 1] = defaultStartDate.ToString();
                                retVal[5, 0] = "CP_DateTo";
                                retVal[5, 1] = defaultEndDate.ToString();
                            }
                        break;
                        case 3:
                            DateTime rangeFirst;
                            DateTime rangeLast;
                            try
                            {
                                // Both endpoints keep their time of day and are used as stored.
                                // Their order is not checked, so a rangeFirst later than rangeLast
                                // is passed on unchanged.
                                rangeFirst = (DateTime.FromOADate(Convert.ToDouble(filter.GetProperty("rangeFirst", true), culture)));
                                rangeLast = (DateTime.FromOADate(Convert.ToDouble(filter.GetProperty("rangeLast", true), culture)));
                            }
                            catch (Exception x)
                            {
                                GfiLogging.GFILog.LogEntry(GFILogType.System_Error, "Unable to convert from OADate, using default values.");
                                // On failure both bounds take the current moment, each from its
                                // own read of the clock.
                                rangeFirst = DateTime.Now;
                                rangeLast  = DateTime.Now;
                            }
                            retVal[4, 0] = "CP_DateFrom";
                            retVal[4, 1] =rangeFirst.ToString();
                            retVal[5, 0] = "CP_DateTo";
                            retVal[5, 1] = rangeLast.ToString();
                        break;
                    }
                break;
            }

            // Generated by
            retVal[6, 0] = "CP_GeneratedBy";
            // Name of the account running the process, taken from the environment rather than from
            // the filter.
            retVal[6, 1] = System.Environment.UserName;

            return (retVal);
        }

        /// <summary>
        /// Scheduled form of the cover-page table, with the same 8-row layout. Title, description
        /// and possibly dates come from the schedule; the cover-page flag and filter list come from
        /// the filter; runCondition is not consulted. The schedule's parentID decides the date
        /// source: a "repPlugIn" prefix reads tabPeriod from the schedule, and anything else reads
        /// tabPeriod from the filter. Both use the same selectedType and relativeVal rules and
        /// return null on unparsable numbers.
        /// </summary>
        public string[,] GetParametersValues(reporterCRMI.ScheduleSettings schedSettings, string runCondition, reporterCRMI.Filter filter)
        {
            string[,] retVal = new string[8, 2];

            CultureInfo culture = new System.Globalization.CultureInfo("en-US", false);

            // parentID is read from whatever node the schedule currently has selected, before any
            // SetScheduledWorkingNode call in this method.
            string scheduleType = schedSettings.GetProperty("parentID");
			
            //CP_ShowCoverPage
            retVal[0, 0] = "ShowCoverPage";
            // showCoverPage is read from the filter's currently selected tab; the filter is
            // switched to tabGeneral only further down, for the query loop.
            retVal[0, 1] = filter.GetProperty("showCoverPage", false);

            // Description - Sched Tab
            retVal[2, 0] = "CP_RepDescription";
            // description is read before the node switch below, so it comes from the schedule's
            // current node rather than tabGeneral. Moving this line after the switch would change
            // where it is read from.
            retVal[2, 1] = schedSettings.GetProperty("description");

            //Report Title
            schedSettings.SetScheduledWorkingNode("tabGeneral");
            retVal[1, 0] = "CP_RepTitle";
            retVal[1, 1] = schedSettings.GetProperty("reportTitle");
            //Report Title2
            retVal[7, 0] = "CP_RepTitle2";
            // Both title rows carry the same schedule value, as in the interactive form.
            retVal[7, 1] = schedSettings.GetProperty("reportTitle");

            // Report Filters - From report definition
            filter.SelectTab("tabGeneral");
            string filtersText = "";
            // The readable filter list is built from the filter's queries exactly as in the
            // interactive form: newline-separated, operator first when present, then name,
            // condition and the null-key value.
            for (bool queryMoved = filter.MoveFirstQuery(); queryMoved; queryMoved = filter.MoveNextQuery())
            {
                if (filtersText.Length != 0)
                    filtersText += "\n";

                if (filter.GetQueryProperty("operator").Length > 0)
                    filtersText += filter.GetQueryProperty("operator") + " ";

                filtersText += filter.GetQueryProperty("name") + " " + filter.GetQueryProperty("stringcondition") + " " + filter.GetQueryProperty(null);
            }
            retVal[3, 0] = "CP_RepFilters";
            retVal[3, 1] = filtersText;

            //Dates
            int year    = DateTime.Now.Year;
            int month   = DateTime.Now.Month;
            // Working date for the relative cases, stepped backwards by Yesterday and the Last N
            // Days cases in either branch below.
            int day     = DateTime.Now.Day;
            
            // Tab Period
            if (scheduleType.StartsWith("repPlugIn"))
            {
                // From here on the schedule's GetProperty calls read the Period node.
                schedSettings.SetScheduledWorkingNode("tabPeriod");
                
                int selectedType = 0;
                try
                {
                    // Same parse rule as the interactive form: null counts as 0, and non-numeric
                    // text makes the method return null.
                    selectedType = Convert.ToInt32(schedSettings.GetProperty("selectedType"));
                }
                catch (Exception x)
                {
                    //should be caught on validate!
                    return null;
                }
                switch(selectedType)
                {
                    case 0:
                        year    = DateTime.Now.Year;
                        month   = DateTime.Now.Month;
                        day     = DateTime.Now.Day;
                        //0 - Relative
                        int relativeVal = 0;
                        try
                        {
                            // A missing or non-numeric relativeVal makes the whole table null,
                            // since int.Parse throws for both.
                            relativeVal = int.Parse(schedSettings.GetProperty("relativeVal"));
                        }
                        catch (Exception x)
                        {
                            return null;
                        }
					    
                        // Cases 0 to 3 are today, yesterday, the last 7 and the last 30 calendar
                        // dates, computed exactly as for the fixed run conditions; other values
                        // leave rows 4 and 5 null.
                        switch(relativeVal)
                        {
                            case 0:/* Today */				
                                DateTime datStartDate = new DateTime(year, month, day, 0, 0, 0);
                                DateTime datEndDate   = new DateTime(year, month, day, 23, 59, 59);

                                retVal[4, 0] = "CP_DateFrom";
                                retVal[4, 1] = datStartDate.ToString();
                                retVal[5, 0] = "CP_DateTo";
                                retVal[5, 1] = datEndDate.ToString();
                                break;
                            case 1: /*Yesterday */
                                // Day-before rollover: 1 January goes to 31 December of last year,
                                // and the first of a month goes to the previous month's last day.
                                if (DateTime.Now.Month == 1 && DateTime.Now.Day == 1)
                                {
                                    year    = DateTime.Now.Year - 1;
                                    month   = 12;
                                    day     = 31;
                                }
                                else if (DateTime.Now.Day == 1)
                                {
                                    month   = DateTime.Now.Month - 1;
                                    day     = DateTime.DaysInMonth(year, month);
                                }
                                else
                                    day = DateTime.Now.Day - 1;
                                DateTime datStartDate1 = new DateTime(year, month, day, 0, 0, 0);
                                DateTime datEndDate1   = new DateTime(year, month, day, 23, 59, 59);

                                retVal[4, 0] = "CP_DateFrom";
                                retVal[4, 1] = datStartDate1.ToString();
                                retVal[5, 0] = "CP_DateTo";
                                retVal[5, 1] = datEndDate1.ToString();
                                break;
                            case 2: /* Last 7 Days */
                                // Six steps back give a seven-date range ending today at 23:59:59.
                                for (int i = 1; i < 7; i++)
                                {
                                    if (day == 1 && month == 1)
                                    {
                                        year = DateTime.Now.Year - 1;
                                        month = 12;
                                        day = 31;
                                    }
                                    else if (day == 1)
                                    {
                                        month = DateTime.Now.Month - 1;
                                        day = DateTime.DaysInMonth(year, month);
                                    }
                                    else
                                        day--;
                                }
                            
                                DateTime datStartDate2 = new DateTime(year, month, day, 0, 0, 0);
                                DateTime datEndDate2   = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

                                retVal[4, 0] = "CP_DateFrom";
                                retVal[4, 1] = datStartDate2.ToString();
                                retVal[5, 0] = "CP_DateTo";
                                retVal[5, 1] = datEndDate2.ToString();
                                break;
                            case 3: /* Last 30 Days */
                                // 29 steps back, decrementing the working month so that two
                                // boundaries can be crossed, give a thirty-date range.
                                for (int i = 1; i < 30; i++)
                                {
                                    if (day == 1 && month == 1)
                                    {
                                        year = DateTime.Now.Year - 1;
                                        month = 12;
                                        day = 31;
                                    }
                                    else if (day == 1)
                                    {
                                        month = month - 1;
                                        day = DateTime.DaysInMonth(year, month);
                                    }
                                    else
                                        day--;
                                }

                                DateTime datStartDate3 = new DateTime(year, month, day, 0, 0, 0);
                                DateTime datEndDate3   = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

                                retVal[4, 0] = "CP_DateFrom";
                                retVal[4, 1] = datStartDate3.ToString();
                                retVal[5, 0] = "CP_DateTo";
                                retVal[5, 1] = datEndDate3.ToString();
                                break;
                        }
                    break;
                    case 1:
                        DateTime dayDateFrom;
                        DateTime dayDateTo;
                        try
                        {
                            // The stored day number keeps its fraction when parsed. The next line
                            // drops it to midnight, and the end is that date plus 86399 seconds.
                            dayDateFrom = (DateTime.FromOADate(Convert.ToDouble(schedSettings.GetProperty("dayDate"), culture)));
                            dayDateFrom = dayDateFrom.Date;
                            dayDateTo = (DateTime.FromOADate(Convert.ToDouble(schedSettings.GetProperty("dayDate"), culture)));
                            dayDateTo = dayDateTo.Date.AddSeconds(86399);

                        }
                        catch (Exception x)
                        {
                            // Falls back to today's full day after logging.
                            GfiLogging.GFILog.LogEntry(GFILogType.System_Error, "Unable to convert from OADate, using default values.");
                            dayDateFrom = DateTime.Now.Date;
                            dayDateTo   = DateTime.Now.Date.AddSeconds(86399);
                        }
                        retVal[4, 0] = "CP_DateFrom";
                        retVal[4, 1] = dayDateFrom.ToString();
                        retVal[5, 0] = "CP_DateTo";
                        retVal[5, 1] = dayDateTo.ToString();
                        break;
                    case 2:
                        try 
                        {
                            // The month index from the schedule is zero-based, so "0" means
                            // January; an index outside 0 to 11 throws in new DateTime and is
                            // caught below.
                            year = int.Parse(schedSettings.GetProperty("monthYear"));
                            month = int.Parse(schedSettings.GetProperty("monthMonth")) + 1;

                            DateTime StartMonth = new DateTime(year, month, 1, 0, 0, 0);
                            DateTime EndMonth   = new DateTime(year, month, DateTime.DaysInMonth(year, month), 23, 59, 59);

                            retVal[4, 0] = "CP_DateFrom";
                            retVal[4, 1] = StartMonth.ToString();
                            retVal[5, 0] = "CP_DateTo";
                            retVal[5, 1] = EndMonth.ToString();
                        }
                        catch (Exception x)
                        {
                            // Also reached when the month index is out of range for new DateTime;
                            // the range becomes today.
                            GfiLogging.GFILog.LogEntry(GFILogType.System_Error, "Unable to convert from OADate, using default values.");
                            DateTime defaultStartDate = DateTime.Now.Date;
                            DateTime defaultEndDate = DateTime.Now.Date.AddSeconds(86399);
                            retVal[4, 0] = "CP_DateFrom";
                            retVal[4, 1] = defaultStartDate.ToString();
                            retVal[5, 0] = "CP_DateTo";
                            retVal[5, 1] = defaultEndDate.ToString();
                        }
                        break;
                    case 3:
                        DateTime rangeFirst;
                        DateTime rangeLast;
                        try
                        {
                            // The explicit range is kept with its times and in the order stored;
                            // on failure both ends become the current moment.
                            rangeFirst = (DateTime.FromOADate(Convert.ToDouble(schedSettings.GetProperty("rangeFirst"), culture)));
                            rangeLast = (DateTime.FromOADate(Convert.ToDouble(schedSettings.GetProperty("rangeLast"), culture)));
                        }
                        catch (Exception x)
                        {
                            GfiLogging.GFILog.LogEntry(GFILogType.System_Error, "Unable to convert from OADate, using default values.");
                            rangeFirst = DateTime.Now;
                            rangeLast = DateTime.Now;
                        }
                        retVal[4, 0] = "CP_DateFrom";
                        retVal[4, 1] = rangeFirst.ToString();
                        retVal[5, 0] = "CP_DateTo";
                        retVal[5, 1] = rangeLast.ToString();
                    break;
                }
            }
            else
            {				
                // Non-schedule parentID: the period settings live on the filter's Period tab and
                // are read with the same rules as the interactive form.
                filter.SelectTab("tabPeriod" );

                int selectedType = 0;
                try
                {
                    // Null text counts as 0; non-numeric text returns null for the whole table.
                    selectedType = Convert.ToInt32(filter.GetProperty("selectedType", true));
                }
                catch (Exception x)
                {
                    //should be caught on validate!
                    return null;
                }
                switch(selectedType)
                {
                    case 0:
                        year =  DateTime.Now.Year;
                        month =  DateTime.Now.Month;
                        day = DateTime.Now.Day;
                        //0 - Relative
                        int relativeVal = 0;
                        try
                        {
                            relativeVal = int.Parse(filter.GetProperty("relativeVal", true));
                        }
                        catch (Exception x)
                        {
                            //should be caught on validate!
                            return null;
                        }
					    
                        // Same four relative ranges as the schedule branch; values other than 0 to
                        // 3 leave rows 4 and 5 null.
                        switch(relativeVal)
                        {
                            case 0:/* Today */				
                                DateTime datStartDate = new DateTime(year, month, day, 0, 0, 0);
                                DateTime datEndDate   = new DateTime(year, month, day, 23, 59, 59);

                                retVal[4, 0] = "CP_DateFrom";
                                retVal[4, 1] = datStartDate.ToString();
                                retVal[5, 0] = "CP_DateTo";
                                retVal[5, 1] = datEndDate.ToString();
                                break;
                            case 1: /* Yesterday */
                                // Previous-day rollover across month and year ends, as in the
                                // other Yesterday cases.
                                if (DateTime.Now.Month == 1 && DateTime.Now.Day == 1)
                                {
                                    year = DateTime.Now.Year - 1;
                                    month = 12;
                                    day = 31;
                                }
                                else if (DateTime.Now.Day == 1)
                                {
                                    month = DateTime.Now.Month - 1;
                                    day = DateTime.DaysInMonth(year, month);
                                }
                                else
                                    day = DateTime.Now.Day - 1;
                                DateTime datStartDate1 = new DateTime(year, month, day, 0, 0, 0);
                                DateTime datEndDate1   = new DateTime(year, month, day, 23, 59, 59);

                                retVal[4, 0] = "CP_DateFrom";
                                retVal[4, 1] = datStartDate1.ToString();
                                retVal[5, 0] = "CP_DateTo";
                                retVal[5, 1] = datEndDate1.ToString();
                                break;
                            case 2: /* Last 7 Days */
                                // Six backward steps; the end is today's last second.
                                for (int i = 1; i < 7; i++)
                                {
                                    if (day == 1 && month == 1)
                                    {
                                        year = DateTime.Now.Year - 1;
                                        month = 12;
                                        day = 31;
                                    }
                                    else if (day == 1)
                                    {
                                        month = DateTime.Now.Month - 1;
                                        day = DateTime.DaysInMonth(year, month);
                                    }
                                    else
                                        day--;
                                }
                            
                                DateTime datStartDate2 = new DateTime(year, month, day, 0, 0, 0);
                                DateTime datEndDate2   = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

                                retVal[4, 0] = "CP_DateFrom";
                                retVal[4, 1] = datStartDate2.ToString();
                                retVal[5, 0] = "CP_DateTo";
                                retVal[5, 1] = datEndDate2.ToString();
                                break;
                            case 3: /* Last 30 Days */
                                // 29 backward steps from the working month.
                                for (int i = 1; i < 30; i++)
                                {
                                    if (day == 1 && month == 1)
                                    {
                                        year = DateTime.Now.Year - 1;
                                        month = 12;
                                        day = 31;
                                    }
                                    else if (day == 1)
                                    {
                                        month = month - 1;
                                        day = DateTime.DaysInMonth(year, month);
                                    }
                                    else
                                        day--;
                                }

                                DateTime datStartDate3 = new DateTime(year, month, day, 0, 0, 0);
                                DateTime datEndDate3   = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

                                retVal[4, 0] = "CP_DateFrom";
                                retVal[4, 1] = datStartDate3.ToString();
                                retVal[5, 0] = "CP_DateTo";
                                retVal[5, 1] = datEndDate3.ToString();
                                break;
                        }
                    break;
                    case 1:
                        DateTime dayDateFrom;
                        DateTime dayDateTo;
                        try
                        {
                            // Day number from the filter, truncated to midnight, with the end at
                            // 23:59:59 of the same date.
                            dayDateFrom = (DateTime.FromOADate(Convert.ToDouble(filter.GetProperty("dayDate", true), culture)));
                            dayDateFrom = dayDateFrom.Date;
                            dayDateTo = (DateTime.FromOADate(Convert.ToDouble(filter.GetProperty("dayDate", true), culture)));
                            dayDateTo = dayDateTo.Date.AddSeconds(86399);

                        }
                        catch (Exception x)
                        {
                            GfiLogging.GFILog.LogEntry(GFILogType.System_Error, "Unable to convert from OADate, using default values.");
                            dayDateFrom = DateTime.Now.Date;
                            dayDateTo = DateTime.Now.Date.AddSeconds(86399);
                        }
                        retVal[4, 0] = "CP_DateFrom";
                        retVal[4, 1] = dayDateFrom.ToString();
                        retVal[5, 0] = "CP_DateTo";
                        retVal[5, 1] = dayDateTo.ToString();
                        break;
                    case 2:
                        try 
                        {
                            // Zero-based month from the filter; monthMonth "11" with monthYear
                            // "2023" gives 1 to 31 December 2023.
                            year = int.Parse(filter.GetProperty("monthYear", true));
                            month = int.Parse(filter.GetProperty("monthMonth", true)) + 1;

                            DateTime StartMonth = new DateTime(year, month, 1, 0, 0, 0);
                            DateTime EndMonth   = new DateTime(year, month, DateTime.DaysInMonth(year, month), 23, 59, 59);

                            retVal[4, 0] = "CP_DateFrom";
                            retVal[4, 1] = StartMonth.ToString();
                            retVal[5, 0] = "CP_DateTo";
                            retVal[5, 1] = EndMonth.ToString();
                        }
                        catch (Exception x)
                        {
                            GfiLogging.GFILog.LogEntry(GFILogType.System_Error, "Unable to convert from OADate, using default values.");
                            DateTime defaultStartDate = DateTime.Now.Date;
                            DateTime defaultEndDate = DateTime.Now.Date.AddSeconds(86399);
                            retVal[4, 0] = "CP_DateFrom";
                            retVal[4, 1] = defaultStartDate.ToString();
                            retVal[5, 0] = "CP_DateTo";
                            retVal[5, 1] = defaultEndDate.ToString();
                        }
                        break;
                    case 3:
                        DateTime rangeFirst;
                        DateTime rangeLast;
                        try
                        {
                            // Explicit range taken as stored, with the current moment as the
                            // fallback for both ends.
                            rangeFirst = (DateTime.FromOADate(Convert.ToDouble(filter.GetProperty("rangeFirst", true), culture)));
                            rangeLast = (DateTime.FromOADate(Convert.ToDouble(filter.GetProperty("rangeLast", true), culture)));
                        }
                        catch (Exception x)
                        {
                            GfiLogging.GFILog.LogEntry(GFILogType.System_Error, "Unable to convert from OADate, using default values.");
                            rangeFirst = DateTime.Now;
                            rangeLast  = DateTime.Now;
                        }
                        retVal[4, 0] = "CP_DateFrom";
                        retVal[4, 1] =rangeFirst.ToString();
                        retVal[5, 0] = "CP_DateTo";
                        retVal[5, 1] = rangeLast.ToString();
                    break;
                }
			}
            // Generated by
            retVal[6, 0] = "CP_GeneratedBy";
            // Same row 6 as in the interactive form: the account running the process.
            retVal[6, 1] = System.Environment.UserName;

            return (retVal);
        }

        /// <summary>
        /// Interactive WHERE text: combines the General-tab query conditions and the Period-tab
        /// date condition into one string in slot 0 of a two-element array, with slot 1 left null.
        /// Any exception from the helpers is logged with its message and turns the result into
        /// null. Examples are a query file that cannot be loaded or a query with a null value.
        /// </summary>
        public string[] GetDataParam(AppPlugIn p_appPlugIn,reporterCRMI.Filter filter)
        {
            try
            {
                string[] strArray;
                strArray = new string[2];

                string databaseType = p_appPlugIn.GetDatabaseType();

                // Query conditions come from the XML file named in the plugin configuration; the
                // General-tab builder does not branch on the run condition string passed with
                // them.
                strArray[0] = GetTabGeneralDataParam("Custom", filter, m_plugin.FilterQueriesFile);
                // "Custom" makes the period builder read the user's choice from the filter's
                // tabPeriod instead of one of the fixed run conditions.
                strArray[1] = GetTabPeriodDataParam("Custom", filter);

                string[] retVal = new string[2];
                // Joins the non-empty fragments with " AND ", skipping null or empty ones so that
                // no dangling AND appears. With a general part "( (A) AND (B))" and a period part
                // " CAST(...) >= x AND CAST(...) <= y", slot 0 becomes "( (A) AND (B)) AND
                // CAST(...) >= x AND CAST(...) <= y". A single non-empty part is used alone, and
                // two empty parts leave slot 0 null.
                for (int i = 0; i < strArray.Length; i++)
                {
                    if (retVal[0] != null)
                    {
                        if ((strArray[i] != null) && (strArray[i].Length > 0))
                        {
                            retVal[0] += " AND " + strArray[i];
                        }
                    }
                    else
                    {
                        if ((strArray[i] != null) && (strArray[i].Length > 0))
                        {
                            retVal[0] = strArray[i];
                        }
                    }
                }
                return retVal;
            }
            catch (Exception x)
            {
                GfiLogging.GFILog.LogEntry(GFILogType.System_Error, x.Message);
                return null;
            }
        }

        /// <summary>
        /// Scheduled WHERE text: the same joining as the interactive form, but the date condition
        /// comes from the schedule or the filter according to the schedule's parentID.
        /// sDatabaseType is forwarded to the period builder. Exceptions are logged and yield null.
        /// </summary>
        public string[] GetDataParam(AppPlugIn p_appPlugIn, reporterCRMI.ScheduleSettings schedSettings, string sConnectionString, string sDatabaseType, 
                                    reporterCRMI.Filter filter)
        {
            try
            {
                // Logs the data file path from the configuration before any SQL is built, so a
                // null m_plugin already fails here and is caught below.
                GFILog.LogEntry(GFILogType.Information, "m_plugin.PluginDataFile=" + m_plugin.PluginDataFile);

                string[] strArray;
                // Three slots are allocated but only the first two are filled; the third stays
                // null and the joining loop skips it like any empty fragment.
                strArray = new string[3];

		        // Reads the query conditions from the filter's General tab, as in the interactive
		        // form.
		        strArray[0] = GetTabGeneralDataParam(schedSettings, m_plugin.FilterQueriesFile, filter);
                strArray[1] = this.GetTabPeriodDataParam(schedSettings, sDatabaseType, filter);
                
                string[] retVal = new string[2];
                // Same null-skipping join with " AND " as the interactive overload; slot 1 of the
                // result stays null.
                for (int i = 0; i < strArray.Length; i++)
                {
                    if (retVal[0] != null)
                    {
                        if ((strArray[i] != null) && (strArray[i].Length > 0))
                        {
                            retVal[0] += " AND " + strArray[i];
                        }
                    }
                    else
                    {
                        if ((strArray[i] != null) && (strArray[i].Length > 0))
                        {
                            retVal[0] = strArray[i];
                        }
                    }
                }
                return retVal;
            }
            catch (Exception x)
            {
                GfiLogging.GFILog.LogEntry(GFILogType.System_Error, x.Message);
                return null;
            }
        }
        /// <summary>
        /// Nothing is written back to the filter; calling it has no effect.
        /// </summary>
        public void SaveData(reporterCRMI.Filter p_filter)
		{
		}

        /// <summary>
        /// Accepts every state: returns true whether or not Silent is set. Unparsable settings
        /// therefore show up later, as a null table from GetParametersValues or as logged fallbacks
        /// to today.
        /// </summary>
        public bool ValidateData(bool Silent)
		{
            return true;
		}

        /// <summary>
        /// No settings are loaded into the plugin; the call has no effect.
        /// </summary>
        public void LoadData(AppPlugIn p_appPlugIn, reporterCRMI.Filter p_filter)
    		{
    		}

		/// <summary>
		/// Messages from the host are ignored, whatever arguments come with them.
		/// </summary>
		public void ProcessMessage(string p_strMessage, params object[] list)
		{
		}

        /// <summary>
        /// Turns one filter query into a bracketed SQL condition. It positions the FilterQuery
        /// cursor on the query name, then on its condition, and takes that condition's TestSQL
        /// template. It then prefixes the join operator, escapes the user value, substitutes it for
        /// $value and closes the bracket. A null return means the name or condition is absent from
        /// the query file; GetTabGeneralDataParam then drops that query.
        /// </summary>
        private static string FormatQueryString(string p_strQuery, string p_strCondition, string p_strValue, string p_strOperator,
												reporterCRMI.FilterQuery p_filterQuery)
        {
			// MoveToQuery must succeed before MoveToCondition, because the condition is looked up
			// under the current query.
			if (!p_filterQuery.MoveToQuery(p_strQuery))
                return null;

            if (!p_filterQuery.MoveToCondition(p_strCondition))
                return null;

			string		strResult = null;


			// Logs the three inputs as an informational entry through the placeholders {0} to {2}.
			GFILog.LogEntry(GFILogType.Information, 
				"Getting TestSQL for query <{0}> with condition <{1}> on value <{2}>...", 
				p_strQuery, p_strCondition, p_strValue);


			// The template comes from the condition node that the two moves above selected. If it
			// holds no $value token, the value is simply not inserted.
			strResult = p_filterQuery.GetConditionProperty("TestSQL");

			// An operator such as "AND" gives "AND (template"; an empty or null operator leaves
			// just "(template".
			if (p_strOperator != null && p_strOperator.Length > 0)
				strResult = p_strOperator + " (" + strResult;
			else
				strResult = "(" + strResult;

			p_strValue = p_strValue.Replace("[", "[[*");	// Ensure that if a field contains [star] then the browse picks up 
															// the search of [[]star].	This was originally not being included
															// as the replace of yyy[one] returns yyyone which will not be
															// picked up in the browse_support.accdb file
			p_strValue = p_strValue.Replace("]","[]]");
			p_strValue = p_strValue.Replace("[[*", "[[]");				//Now ensure anything that originally was *ww* is no picked
																		// up and replacew with [[]star]
			
			
			p_strValue = p_strValue.Replace("'","''");
			// Quotes are doubled so the value can sit inside a single-quoted SQL literal, and each
			// wildcard character is wrapped in brackets so that a pattern match treats it as a
			// plain character. The bracket steps above must run before these; run afterwards, they
			// would rewrite the brackets added here, turning "[*]" into "[[]*[]]".
			p_strValue = p_strValue.Replace("*","[*]");
			p_strValue = p_strValue.Replace("%","[%]");
			p_strValue = p_strValue.Replace("#","[#]");

			// Worked trace for the value a[b]*c'd%e#f: the bracket steps give a[[]b[]]*c'd%e#f,
			// then the quote and wildcard steps give a[[]b[]][*]c''d[%]e[#]f. That text replaces
			// every $value in the template. A null value makes the first Replace throw, and the
			// calling GetDataParam catches and logs that.
			strResult = strResult.Replace("$value", p_strValue);

			// Closes the bracket opened with the operator, so each fragment is self-contained.
			strResult += ")";
			
			return strResult;
		}

        /// <summary>
        /// Builds the SQL condition for all queries on the filter's General tab. Each query's name,
        /// condition, value and operator go through FormatQueryString against the definitions in
        /// FilterQueriesFile. Fragments are appended with a leading space, and the whole is wrapped
        /// in parentheses when more than one is kept. Undefined queries are left out, and with none
        /// left the result is an empty string, which GetDataParam skips.
        /// </summary>
        public static string GetTabGeneralDataParam(string sRunCondition, reporterCRMI.Filter filter, string FilterQueriesFile)
		{
			string		strTabGeneralDataParam = "";
			            
            filter.SelectTab("tabGeneral");

            // Each call creates its own Framework and FilterQuery from the named file; nothing is
            // cached in this class between calls.
            reporterCRMI.Framework f = new reporterCRMI.Framework();
            f.SetXMLFileName(FilterQueriesFile);
            reporterCRMI.FilterQuery filters = f.LNSSFilterQuery;
            // Counts the fragments actually added, which decides whether the outer parentheses are
            // needed.
            int nFilters = 0;
			
			for (bool queryMoved = filter.MoveFirstQuery(); queryMoved; queryMoved = filter.MoveNextQuery())
			{
                string val = "";
                // When hasSampleValue is exactly "1" the stored realValue is used; otherwise the
                // null-key property is used, the same one shown on the cover page.
                if (filter.GetQueryProperty("hasSampleValue") == "1")
                    val = filter.GetQueryProperty("realValue");
                else
                    val = filter.GetQueryProperty(null);

			    string tmpstr = FormatQueryString(filter.GetQueryProperty("name"), 
				    					          filter.GetQueryProperty("stringcondition"), 
											      val, 
											      filter.GetQueryProperty("operator"),filters);

                // Null from an unknown query, or an empty fragment, adds nothing and is not
                // counted.
                if (tmpstr != null && tmpstr.Length > 0)
                {
				        strTabGeneralDataParam += " " + tmpstr;
                        nFilters ++;
                }
			}
            // Two fragments "(A)" and "AND (B)" build " (A) AND (B)", which becomes "( (A) AND
            // (B))". A single fragment stays " (A)" without the outer pair.
            if (nFilters > 1)
                strTabGeneralDataParam = "(" + strTabGeneralDataParam + ")";

            return strTabGeneralDataParam;
		}

        /// <summary>
        /// Scheduled variant, called by the scheduled GetDataParam. It reads the queries from the
        /// filter's General tab exactly as the public overload does, so the same filter yields the
        /// same condition.
        /// </summary>
        private static string GetTabGeneralDataParam(reporterCRMI.ScheduleSettings schedSettings, string FilterQueriesFile, reporterCRMI.Filter filter)
        {
            string strTabGeneralDataParam = "";
			            
            filter.SelectTab("tabGeneral");
            reporterCRMI.Framework f = new reporterCRMI.Framework();
            f.SetXMLFileName(FilterQueriesFile);
            reporterCRMI.FilterQuery filters = f.LNSSFilterQuery;
            int nFilters = 0;

			for (bool queryMoved = filter.MoveFirstQuery(); queryMoved; queryMoved = filter.MoveNextQuery())
			{
                string val = "";
                // Same choice between realValue and the null-key property as the public overload.
                if (filter.GetQueryProperty("hasSampleValue") == "1")
                    val = filter.GetQueryProperty("realValue");
                else
                    val = filter.GetQueryProperty(null);

			    string tmpstr = FormatQueryString(filter.GetQueryProperty("name"), 
				    					          filter.GetQueryProperty("stringcondition"), 
											      val, 
											      filter.GetQueryProperty("operator"),filters);

                if (tmpstr != null && tmpstr.Length > 0)
                {
				        strTabGeneralDataParam += " " + tmpstr;
                        nFilters++;
                }
			}
            // Outer parentheses only for two or more fragments, as above.
            if (nFilters > 1)
                strTabGeneralDataParam = "(" + strTabGeneralDataParam + ")";

            return strTabGeneralDataParam;
        }

        /// <summary>
        /// Builds the date condition on [AGENT_LOGS].[MESSAGE_TIMESTAMP] for the interactive path.
        /// The four fixed run conditions compute their range from the clock; "Custom" and
        /// "CustomDate" read selectedType and its values from the filter's tabPeriod. Every branch
        /// appends a CAST(... AS DECIMAL(20,7)) &gt;= start AND ... &lt;= end pair, with both
        /// bounds written as OA day numbers minus 2. An unmatched run condition or selection
        /// returns an empty string.
        /// </summary>
        public static string GetTabPeriodDataParam(string sRunCondition, reporterCRMI.Filter filter)
        {
            string strTabPeriodDataParam = "";
            // Group size 9 puts a group separator only every nine integer digits, so day numbers
            // of five or six digits print without commas and stay valid SQL numbers.
            int[] numGrpSizes = { 9 };
            CultureInfo culture = new System.Globalization.CultureInfo("en-US", false);
            culture.NumberFormat.NumberGroupSizes = numGrpSizes;
            // Seven decimals match the DECIMAL(20,7) scale of the cast the bounds are compared
            // against.
            culture.NumberFormat.NumberDecimalDigits = 7;

            int		    year;
            int         month;
            int         day;
            
            // The null check guards only this call. The Custom branches below read from filter, so
            // a null filter is usable only with the four fixed run conditions.
            if(filter!=null)
                filter.SelectTab("tabPeriod");

            year = DateTime.Now.Year;
            month = DateTime.Now.Month;
            day = DateTime.Now.Day;

            // The run condition is matched as an exact string; anything not listed leaves the
            // condition empty.
            switch(sRunCondition)
            {
                case "PRINODOR3_Today":     // Today

                    // Built through the en-US calendar, which is Gregorian, so the date matches
                    // what the plain constructor used elsewhere gives.
                    DateTime todayDateStart = new DateTime(year, month, day, 0, 0, 0, 0, culture.Calendar);
                    DateTime todayDateEnd = new DateTime(year, month, day, 23, 59, 59, 0, culture.Calendar);

                    string today_Start, today_End;
                    // Each bound is the OA day number less 2, printed with "N". If today's
                    // midnight had OA value 45000, the start would be "44998.0000000". The end,
                    // with 23:59:59 being 86399/86400 ≈ 0.9999884 of a day, would be
                    // "44998.9999884".
                    today_Start = (todayDateStart.ToOADate() - 2).ToString("N", culture);
                    today_End = (todayDateEnd.ToOADate() - 2).ToString("N", culture);

                    // Column and bounds are both compared as DECIMAL(20,7), so the test is numeric
                    // on the stored timestamp and inclusive at both ends.
                    strTabPeriodDataParam +=   " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= " + today_Start 
                                           +" AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= " + today_End;
                break;

                case "PRINODOR3_Yesterday":    // Yesterday
                    // Same rollover to the previous day as in GetParametersValues.
                    if (DateTime.Now.Month == 1 && DateTime.Now.Day == 1)
                    {
                        year = DateTime.Now.Year - 1;
                        month = 12;
                        day = 31;
                    }
                    else if (DateTime.Now.Day == 1)
                    {
                        month = DateTime.Now.Month - 1;
                        day = DateTime.DaysInMonth(year, month);
                    }
                    else
                        day = DateTime.Now.Day - 1;
                
                    DateTime yesterdayDateStart = new DateTime(year, month, day, 0, 0, 0);
                    DateTime yesterdayDateEnd = new DateTime(year, month, day, 23, 59, 59);

                    string yesterday_Start, yesterday_End;
                    // Yesterday's bounds are its midnight and 23:59:59, in the same OA-minus-2
                    // form as today's.
                    yesterday_Start = (yesterdayDateStart.ToOADate() - 2).ToString("N", culture);                    
                    yesterday_End   = (yesterdayDateEnd.ToOADate() - 2).ToString("N", culture);

                    strTabPeriodDataParam +=  " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= " + yesterday_Start 
                                           + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7))<= " + yesterday_End;
                break;
                case "PRINODOR3_Last7Days":    //Last 7 Days
                    // Six steps back, so the start is the sixth day before today.
                    for (int i = 1; i < 7; i++)
                    {
                        if (day == 1 && month == 1)
                        {
                            year = DateTime.Now.Year - 1;
                            month = 12;
                            day = 31;
                        }
                        else if (day == 1)
                        {
                            month = DateTime.Now.Month - 1;
                            day = DateTime.DaysInMonth(year, month);
                        }
                        else
                            day--;
                    }
            
                    DateTime last7DaysDateStart = new DateTime(year, month, day, 0, 0, 0);
                    // The end comes from the clock, so the window always closes at today's
                    // 23:59:59.
                    DateTime last7DaysDateEnd   = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
            
                    string last7Days_Start, last7Days_End;
                    last7Days_Start = (last7DaysDateStart.ToOADate() - 2).ToString("N", culture);
                    last7Days_End =   (last7DaysDateEnd.ToOADate() - 2).ToString("N", culture);

                    strTabPeriodDataParam +=  " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= "+last7Days_Start 
                                           + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= "+last7Days_End;
                break;
                case "PRINODOR3_Last30Days":   // Last 30 Days
                    // 29 steps back for a thirty-date window, decrementing the working month so
                    // that two boundaries can be crossed.
                    for (int i = 1; i < 30; i++)
                    {
                        if (day == 1 && month == 1)
                        {
                            year = DateTime.Now.Year - 1;
                            month = 12;
                            day = 31;
                        }
                        else if (day == 1)
                        {
                            month = month - 1;
                            day = DateTime.DaysInMonth(year, month);
                        }
                        else
                            day --;
                    }
            
                    DateTime last30DaysDateStart = new DateTime(year, month, day, 0, 0, 0);
                    // End again pinned to today's last second.
                    DateTime last30DaysDateEnd  = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

                    string last30Days_Start, last30Days_End;
                    last30Days_Start = (last30DaysDateStart.ToOADate()-2).ToString("N", culture);
                    last30Days_End =  (last30DaysDateEnd.ToOADate() - 2).ToString("N", culture);

                    strTabPeriodDataParam +=  " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= "+last30Days_Start 
                                           + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= "+last30Days_End;
                break;
                case "CustomDate":
                case "Custom":
                    // selectedType and relativeVal are matched here as exact strings, not parsed.
                    // "0" to "3" are handled, while a value such as " 1" or non-numeric text
                    // simply adds no date condition instead of failing.
                    string selectedType = filter.GetProperty("selectedType", true);
                    switch(selectedType)
                    {
                        case "0":
                            string relativeVal = filter.GetProperty("relativeVal", true);
                            
                            year = DateTime.Now.Year;
                            month = DateTime.Now.Month;
                            day = DateTime.Now.Day;

                            // "0" to "3" are today, yesterday, the last 7 and the last 30 dates,
                            // computed as for the fixed run conditions above.
                            switch(relativeVal)
                            {
                                case "0":   //Today
                                    DateTime todayDateStartCustom = new DateTime(year, month, day, 0, 0, 0);
                                    DateTime todayDateEndCustom = new DateTime(year, month, day, 23, 59, 59);
                    
                                    string today_StartCustom, today_EndCustom;
                                    today_StartCustom = (todayDateStartCustom.ToOADate() - 2).ToString("N", culture);
                                    today_EndCustom = (todayDateEndCustom.ToOADate() - 2).ToString("N", culture);

                                    strTabPeriodDataParam +=  " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= "+today_StartCustom 
                                                           + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= "+today_EndCustom;
                                break;
                                case "1":   // Yesterday
                                    // Previous-day rollover as in the fixed Yesterday case.
                                    if(DateTime.Now.Month==1 && DateTime.Now.Day==1)
                                    {
                                        year = DateTime.Now.Year - 1;
                                        month = 12;
                                        day = 31;
                                    }
                                    else if(DateTime.Now.Day==1)
                                    {
                                        month = DateTime.Now.Month - 1;
                                        day = DateTime.DaysInMonth(year, month);
                                    }
                                    else
                                        day = DateTime.Now.Day-1;
                            
                                    DateTime yesterdayDateStartCustom = new DateTime(year, month, day, 0, 0, 0);
                                    DateTime yesterdayDateEndCustom = new DateTime(year, month, day, 23, 59, 59);
                            
                                    string yesterday_StartCustom, yesterday_EndCustom;
                                    yesterday_StartCustom = (yesterdayDateStartCustom.ToOADate() - 2).ToString("N", culture);
                                    yesterday_EndCustom = (yesterdayDateEndCustom.ToOADate() - 2).ToString("N", culture);

                                    strTabPeriodDataParam +=  " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= "+yesterday_StartCustom 
                                                           + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= "+yesterday_EndCustom;
                                break;
                                case "2":   //Last 7 Days
                                    // Six backward steps for the seven-date window.
                                    for (int i = 1; i < 7; i++)
                                    {
                                        if (day == 1 && month == 1)
                                        {
                                            year = DateTime.Now.Year - 1;
                                            month = 12;
                                            day = 31;
                                        }
                                        else if (day == 1)
                                        {
                                            month = DateTime.Now.Month - 1;
                                            day = DateTime.DaysInMonth(year, month);
                                        }
                                        else
                                            day --;
                                    }
                            
                                    DateTime last7DaysDateStartCustom = new DateTime(year, month, day, 0, 0, 0);
                                    DateTime last7DaysDateEndCustom = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
                            
                                    string last7Days_StartCustom, last7Days_EndCustom;
                                    last7Days_StartCustom = (last7DaysDateStartCustom.ToOADate() - 2).ToString("N", culture);
                                    last7Days_EndCustom = (last7DaysDateEndCustom.ToOADate() - 2).ToString("N", culture);

                                    strTabPeriodDataParam +=  " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= "+last7Days_StartCustom 
                                                           + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= "+last7Days_EndCustom;
                                break;
                                case "3":   //Last 30 Days
                                    // 29 backward steps for the thirty-date window.
                                    for (int i = 1; i < 30; i++)
                                    {
                                        if (day == 1 && month == 1)
                                        {
                                            year = DateTime.Now.Year - 1;
                                            month = 12;
                                            day = 31;
                                        }
                                        else if (day == 1)
                                        {
                                            month = month - 1;
                                            day = DateTime.DaysInMonth(year, month);
                                        }
                                        else
                                            day --;
                                    }
            
                                    DateTime last30DaysDateStartCustom = new DateTime(year, month, day, 0, 0, 0);
                                    DateTime last30DaysDateEndCustom = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

                                    string last30Days_StartCustom, last30Days_EndCustom;
                                    last30Days_StartCustom = (last30DaysDateStartCustom.ToOADate() - 2).ToString("N", culture);
                                    last30Days_EndCustom = (last30DaysDateEndCustom.ToOADate() - 2).ToString("N", culture);

                                    strTabPeriodDataParam +=  " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= "+last30Days_StartCustom 
                                                           + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= "+last30Days_EndCustom;
                                break;
                            }
                        break;
                        case "1":
                            DateTime selectedDateFrom;
                            DateTime selectedDateTo;
                            try
                            {
                                // After the truncation below, the single stored day gives midnight
                                // to 23:59:59 of that date. Malformed text falls back to today
                                // without logging, unlike the cover-page path.
                                selectedDateFrom = (DateTime.FromOADate(Convert.ToDouble(filter.GetProperty("dayDate", true), culture)));
                                selectedDateTo   = (DateTime.FromOADate(Convert.ToDouble(filter.GetProperty("dayDate", true), culture)));
                                selectedDateFrom = selectedDateFrom.Date;
                                selectedDateTo   = selectedDateTo.Date.AddSeconds(86399);

                            }
                            catch (Exception x)
                            {
                                selectedDateFrom = DateTime.Now.Date;
                                selectedDateTo = DateTime.Now.Date.AddSeconds(86399);
                            }
                            string selected_DateFrom, selected_DateTo;
                            // Converted with the same minus-2 offset and seven decimals as every
                            // other bound.
                            selected_DateFrom = (selectedDateFrom.ToOADate()-2).ToString("N", culture);
                            selected_DateTo   = (selectedDateTo.ToOADate() - 2).ToString("N", culture);

                            strTabPeriodDataParam += " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= "+selected_DateFrom
                                                   + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= "+selected_DateTo;
                        break;
                        case "2":
                            try 
                            {
                                year = int.Parse(filter.GetProperty("monthYear", true));
                                // Zero-based month again. An out-of-range value throws in new
                                // DateTime and lands in the catch, which writes today's range
                                // instead.
                                month = int.Parse(filter.GetProperty("monthMonth", true)) + 1;

                                DateTime StartMonth = new DateTime(year, month, 1, 0, 0, 0);
                                DateTime EndMonth = new DateTime(year, month, DateTime.DaysInMonth(year, month), 23, 59, 59);

                                string StartMonthStr, EndMonthStr;
                                StartMonthStr = (StartMonth.ToOADate() - 2).ToString("N", culture);
                                EndMonthStr   = (EndMonth.ToOADate() - 2).ToString("N", culture);
                                strTabPeriodDataParam += " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= " + StartMonthStr
                                                    +" AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= " + EndMonthStr;
                            }
                            catch (Exception x)
                            {
                                DateTime defaultStartDate = DateTime.Now.Date;
                                DateTime defaultEndDate = DateTime.Now.Date.AddSeconds(86399);
                                string selectedStringFrom, selectedStringTo;
                                selectedStringFrom = (defaultStartDate.ToOADate()-2).ToString("N", culture);
                                selectedStringTo = (defaultEndDate.ToOADate() - 2).ToString("N", culture);
                                strTabPeriodDataParam += " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= " + selectedStringFrom 
                                                       + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= " + selectedStringTo;
                            }
                        break;
                        case "3":
                            DateTime rangeFirst;
                            DateTime rangeLast;
                            try
                            {
                                // Explicit bounds keep their time of day; on failure both become
                                // the current moment.
                                rangeFirst = (DateTime.FromOADate(Convert.ToDouble(filter.GetProperty("rangeFirst", true), culture)));
                                rangeLast = (DateTime.FromOADate(Convert.ToDouble(filter.GetProperty("rangeLast", true), culture)));
                            }
                            catch (Exception x)
                            {
                                rangeFirst = DateTime.Now;
                                rangeLast = DateTime.Now;
                            }
                            string selectedStringFirst, selectedStringLast;
                            // Same OA-minus-2, seven-decimal text as the other bounds, so both
                            // ends compare on one scale.
                            selectedStringFirst = (rangeFirst.ToOADate() - 2).ToString("N", culture);
                            selectedStringLast  = (rangeLast.ToOADate() - 2).ToString("N", culture);
                            strTabPeriodDataParam += " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= " + selectedStringFirst
                                                   + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= " + selectedStringLast;
                        break;
                    }//end switch selectedType
                break;
            }//end switch runCondition
            // Empty when nothing matched, which GetDataParam treats as no date condition.
            return strTabPeriodDataParam;
        }

        /// <summary>
        /// Scheduled counterpart of the period builder. The schedule's parentID picks the source: a
        /// "repPlugIn" prefix reads selectedType and its values from the schedule's tabPeriod node,
        /// and any other id reads them from the filter's tabPeriod tab. Both branches use the same
        /// string matching, clause shape and fallbacks as the interactive builder.
        /// </summary>
        private string GetTabPeriodDataParam(reporterCRMI.ScheduleSettings schedSettings, string sDatabaseType, reporterCRMI.Filter filter)
        {
            string strTabPeriodDataParam = "";
            int[] numGrpSizes = { 9 };
            CultureInfo culture = new System.Globalization.CultureInfo("en-US", false);
            culture.NumberFormat.NumberGroupSizes = numGrpSizes;
            culture.NumberFormat.NumberDecimalDigits = 7;
 
            // parentID is read before the working node is switched, from whichever node the
            // schedule currently has selected.
            string scheduleType = schedSettings.GetProperty("parentID");
            if (scheduleType.StartsWith("repPlugIn")) 
            {
                if(schedSettings!=null)
                    schedSettings.SetScheduledWorkingNode("tabPeriod");
                int year;
                int month;
                int day;
                year = DateTime.Now.Year;
                month = DateTime.Now.Month;
                day = DateTime.Now.Day;

                // String match on selectedType, as in the interactive builder; unknown values
                // leave the condition empty.
                string selectedType = schedSettings.GetProperty("selectedType");
                switch(selectedType)
                {
                    case "0":
                        string relativeVal = schedSettings.GetProperty("relativeVal");
                        
                        year = DateTime.Now.Year;
                        month = DateTime.Now.Month;
                        day = DateTime.Now.Day;

                        // Relative ranges "0" to "3": today, yesterday, last 7 and last 30 dates.
                        switch(relativeVal)
                        {
                            case "0":   //Today
                                DateTime todayDateStart = new DateTime(year, month, day,0, 0, 0);
                                DateTime todayDateEnd = new DateTime(year, month, day, 23, 59, 59);

                                string today_Start, today_End;
                                today_Start = (todayDateStart.ToOADate() - 2).ToString("N", culture);
                                today_End = (todayDateEnd.ToOADate() - 2).ToString("N", culture);

                                strTabPeriodDataParam += " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= "+today_Start 
                                                       + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= " + today_End;

                                break;
                            case "1":   // Yesterday
                                // Previous-day rollover across month and year ends.
                                if(DateTime.Now.Month==1 && DateTime.Now.Day==1)
                                {
                                    year = DateTime.Now.Year - 1;
                                    month = 12;
                                    day = 31;
                                }
                                else if(DateTime.Now.Day==1)
                                {
                                    month = DateTime.Now.Month - 1;
                                    day = DateTime.DaysInMonth(year, month);
                                }
                                else    day = DateTime.Now.Day-1;
                            
                                DateTime yesterdayDateStart = new DateTime(year, month, day,0, 0, 0);
                                DateTime yesterdayDateEnd = new DateTime(year, month, day, 23, 59, 59);

                                string yesterday_Start, yesterday_End;
                                yesterday_Start = (yesterdayDateStart.ToOADate() - 2).ToString("N", culture);
                                yesterday_End =  (yesterdayDateEnd.ToOADate() - 2).ToString("N", culture);

                                strTabPeriodDataParam +=   " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= "+yesterday_Start 
                                                         + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= "+yesterday_End;

                                break;
                            case "2":   //Last 7 Days
                                // Six steps back; the end is today's last second.
                                for (int i = 1; i < 7; i++)
                                {
                                    if (day == 1 && month == 1)
                                    {
                                        year = DateTime.Now.Year - 1;
                                        month = 12;
                                        day = 31;
                                    }
                                    else if (day == 1)
                                    {
                                        month = DateTime.Now.Month - 1;
                                        day = DateTime.DaysInMonth(year, month);
                                    }
                                    else
                                        day--;
                                }
                            
                                DateTime last7DaysDateStart = new DateTime(year, month, day, 0, 0, 0);
                                DateTime last7DaysDateEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
                            
                                string last7Days_Start, last7Days_End;
                                last7Days_Start = (last7DaysDateStart.ToOADate() - 2).ToString("N", culture);
                                last7Days_End =   (last7DaysDateEnd.ToOADate() - 2).ToString("N", culture);

                                strTabPeriodDataParam +=  " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= "+last7Days_Start 
                                                        + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= "+last7Days_End;

                                break;
                            case "3":   //Last 30 Days
                                // 29 steps back from the working month.
                                for (int i = 1; i < 30; i++)
                                {
                                    if (day == 1 && month == 1)
                                    {
                                        year = DateTime.Now.Year - 1;
                                        month = 12;
                                        day = 31;
                                    }
                                    else if (day == 1)
                                    {
                                        month = month - 1;
                                        day = DateTime.DaysInMonth(year, month);
                                    }
                                    else
                                        day--;
                                }
            
                                DateTime last30DaysDateStart = new DateTime(year, month, day, 0, 0, 0);
                                DateTime last30DaysDateEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

                                string last30Days_Start, last30Days_End;
                                last30Days_Start = (last30DaysDateStart.ToOADate() - 2).ToString("N", culture);
                                last30Days_End = (last30DaysDateEnd.ToOADate() - 2).ToString("N", culture);

                                strTabPeriodDataParam +=  " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= "+last30Days_Start 
                                                        + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= "+last30Days_End;
                                break;
                        }
                    break;
                    case "1":
                        DateTime dayDateFrom;
                        DateTime dayDateTo;
                        try
                        {
                            // Stored day number from the schedule, truncated to midnight, with the
                            // end at 23:59:59 of the same date.
                            dayDateFrom = (DateTime.FromOADate(Convert.ToDouble(schedSettings.GetProperty("dayDate"), culture)));
                            dayDateFrom = dayDateFrom.Date;
                            dayDateTo = (DateTime.FromOADate(Convert.ToDouble(schedSettings.GetProperty("dayDate"), culture)));
                            dayDateTo = dayDateTo.Date.AddSeconds(86399);

                        }
                        catch (Exception x)
                        {
                            dayDateFrom = DateTime.Now.Date;
                            dayDateTo = DateTime.Now.Date.AddSeconds(86399);
                        }
                        string dayDate_Start, dayDate_End;
                        dayDate_Start = (dayDateFrom.ToOADate() - 2).ToString("N", culture);
                        dayDate_End = (dayDateTo.ToOADate() - 2).ToString("N", culture);

                        // The fragment begins with a space, like every other one built here.
                        strTabPeriodDataParam +=  " "
                                                +"CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= "+dayDate_Start 
                                                +" AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= "+dayDate_End;
                        break;
                    case "2":
                        try 
                        {
                            // Zero-based month from the schedule; an out-of-range index falls into
                            // the catch and yields today's range.
                            year = int.Parse(schedSettings.GetProperty("monthYear"));
                            month = int.Parse(schedSettings.GetProperty("monthMonth")) + 1;

                            DateTime StartMonth = new DateTime(year, month, 1, 0, 0, 0);
                            DateTime EndMonth = new DateTime(year, month, DateTime.DaysInMonth(year, month), 23, 59, 59);

                            string StartMonthStr, EndMonthStr;
                            StartMonthStr = (StartMonth.ToOADate() - 2).ToString("N", culture);
                            EndMonthStr = (EndMonth.ToOADate() - 2).ToString("N", culture);
                            strTabPeriodDataParam += " " 
                                                     + "CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= " + StartMonthStr 
                                                     + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= " + EndMonthStr;
                        }
                        catch (Exception x)
                        {
                            DateTime defaultStartDate = DateTime.Now.Date;
                            DateTime defaultEndDate = DateTime.Now.Date.AddSeconds(86399);
                            string selectedStringFrom, selectedStringTo;
                            selectedStringFrom = (defaultStartDate.ToOADate() - 2).ToString("N", culture);
                            selectedStringTo = (defaultEndDate.ToOADate() - 2).ToString("N", culture);
                            strTabPeriodDataParam += " " + "CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= " + selectedStringFrom 
                                                         + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= " + selectedStringTo;
                        }
                    break;
                    case "3":
                        DateTime rangeFirst;
                        DateTime rangeLast;
                        try
                        {
                            // Explicit range from the schedule; on failure both ends become the
                            // current moment.
                            rangeFirst = (DateTime.FromOADate(Convert.ToDouble(schedSettings.GetProperty("rangeFirst"), culture)));
                            rangeLast = (DateTime.FromOADate(Convert.ToDouble(schedSettings.GetProperty("rangeLast"), culture)));
                        }
                        catch (Exception x)
                        {
                            rangeFirst = DateTime.Now;
                            rangeLast = DateTime.Now;
                        }
                        string selectedStringFirst, selectedStringLast;
                        selectedStringFirst = (rangeFirst.ToOADate() - 2).ToString("N", culture);
                        selectedStringLast = (rangeLast.ToOADate() - 2).ToString("N", culture);
                        strTabPeriodDataParam += " " + "CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= " + selectedStringFirst 
                                                     + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= " + selectedStringLast;
                    break;
                }//end switch selectedType    
            }
            else
            {
                int		    year;
                int         month;
                int         day;
            
                // Filter branch: the same null guard around SelectTab as in the interactive
                // builder, after which selectedType is read from filter directly.
                if(filter!=null)
                    filter.SelectTab("tabPeriod");

                year = DateTime.Now.Year;
                month = DateTime.Now.Month;
                day = DateTime.Now.Day;

                // Read from the filter's Period tab with the same exact-string matching.
                string selectedType = filter.GetProperty("selectedType", true);
                switch(selectedType)
                {
                    case "0":
                        string relativeVal = filter.GetProperty("relativeVal", true);
                        
                        year = DateTime.Now.Year;
                        month = DateTime.Now.Month;
                        day = DateTime.Now.Day;

                        // Same four relative ranges as the schedule branch.
                        switch(relativeVal)
                        {
                            case "0":   //Today
                                DateTime todayDateStart = new DateTime(year, month, day,0, 0, 0);
                                DateTime todayDateEnd = new DateTime(year, month, day, 23, 59, 59);
                    
                                string today_Start, today_End;
                                today_Start = (todayDateStart.ToOADate() - 2).ToString("N", culture);
                                today_End = (todayDateEnd.ToOADate() - 2).ToString("N", culture);

                                strTabPeriodDataParam +=   " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= "+today_Start 
                                                         + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= "+today_End;

                                break;
                            case "1":   // Yesterday
                                // Previous-day rollover as elsewhere.
                                if(DateTime.Now.Month==1 && DateTime.Now.Day==1)
                                {
                                    year = DateTime.Now.Year - 1;
                                    month = 12;
                                    day = 31;
                                }
                                else if(DateTime.Now.Day==1)
                                {
                                    month = DateTime.Now.Month - 1;
                                    day = DateTime.DaysInMonth(year, month);
                                }
                                else
                                    day = DateTime.Now.Day-1;
                            
                                DateTime yesterdayDateStart = new DateTime(year, month, day,0, 0, 0);
                                DateTime yesterdayDateEnd = new DateTime(year, month, day, 23, 59, 59);
                            
                                string yesterday_Start, yesterday_End;
                                yesterday_Start = (yesterdayDateStart.ToOADate() - 2).ToString("N", culture);
                                yesterday_End =  (yesterdayDateEnd.ToOADate() - 2).ToString("N", culture);
                                strTabPeriodDataParam +=   " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= "+yesterday_Start 
                                                         + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= "+yesterday_End;

                                break;
                            case "2":   //Last 7 Days
                                // Seven-date window from six backward steps.
                                for (int i = 1; i < 7; i++)
                                {
                                    if (day == 1 && month == 1)
                                    {
                                        year = DateTime.Now.Year - 1;
                                        month = 12;
                                        day = 31;
                                    }
                                    else if (day == 1)
                                    {
                                        month = DateTime.Now.Month - 1;
                                        day = DateTime.DaysInMonth(year, month);
                                    }
                                    else
                                        day--;
                                }
                            
                                DateTime last7DaysDateStart = new DateTime(year, month, day, 0, 0, 0);
                                DateTime last7DaysDateEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
                            
                                string last7Days_Start, last7Days_End;
                                last7Days_Start = (last7DaysDateStart.ToOADate() - 2).ToString("N", culture);
                                last7Days_End = (last7DaysDateEnd.ToOADate() - 2).ToString("N", culture);

                                strTabPeriodDataParam +=  " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= "+last7Days_Start 
                                                        + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= "+last7Days_End;

                                break;
                            case "3":   //Last 30 Days
                                // Thirty-date window from 29 backward steps.
                                for (int i = 1; i < 30; i++)
                                {
                                    if (day == 1 && month == 1)
                                    {
                                        year = DateTime.Now.Year - 1;
                                        month = 12;
                                        day = 31;
                                    }
                                    else if (day == 1)
                                    {
                                        month = month - 1;
                                        day = DateTime.DaysInMonth(year, month);
                                    }
                                    else
                                        day--;
                                }
            
                                DateTime last30DaysDateStart = new DateTime(year, month, day, 0, 0, 0);
                                DateTime last30DaysDateEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

                                string last30Days_Start, last30Days_End;
                                last30Days_Start = (last30DaysDateStart.ToOADate() - 2).ToString("N", culture);
                                last30Days_End = (last30DaysDateEnd.ToOADate() - 2).ToString("N", culture);

                                strTabPeriodDataParam      += " CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= "+last30Days_Start 
                                                             + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= "+last30Days_End;

                                break;
                        }
                    break;
                    case "1":
                        DateTime dayDateFrom;
                        DateTime dayDateTo;
                        try
                        {
                            // Single day from the filter's dayDate, spanning midnight to 23:59:59.
                            dayDateFrom = (DateTime.FromOADate(Convert.ToDouble(filter.GetProperty("dayDate", true), culture)));
                            dayDateFrom = dayDateFrom.Date;
                            dayDateTo = (DateTime.FromOADate(Convert.ToDouble(filter.GetProperty("dayDate", true), culture)));
                            dayDateTo = dayDateTo.Date.AddSeconds(86399);

                        }
                        catch (Exception x)
                        {
                            dayDateFrom = DateTime.Now.Date;
                            dayDateTo = DateTime.Now.Date.AddSeconds(86399);
                        }
                        string dayDate_Start, dayDate_End;
                        dayDate_Start = (dayDateFrom.ToOADate() - 2).ToString("N", culture);
                        dayDate_End = (dayDateTo.ToOADate() - 2).ToString("N", culture);

                        strTabPeriodDataParam +=  " "
                                                +"CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= "+dayDate_Start 
                                                +" AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= "+dayDate_End;

                        break;
                    case "2":
                        try 
                        {
                            // Zero-based month from the filter; the catch writes today's range on
                            // any failure.
                            year = int.Parse(filter.GetProperty("monthYear", true));
                            month = int.Parse(filter.GetProperty("monthMonth", true)) + 1;

                            DateTime StartMonth = new DateTime(year, month, 1, 0, 0, 0);
                            DateTime EndMonth = new DateTime(year, month, DateTime.DaysInMonth(year, month), 23, 59, 59);
                            string StartMonthStr, EndMonthStr;
                            StartMonthStr = (StartMonth.ToOADate() - 2).ToString("N", culture);
                            EndMonthStr = (EndMonth.ToOADate() - 2).ToString("N", culture);
                            strTabPeriodDataParam += " " 
                                                    + "CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= " + StartMonthStr 
                                                    + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= " + EndMonthStr;

                        }
                        catch (Exception x)
                        {
                            DateTime defaultStartDate = DateTime.Now.Date;
                            DateTime defaultEndDate = DateTime.Now.Date.AddSeconds(86399);
                            string selectedStringFrom, selectedStringTo;
                            selectedStringFrom = (defaultStartDate.ToOADate() - 2).ToString("N", culture);
                            selectedStringTo = (defaultEndDate.ToOADate() - 2).ToString("N", culture);
                            strTabPeriodDataParam += " " 
                                                   + "CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= " + selectedStringFrom 
                                                   + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= " + selectedStringTo;
                        }
                    break;
                    case "3":
                        DateTime rangeFirst;
                        DateTime rangeLast;
                        try
                        {
                            // Explicit range from the filter, or the current moment for both ends
                            // on failure.
                            rangeFirst = (DateTime.FromOADate(Convert.ToDouble(filter.GetProperty("rangeFirst", true), culture)));
                            rangeLast = (DateTime.FromOADate(Convert.ToDouble(filter.GetProperty("rangeLast", true), culture)));
                        }
                        catch (Exception x)
                        {
                            rangeFirst = DateTime.Now;
                            rangeLast = DateTime.Now;
                        }
                        string selectedStringFirst, selectedStringLast;
                        selectedStringFirst = (rangeFirst.ToOADate() - 2).ToString("N", culture);
                        selectedStringLast = (rangeLast.ToOADate() - 2).ToString("N", culture); ;
                        strTabPeriodDataParam += " " 
                                               + "CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) >= " + selectedStringFirst 
                                               + " AND CAST([AGENT_LOGS].[MESSAGE_TIMESTAMP] AS DECIMAL(20,7)) <= " + selectedStringLast;
                    break;
                }//end switch selectedType    
            }//end if
            return strTabPeriodDataParam;
        }

		/// <summary>
		/// Builds an ORDER BY clause from the filter's General tab. sortFields is a comma-separated
		/// list of field keys, sortSelected is the zero-based index of the chosen one as text, and
		/// sortDirection maps "ascending" to ASC and "descending" to DESC. For
		/// "computer,user,date", "1" and "descending" the result is " ORDER BY [USERNAME] DESC". It
		/// returns null when sorting is "disabled" or nothing is at the index.
		/// </summary>
		public static string GetSortConditionParam(reporterCRMI.Filter filter)
		{
			filter.SelectTab("tabGeneral");
			string sortFields;
			sortFields = filter.GetProperty("sortFields", true); 
			// The literal "disabled" turns sorting off before any splitting.
			if(sortFields== "disabled")
				return null;
			
			// Splits on commas only, without trimming, so "computer, user" yields " user" with a
			// leading space, which matches no key below.
			string[] sortFieldArray = sortFields.Split(",".ToCharArray());
			
			string sortSelected;
			sortSelected = filter.GetProperty("sortSelected", true);
			string sortDirection;
			sortDirection = filter.GetProperty("sortDirection", true);

			string field;
			field = "";
			int fieldIndex;
			fieldIndex = 0;
			foreach (string s in sortFieldArray) 
			{
				// The index is compared as text, so "1" finds the second entry but "01" or " 1"
				// finds none.
				if(fieldIndex.ToString() == sortSelected)
				{
					field = s;
					break;
				}
				fieldIndex++;
			}
            string retVal;
            // No entry at that index leaves field empty, which is logged and returns null.
            if(field == "")
            {
                GfiLogging.GFILog.LogEntry(GFILogType.System_Error, "Unable to retreive sorting condition!");
                return null;
            }
            retVal = "";
            // Any other direction text leaves the direction empty. The clause then ends with a
            // bare column and a trailing space, and the database's default ascending order
            // applies.
            switch(sortDirection)
			{
				case "ascending":
					sortDirection = "ASC";
					break;
				case "descending":
					sortDirection = "DESC";
					break;
				default:
					sortDirection = "";
					break;
			}
            // Each known key maps to one bracketed column; only device_class is qualified by a
            // table, as [DEVICE_CLASSES].[NAME].
            switch (field)
			{
                case "computer":
					retVal= " ORDER BY [COMPUTER_NAME] " + sortDirection;
					break;
				case "user":
					retVal = " ORDER BY [USERNAME] "+ sortDirection;
					break;
				case "date":
					retVal = " ORDER BY [MESSAGE_TIMESTAMP] "+ sortDirection;
					break;
				case "device_class":
					retVal = " ORDER BY [DEVICE_CLASSES].[NAME] "+ sortDirection;
					break;
				case "device_descr":
					retVal = " ORDER BY [DEVICE_DESCR] "+ sortDirection;
					break;
				case "conn_port":
					retVal = " ORDER BY [CONN_PORT] "+ sortDirection;
					break;
				case "application":
					retVal = " ORDER BY [APPLICATION_NAME] "+ sortDirection;
					break;
				case "device_path":
					retVal = " ORDER BY [DEVICE_PATH] "+ sortDirection;
					break;
				default:
					retVal = "";
					// An unknown key is logged and yields an empty string rather than null, which
					// appends nothing to a query.
					GfiLogging.GFILog.LogEntry(GFILogType.System_Error, "Found unknown sort condition: " + field);
					break;
			}
            return retVal;
		}

		/// <summary>
		/// Scheduled form of the sort builder: identical parsing and mapping, with sortFields,
		/// sortSelected and sortDirection read from the schedule's tabGeneral node instead of the
		/// filter.
		/// </summary>
		public static string GetSortConditionParam(reporterCRMI.ScheduleSettings schedSettings)
		{
            // Selects the node first, since the three reads below depend on it.
            schedSettings.SetScheduledWorkingNode("tabGeneral");
			string sortFields;
            sortFields = schedSettings.GetProperty("sortFields");
			// "disabled" turns sorting off here too, returning null before the split.
			if(sortFields== "disabled")
				return null;
			string[] sortFieldArray = sortFields.Split(",".ToCharArray());
			
			string sortSelected;
            sortSelected = schedSettings.GetProperty("sortSelected");
			string sortDirection;
            sortDirection = schedSettings.GetProperty("sortDirection");

			string field;
			field = "";
			int fieldIndex;
			fieldIndex = 0;
			foreach (string s in sortFieldArray) 
			{
				// Text comparison of the index, as in the filter form.
				if(fieldIndex.ToString() == sortSelected)
				{
					field = s;
					break;
				}
				fieldIndex++;
			}
            // Null when nothing was found at the index, after logging.
            if(field == "")
            {
                GfiLogging.GFILog.LogEntry(GFILogType.System_Error, "Unable to retreive sorting condition!");
                return null;
            }

            string retVal;
            retVal = "";
            // Only the exact words "ascending" and "descending" produce a direction keyword.
            switch(sortDirection)
			{
				case "ascending":
					sortDirection = "ASC";
					break;
				case "descending":
					sortDirection = "DESC";
					break;
				default:
					sortDirection = "";
					break;
			}

            // Same key-to-column mapping as the filter form, kept as a separate copy; adding a
            // sortable field means adding a case to both.
            switch (field)
			{
				case "computer":
					retVal = " ORDER BY [COMPUTER_NAME] " + sortDirection;
					break;
				case "user":
					retVal = " ORDER BY [USERNAME] " + sortDirection;
					break;
				case "date":
					retVal = " ORDER BY [MESSAGE_TIMESTAMP] " + sortDirection;
					break;
				case "device_class":
					retVal = " ORDER BY [DEVICE_CLASSES].[NAME] " + sortDirection;
					break;
				case "device_descr":
					retVal = " ORDER BY [DEVICE_DESCR] " + sortDirection;
					break;
				case "conn_port":
					retVal = " ORDER BY [CONN_PORT] " + sortDirection;
					break;
				case "application":
					retVal = " ORDER BY [APPLICATION_NAME] " + sortDirection;
					break;
				case "device_path":
					retVal = " ORDER BY [DEVICE_PATH] " + sortDirection;
					break;
				default:
					retVal = "";
					GfiLogging.GFILog.LogEntry(GFILogType.System_Error, "Found unknown sort condition: " + field);
					break;
			}
            return retVal;
		}
	}//end class
}//end namespace
