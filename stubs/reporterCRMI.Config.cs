// Stand-in for the maker's reporterCRMI data layer: the plug-in's files, its strings, its
// toolbar images and the named mutex that guards the host's schedule file.
namespace reporterCRMI
{
	using System;
	using System.IO;
	using System.Threading;
	using System.Xml;

	// The plug-in's folder, named after its id, beside the application.
	public class PluginConfig
	{
		private readonly string m_sFolder;

		public PluginConfig(string pluginId)
		{
			m_sFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, pluginId);
		}

		public string PluginConfigFile { get { return Path.Combine(m_sFolder, "config.xml"); } }
		public string PluginDataFile { get { return Path.Combine(m_sFolder, "data.xml"); } }
		public string PluginQueriesFile { get { return Path.Combine(m_sFolder, "queries.xml"); } }
		public string FilterQueriesFile { get { return Path.Combine(m_sFolder, "filterQueries.xml"); } }
		public string SettingsXMLFile { get { return Path.Combine(m_sFolder, "settings.xml"); } }
		public string StringsFile { get { return Path.Combine(m_sFolder, "strings.xml"); } }
		public string ImagesFolder { get { return Path.Combine(m_sFolder, "Images"); } }

		public string ProductName
		{
			get
			{
				Framework config = new Framework();
				config.SetXMLFileName(PluginConfigFile);
				return config.MainTool.GetProperty("productName");
			}
		}
	}

	public static class Config
	{
		// The host's schedule file, in the application's folder.
		public static string ScheduledReportsFile
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ScheduledReports.xml"); }
		}
	}

	// <strings><module name="..."><string id="IDS_...">text</string></module></strings>
	public class ResStrings
	{
		private readonly XmlDocument m_doc = new XmlDocument();
		private XmlElement m_module;

		public ResStrings(string file)
		{
			m_doc.Load(file);
		}

		public void SetModule(string module)
		{
			m_module = Xml.Find(m_doc.DocumentElement, "module", "name", module);
		}

		public string GetString(string id)
		{
			XmlElement s = m_module == null ? null : Xml.Find(m_module, "string", "id", id);
			return s == null ? id : s.InnerText;
		}
	}

	// <settings databaseType="..."><image key="TOOLBAR_..." file="x.png"/></settings>
	public class PluginImages
	{
		private readonly string m_sSettingsFile;
		private readonly string m_sImagesFolder;

		public PluginImages(string settingsFile, string imagesFolder)
		{
			m_sSettingsFile = settingsFile;
			m_sImagesFolder = imagesFolder;
		}

		public string GetImageFile(string key)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(m_sSettingsFile);
			XmlElement image = Xml.Find(doc.DocumentElement, "image", "key", key);
			return image == null ? null : Path.Combine(m_sImagesFolder, image.GetAttribute("file"));
		}
	}

	public class MutexClass
	{
		private Mutex m_mutex;

		public int createMutex(bool initiallyOwned, string name)
		{
			try
			{
				m_mutex = new Mutex(initiallyOwned, name);
				return 1;
			}
			catch (Exception)
			{
				return 0;
			}
		}

		public bool waitMutex(int milliseconds, bool exitContext)
		{
			try
			{
				return m_mutex.WaitOne(milliseconds, exitContext);
			}
			catch (AbandonedMutexException)
			{
				return true;
			}
		}

		public void releaseMutex()
		{
			m_mutex.ReleaseMutex();
		}
	}

	internal static class Xml
	{
		// The child element (or, with deep, any element below root) named tag whose attribute has the value.
		internal static XmlElement Find(XmlNode root, string tag, string attribute, string value, bool deep = false)
		{
			if (root == null)
				return null;
			foreach (XmlNode n in deep ? (System.Collections.IEnumerable)((XmlElement)root).GetElementsByTagName(tag) : root.ChildNodes)
			{
				XmlElement e = n as XmlElement;
				if (e != null && e.Name == tag && e.GetAttribute(attribute) == value)
					return e;
			}
			return null;
		}

		internal static XmlDocument Load(string file, string rootName)
		{
			XmlDocument doc = new XmlDocument();
			if (File.Exists(file))
				doc.Load(file);
			else
				doc.AppendChild(doc.CreateElement(rootName));
			return doc;
		}

		// Ids of favourites ("fav" + id) name the same report.
		internal static string Id(string id)
		{
			return id != null && id.StartsWith("fav") ? id.Substring(3) : id;
		}
	}
}
