/*
 * Adds a tool and a custom report to the favorites and removes one through the host, answering the
 * confirmation boxes, then checks the favorite attribute written to the config or data file.
 */
using System.Windows.Forms;
using Xunit;

namespace PRINODOR.Tests
{
	public class FavoritesTests : HostTest
	{
		[Theory]
		[InlineData("repPlugInDeviceAccess", "Default:AddToFavoritesList", "config.xml", "//tool[@id='repPlugInDeviceAccess']")]
		[InlineData("filterUsbOnReception", "Custom:AddtoFavoritesList", "data.xml", "//filter[@id='filterUsbOnReception']")]
		public void AddToFavorites(string id, string action, string file, string xpath)
		{
			RunInHost(() =>
			{
				Select(id);
				Then(Press("Yes"));
				Click(action);
				// The first click, confirmed with Yes, adds the fav node. The second click must
				// raise a box titled Favorite report exists, answered with OK, and the attribute
				// stays 1.
				WaitFor(() => Host.FindNode("fav" + id) != null);
				Then(form => form.Text == "Favorite report exists" && Press("OK")(form));
				Click(action);
			});

			Assert.Equal("1", ((System.Xml.XmlElement)Xml(System.IO.Path.Combine(PluginFolder, file)).SelectSingleNode(xpath)).GetAttribute("favorite"));
		}
	
		[Fact]
		public void RemoveFromFavorites()
		{
			SetAttribute(ConfigFile, "//tool[@id='repPlugInDeviceClasses']", "favorite", "1");

			RunInHost(() =>
			{
				Select("favrepPlugInDeviceClasses");
				Then(Press("Yes"));
				Click("TbDefault:RemoveFromFavoritesList");
				Assert.Null(Host.FindNode("favrepPlugInDeviceClasses"));
				// nothing shows as selected, and the plug-in's toolbar, asked again, agrees
				Assert.Null(Host.Tree.SelectedNode);
				Host.SendRequest(null, "MainApp", "UpdateToolbar", false);
				Assert.Empty(Host.Toolbar.Items);
			});

			// Removal writes 0 rather than dropping the attribute.
			Assert.Equal("0", ((System.Xml.XmlElement)Xml(ConfigFile).SelectSingleNode("//tool[@id='repPlugInDeviceClasses']")).GetAttribute("favorite"));
		}
	}
}
