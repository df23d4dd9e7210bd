// Stand-in for the maker's reporterCRMI data layer: the plug-in's XML files (config, data,
// queries, filter queries) and the host's schedule file, read and written with System.Xml.
namespace reporterCRMI
{
	using System.Xml;

	public class Framework
	{
		private XmlDocument m_doc;

		public void SetXMLFileName(string file)
		{
			m_doc = Xml.Load(file, "scheduledReports");
		}

		public FxTool MainTool { get { return new FxTool(m_doc.DocumentElement); } }
		public FilterFramework LNSSData { get { return new FilterFramework(m_doc); } }
		public FilterFramework SqlQueries { get { return new FilterFramework(m_doc); } }
		public FilterQuery LNSSFilterQuery { get { return new FilterQuery(m_doc); } }
		public ScheduleSettings ScheduleReports { get { return new ScheduleSettings(m_doc); } }
	}

	// A <tool> of the config file: the plug-in's root, or one of its default reports.
	public class FxTool
	{
		private readonly XmlElement m_tool;

		internal FxTool(XmlElement tool)
		{
			m_tool = tool;
		}

		public FxTool FindTool(string id)
		{
			id = Xml.Id(id);
			if (m_tool.GetAttribute("id") == id)
				return this;
			XmlElement tool = Xml.Find(m_tool, "tool", "id", id, true);
			return tool == null ? null : new FxTool(tool);
		}

		public string GetProperty(string name)
		{
			return m_tool.GetAttribute(name);
		}

		public void SetProperty(string name, string value)
		{
			m_tool.SetAttribute(name, value);
		}

		public void SaveConfig(string file)
		{
			m_tool.OwnerDocument.Save(file);
		}
	}

	// The data file (<tool id> holding its <filter>s) or the queries file (<query id><sql databaseType>).
	public class FilterFramework
	{
		private readonly XmlDocument m_doc;
		private XmlElement m_tool;

		internal FilterFramework(XmlDocument doc)
		{
			m_doc = doc;
		}

		public bool MoveToTool(string id)
		{
			id = Xml.Id(id);
			XmlElement tool = Xml.Find(m_doc.DocumentElement, "tool", "id", id);
			if (tool == null)
			{
				XmlElement filter = Xml.Find(m_doc.DocumentElement, "filter", "id", id, true);
				if (filter != null)
					tool = (XmlElement)filter.ParentNode;
			}
			if (tool == null)
				return false;
			m_tool = tool;
			return true;
		}

		public string GetParentID()
		{
			return m_tool.GetAttribute("id");
		}

		public Filter GetDefaultFilter()
		{
			XmlElement filter = Xml.Find(m_tool, "filter", "default", "1");
			if (filter == null)
				filter = m_tool["filter"];
			return filter == null ? null : new Filter(filter);
		}

		public Filter FindFilter(string id)
		{
			XmlElement filter = Xml.Find(m_doc.DocumentElement, "filter", "id", Xml.Id(id), true);
			return filter == null ? null : new Filter(filter);
		}

		// A new custom report under the current report, with the default filter's settings.
		public Filter AddFilter(string id, string name)
		{
			XmlElement filter = (XmlElement)GetDefaultFilter().Element.CloneNode(true);
			filter.SetAttribute("id", id);
			filter.SetAttribute("name", name);
			filter.SetAttribute("default", "0");
			filter.SetAttribute("favorite", "0");
			m_tool.AppendChild(filter);
			return new Filter(filter);
		}

		public void RemoveFilter(string id)
		{
			XmlElement filter = Xml.Find(m_doc.DocumentElement, "filter", "id", Xml.Id(id), true);
			if (filter != null)
				filter.ParentNode.RemoveChild(filter);
		}

		public void SaveFilters(string file)
		{
			m_doc.Save(file);
		}

		public string GetSqlQuery(string queryId, string databaseType)
		{
			XmlElement sql = Xml.Find(Xml.Find(m_doc.DocumentElement, "query", "id", queryId), "sql", "databaseType", databaseType);
			return sql == null ? null : sql.InnerText.Trim();
		}
	}

	// A <filter> (default or custom report): its own attributes, its <tab>s, and a tab's <query> conditions.
	public class Filter
	{
		internal readonly XmlElement Element;
		private XmlElement m_tab;
		private XmlElement m_query;

