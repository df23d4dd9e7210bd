// The example report center: a window that does the host's part for the PRINODOR Reports plug-in.
// It loads the plug-in, hands itself in as the framework, shows the plug-in's reports, custom
// reports, favourites and scheduled reports in a tree, and gives the selected node the plug-in's
// toolbar and right-click menu.
namespace ReportCenter
{
	using System;
	using System.IO;
	using System.Windows.Forms;
	using System.Xml;
	using CommInterface;
	using LandeNo;
	using reporterCRMI;

	/// <summary>
	/// The host window for the plug-in: it owns the tree, toolbar and context menu, and the plug-in
	/// reaches back into it through SendRequest, AddSubnodes and DeleteNode. Tree node Names carry
	/// the ids that both sides use.
	/// </summary>
	public class ReportCenterForm : Form, IFramework
	{
		/// <summary>
		/// This id names the plug-in's folder through PluginConfig, keys the tree's root node, and
		/// picks this plug-in's entries out of the shared schedule file by their applicationID.
		/// </summary>
		public const string PluginId = "mainPluginPRINODORId";
		public readonly PlugInClass Plugin = new PlugInClass();
		public readonly TreeView Tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
		public readonly ToolStrip Toolbar = new ToolStrip();
		public readonly ContextMenuStrip Menu = new ContextMenuStrip();
		private readonly PluginConfig m_config = new PluginConfig(PluginId);
		/// <summary>
		/// Both are set in LoadTree. ShowMenu compares a node's Parent with m_scheduled to choose
		/// between the host's Edit item and the plug-in's menu.
		/// </summary>
		private TreeNode m_favorites, m_scheduled;
		/// <summary>
		/// This is true only while DeleteNode removes a node. Clearing or moving the selection
		/// raises AfterSelect, and this flag keeps those events from reaching the plug-in as
		/// SelectItem.
		/// </summary>
		private bool m_bDeleting;

		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new ReportCenterForm());
		}

		public ReportCenterForm()
		{
			Text = "Report Center";
			Width = 1200;
			Height = 600;
			// The host is handed in before Initialize, so anything Initialize does through
			// _Framework reaches this window.
			Plugin._Framework = this;
			((IPlugin)Plugin).Initialize();

			SplitContainer split = new SplitContainer { Dock = DockStyle.Fill };
			split.Panel1.Controls.Add(Tree);
			UserControl view = ((IPlugin)Plugin).PluginControl;
			view.Dock = DockStyle.Fill;
			split.Panel2.Controls.Add(view);
			Controls.Add(split);
			Controls.Add(Toolbar);
			split.SplitterDistance = 300;

			// The list must exist before LoadTree, because AddNode adds icons to it by key.
			Tree.ImageList = new ImageList();
			Tree.AfterSelect += delegate { if (!m_bDeleting) SelectNode(Tree.SelectedNode); };
			Tree.NodeMouseClick += OnNodeMouseClick;
			LoadTree();
		}

		public TreeNode FindNode(string id)
		{
			TreeNode[] nodes = Tree.Nodes.Find(id, true);
			return nodes.Length > 0 ? nodes[0] : null;
		}

		/// <summary>
		/// Builds three top-level nodes: the product root, Favourites and Scheduled reports.
		/// Favourites get "fav" + id as their Name, so they are distinct from the report's own
		/// node. For example, a tool "t1" with favorite="1" gives node "t1" under the root and
		/// "favt1" under Favourites.
		/// </summary>
		private void LoadTree()
		{
			// XmlDocument.Load throws on a missing file, so the config and data files must exist.
			// Only the schedule file is checked first.
			XmlDocument config = Load(m_config.PluginConfigFile);
			XmlDocument data = Load(m_config.PluginDataFile);
			TreeNode root = AddNode(Tree.Nodes, m_config.ProductName, PluginId, "");
			m_favorites = AddNode(Tree.Nodes, "Favourites", "favorites", "");
			m_scheduled = AddNode(Tree.Nodes, "Scheduled reports", "scheduled", "");

			foreach (XmlElement tool in config.DocumentElement.SelectNodes("tool"))
			{
				string image = tool.GetAttribute("imageIndex");
				TreeNode report = AddNode(root.Nodes, tool.GetAttribute("name"), tool.GetAttribute("id"), image);
				if (tool.GetAttribute("favorite") == "1")
					AddNode(m_favorites.Nodes, tool.GetAttribute("name"), "fav" + tool.GetAttribute("id"), image);
				// The report node itself stands for the default filter, so only that report's
				// non-default filters become child nodes.
				foreach (XmlElement filter in data.SelectNodes("/*/tool[@id='" + tool.GetAttribute("id") + "']/filter[not(@default='1')]"))
				{
					AddNode(report.Nodes, filter.GetAttribute("name"), filter.GetAttribute("id"), image);
					if (filter.GetAttribute("favorite") == "1")
						AddNode(m_favorites.Nodes, filter.GetAttribute("name"), "fav" + filter.GetAttribute("id"), image);
				}
			}
			LoadScheduledReports();
			Tree.ExpandAll();
		}

		private void LoadScheduledReports()
		{
			// The scheduled list is rebuilt from the file on every call. If the file is missing,
			// the node is left empty.
			m_scheduled.Nodes.Clear();
			if (File.Exists(Config.ScheduledReportsFile))
				foreach (XmlElement report in Load(Config.ScheduledReportsFile).DocumentElement.SelectNodes("report[@applicationID='" + PluginId + "']"))
					AddNode(m_scheduled.Nodes, report.GetAttribute("description"), report.GetAttribute("id"), "");
			m_scheduled.Expand();
		}

		private static XmlDocument Load(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			return doc;
		}

		/// <summary>
		/// Only the file name part of image is used as the ImageList key, so "Images\a.png" becomes
		/// "a.png". Each key's icon is fetched from the plug-in once. An empty image adds no icon.
		/// </summary>
		private TreeNode AddNode(TreeNodeCollection nodes, string text, string id, string image)
		{
			image = Path.GetFileName(image);
			if (image.Length > 0 && !Tree.ImageList.Images.ContainsKey(image))
				Tree.ImageList.Images.Add(image, Plugin.GetIcon(image));
			TreeNode node = nodes.Add(id, text, image, image);
			return node;
		}

		/// <summary>
		/// Tells the plug-in which id is selected ("" for none), then rebuilds the toolbar. The
		/// order matters: the toolbar actions are read after the plug-in has heard of the
		/// selection.
		/// </summary>
		private void SelectNode(TreeNode node)
		{
			((IPlugin)Plugin).OnRequest(null, "SelectItem", new object[] { node == null ? "" : node.Name });
			UpdateToolbar();
		}

		private void UpdateToolbar()
		{
			Toolbar.Items.Clear();
			AddActions(Toolbar.Items, ((IPlugin)Plugin).ToolbarActions, true);
		}

		private void OnNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			if (e.Button != MouseButtons.Right)
				return;
			// A right click does not select a node by itself. Selecting it first makes the
			// plug-in's context actions apply to the clicked node.
			Tree.SelectedNode = e.Node;
			SelectNode(e.Node);
			ShowMenu(e.Node);
			Menu.Show(Tree, e.Location);
		}

		// The right-click menu of a node: the plug-in's, or for a scheduled report the host's own Edit.
		public void ShowMenu(TreeNode node)
		{
			Menu.Items.Clear();
			// The node was reloaded by LoadScheduledReports, so it is found again by its id. If
			// the report is gone, FindNode gives null and the selection clears.
			if (node.Parent == m_scheduled)
				Menu.Items.Add("Edit", null, delegate { Plugin.EditScheduledDefaultReportSettings(node.Name); LoadScheduledReports(); Tree.SelectedNode = FindNode(node.Name); }).Name = "Edit";
			else
				AddActions(Menu.Items, ((IPlugin)Plugin).ContextMenuActions, false);
		}

		/// <summary>
		/// Only top-level toolbar actions become buttons; sub-actions always become menu items. A
		/// separator goes in only when items already exist. An action with sub-actions gets no
		/// Click handler.
		/// </summary>
		private static void AddActions(ToolStripItemCollection items, ActionsCollection actions, bool toolbar)
		{
			foreach (ActionItem action in actions)
			{
				if (action.BeginGroup && items.Count > 0)
					items.Add(new ToolStripSeparator());
				ToolStripItem item = !toolbar ? new ToolStripMenuItem(action.Text, action.Image)
					: action.SubActions.Count > 0 ? new ToolStripDropDownButton(action.Text, action.Image) { DisplayStyle = ToolStripItemDisplayStyle.ImageAndText }
					: (ToolStripItem)new ToolStripButton(action.Text, action.Image) { DisplayStyle = ToolStripItemDisplayStyle.ImageAndText };
				item.Name = action.Name;
				if (action.SubActions.Count > 0)
					AddActions(((ToolStripDropDownItem)item).DropDownItems, action.SubActions, false);
				else if (action.Handler != null)
					item.Click += delegate { action.Handler(action); };
				items.Add(item);
			}
		}

		// The plug-in calls these from its worker threads too.
		private void OnUiThread(MethodInvoker action)
		{
			// Invoke waits, so a request has run before SendRequest returns.
			if (InvokeRequired)
				Invoke(action);
			else
				action();
		}

		/// <summary>
		/// target and wait are ignored, unknown requests do nothing, and the result is always 1.
		/// </summary>
		public int SendRequest(IPlugin sender, string target, string request, bool wait, params object[] args)
		{
			OnUiThread(delegate
			{
				switch (request)
				{
					case "AddFavoriteReport":
						AddNode(m_favorites.Nodes, (string)args[1], (string)args[2], (string)args[3]);
						m_favorites.Expand();
						break;
					case "RemoveFavoriteReport":
						DeleteNode((string)args[0]);
						// the plug-in's last call of a removal: now it may hear that nothing is selected
						if (Tree.SelectedNode == null)
							SelectNode(null);
						break;
					case "RenameNode":
						// An id that is not in the tree makes FindNode return null, and this line
						// then throws.
						FindNode((string)args[0]).Text = (string)args[1];
						break;
					case "UpdateToolbar":
						UpdateToolbar();
						break;
					case "AddNewScheduledReport":
					case "RefreshScheduledList":
						LoadScheduledReports();
						break;
				}
			});
			return 1;
		}

		/// <summary>
		/// Only parentId, name, id and image are used. The parent must already exist, or FindNode
		/// returns null and the call throws.
		/// </summary>
		public void AddSubnodes(IPlugin plugin, string parentId, string pluginId, string name, string id, string image, string selectedImage, bool expand, bool select)
		{
			OnUiThread(delegate { AddNode(FindNode(parentId).Nodes, name, id, image).EnsureVisible(); });
		}

		/// <summary>
		/// An unknown id does nothing. A selected node is unselected and its toolbar emptied before
		/// removal, and the plug-in is not told. The RemoveFavoriteReport request is what tells it
		/// afterwards.
		/// </summary>
		public void DeleteNode(string id)
		{
			OnUiThread(delegate
			{
				// the plug-in goes on with the deleted node: the selection goes with it, and is not sent
				TreeNode node = FindNode(id);
				m_bDeleting = true;
				if (node != null && node.IsSelected)
				{
					Tree.SelectedNode = null;
					Toolbar.Items.Clear();
				}
				if (node != null)
					node.Remove();
				m_bDeleting = false;
			});
		}
	}
}
