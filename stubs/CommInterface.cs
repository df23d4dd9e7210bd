// Stand-in for the host's plug-in contract (CommInterface): the actions that a plug-in gives
// the host's menus and toolbar, the plug-in interface, and the host's side that it calls.
namespace CommInterface
{
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;

	public delegate void EventOnAction(object sender);

	public class ActionItem
	{
		public string Name;
		public string Text;
		public bool BeginGroup;
		public Bitmap Image;
		public EventOnAction Handler;
		public ActionsCollection SubActions = new ActionsCollection();
	}

	public class ActionsCollection : List<ActionItem>
	{
		public ActionItem Add(string name, string text, bool beginGroup)
		{
			return Add(name, text, beginGroup, null, null);
		}

		public ActionItem Add(string name, string text, bool beginGroup, EventOnAction handler)
		{
			return Add(name, text, beginGroup, null, handler);
		}

		public ActionItem Add(string name, string text, bool beginGroup, Bitmap image, EventOnAction handler)
		{
			ActionItem item = new ActionItem { Name = name, Text = text, BeginGroup = beginGroup, Image = image, Handler = handler };
			Add(item);
			return item;
		}
	}

	public interface IPlugin
	{
		Bitmap Icon { get; }
		UserControl PluginControl { get; }
		ActionsCollection ContextMenuActions { get; }
		ActionsCollection ToolbarActions { get; }
		void Initialize();
		int OnRequest(IPlugin sender, string request, object[] args);
	}

	// The host's side, handed in to the plug-in as FrameworkPlugin._Framework.
	public interface IFramework
	{
		int SendRequest(IPlugin sender, string target, string request, bool wait, params object[] args);
		void AddSubnodes(IPlugin plugin, string parentId, string pluginId, string name, string id, string image, string selectedImage, bool expand, bool select);
		void DeleteNode(string id);
	}

	public abstract class FrameworkPlugin
	{
		public IFramework _Framework;
	}
}