		internal Filter(XmlElement filter)
		{
			Element = filter;
		}

		public void SelectTab(string tab)
		{
			m_tab = Xml.Find(Element, "tab", "name", tab);
		}

		public string GetProperty(string name, bool inTab)
		{
			XmlElement e = inTab ? m_tab : Element;
			return e == null ? "" : e.GetAttribute(name);
		}

		public void SetProperty(string name, bool inTab, string value)
		{
			(inTab ? m_tab : Element).SetAttribute(name, value);
		}

		public void SaveFilters(string file)
		{
			Element.OwnerDocument.Save(file);
		}

		public bool MoveFirstQuery()
		{
			m_query = m_tab == null ? null : m_tab["query"];
			return m_query != null;
		}

		public bool MoveNextQuery()
		{
			do
				m_query = m_query == null ? null : m_query.NextSibling as XmlElement;
			while (m_query != null && m_query.Name != "query");
			return m_query != null;
		}

		// null: the condition's value.
		public string GetQueryProperty(string name)
		{
			return name == null ? m_query.InnerText : m_query.GetAttribute(name);
		}
	}

	// The filter queries file: <query name><condition name TestSQL="... $value ..."/></query>
	public class FilterQuery
	{
		private readonly XmlDocument m_doc;
		private XmlElement m_query;
		private XmlElement m_condition;

		internal FilterQuery(XmlDocument doc)
		{
			m_doc = doc;
		}

		public bool MoveToQuery(string name)
		{
			m_query = Xml.Find(m_doc.DocumentElement, "query", "name", name);
			return m_query != null;
		}

		public bool MoveToCondition(string condition)
		{
			m_condition = Xml.Find(m_query, "condition", "name", condition);
			return m_condition != null;
		}

		public string GetConditionProperty(string name)
		{
			return m_condition.GetAttribute(name);
		}
	}

	// The host's schedule file: <scheduledReports><report id parentID ...><tab name .../></report></scheduledReports>
	public class ScheduleSettings
	{
		private readonly XmlDocument m_doc;
		private XmlElement m_report;
		private XmlElement m_working;

		internal ScheduleSettings(XmlDocument doc)
		{
			m_doc = doc;
		}

		public bool MoveFirstReport()
		{
			m_report = m_doc.DocumentElement["report"];
			return GetCurrentReport();
		}

		public bool MoveNextReport()
		{
			m_report = NextReport(m_report);
			return GetCurrentReport();
		}

		public bool GetCurrentReport()
		{
			m_working = m_report;
			return m_report != null;
		}

		public bool MoveToReport(string id)
		{
			m_report = Xml.Find(m_doc.DocumentElement, "report", "id", id);
			return GetCurrentReport();
		}

		public void RemoveReport(string id)
		{
			XmlElement report = Xml.Find(m_doc.DocumentElement, "report", "id", id);
			if (report == null)
				return;
			if (report == m_report)
				m_report = NextReport(report);
			m_doc.DocumentElement.RemoveChild(report);
		}

		// A new report at the end of the list, with its tabGeneral and tabPeriod, made the current one.
		public void AddReport(string id)
		{
			m_report = m_doc.CreateElement("report");
			m_report.SetAttribute("id", id);
			foreach (string tab in new string[] { "tabGeneral", "tabPeriod" })
				m_report.AppendChild(m_doc.CreateElement("tab")).Attributes.Append(m_doc.CreateAttribute("name")).Value = tab;
			m_doc.DocumentElement.AppendChild(m_report);
			GetCurrentReport();
		}

		public void SetScheduledWorkingNode(string tab)
		{
			m_working = Xml.Find(m_report, "tab", "name", tab);
		}

		public string GetProperty(string name)
		{
			return m_working == null ? "" : m_working.GetAttribute(name);
		}

		public void SetProperty(string name, string value)
		{
			m_working.SetAttribute(name, value);
		}

		public void SaveConfigFile(string file)
		{
			m_doc.Save(file);
		}

		private static XmlElement NextReport(XmlElement report)
		{
			XmlNode n = report == null ? null : report.NextSibling;
			while (n != null && n.Name != "report")
				n = n.NextSibling;
			return (XmlElement)n;
		}
	}
}
