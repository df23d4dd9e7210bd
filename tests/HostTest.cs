/*
 * Runs each test body on a new STA thread that owns the host form and a Windows Forms timer. Every
 * 200 ms the timer offers the oldest queued answer to each visible window other than the host.
 * Then queues answers before the action that opens their windows. Press and Controls find buttons
 * and fields in the control tree, and WaitFor pumps messages so the timer and the host keep
 * working while a test waits. Errors on the UI thread are caught and rethrown on the test thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ReportCenter;
using Xunit;

namespace PRINODOR.Tests
{
	// A test run in the example report center on a UI thread of its own, answering message
	// boxes and wizards from a timer on that thread, as a user would.
	public abstract class HostTest : PluginDataTest
	{
		protected ReportCenterForm Host;
		/// <summary>
		/// The tests call Then inside the body and Answer runs from the timer, so the queue is only
		/// used on the UI thread and needs no lock.
		/// </summary>
		private readonly Queue<Func<Form, bool>> m_answers = new Queue<Func<Form, bool>>();

		protected void RunInHost(Action body)
		{
			Exception error = null;
			Thread thread = new Thread(() =>
			{
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
				try
				{
					Host = new ReportCenterForm();
					Host.Show();
					timer.Tick += delegate { Answer(); };
					timer.Start();
					body();
					// The run ends only once every queued answer is used and only the host is left
					// open; otherwise WaitFor fails after 30 seconds.
					WaitFor(() => m_answers.Count == 0);
					WaitFor(() => Application.OpenForms.Count == 1);
				}
				catch (Exception e)
				{
					error = e;
				}
				// Forms are closed on the thread that owns them, after a failure as well, so none
				// outlives the test.
				timer.Stop();
				foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
					form.Close();
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			// Waits up to two minutes; ExceptionDispatchInfo rethrows the UI thread's exception
			// with its original stack.
			Assert.True(thread.Join(120000), "The host did not finish.");
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		// The next window that opens is answered so.
		protected void Then(Func<Form, bool> answer)
		{
			m_answers.Enqueue(answer);
		}

		private void Answer()
		{
			if (m_answers.Count == 0)
				return;
			// Copied with ToArray because pressing a button can close forms while the loop runs. A
			// head answer that returns false for every window stays queued for the next tick,
			// which keeps the answers in order.
			foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
				if (form != Host && form.Visible && m_answers.Peek()(form))
				{
					m_answers.Dequeue();
					return;
				}
		}

		protected static void WaitFor(Func<bool> condition)
		{
			// The caller is the UI thread, so DoEvents is what lets the timer tick and the host
			// handle its messages while this loop waits.
			DateTime end = DateTime.Now.AddSeconds(30);
			while (!condition())
			{
				Assert.True(DateTime.Now < end, "Timed out waiting.");
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		protected static Func<Form, bool> Press(string button)
		{
			return form =>
			{
				// Ampersands that mark access keys are dropped, so &OK matches OK. A form without
				// the button gives false, and the answer stays queued.
				Button b = Controls<Button>(form).FirstOrDefault(c => c.Text.Replace("&", "") == button);
				if (b != null)
					b.PerformClick();
				return b != null;
			};
		}

		protected static IEnumerable<T> Controls<T>(Control parent) where T : Control
		{
			// Depth-first, parent before children, so First() is the earliest control in that
			// order.
			foreach (Control c in parent.Controls)
			{
				if (c is T)
					yield return (T)c;
				foreach (T child in Controls<T>(c))
					yield return child;
			}
		}

		protected void Select(string id)
		{
			Host.Tree.SelectedNode = Host.FindNode(id);
		}

		// A toolbar button, or an item of the node's right-click menu.
		protected void Click(string name)
		{
			// Toolbar items are matched by Name at the top level only. If none match, the selected
			// node's context menu is built and searched with its submenus; with no match there
			// either, items[0] throws.
			ToolStripItem[] items = Host.Toolbar.Items.Find(name, false);
			if (items.Length == 0)
			{
				Host.ShowMenu(Host.Tree.SelectedNode);
				items = MenuItems(Host.Menu.Items).Where(i => i.Name == name).ToArray();
			}
			items[0].PerformClick();
		}

		private static IEnumerable<ToolStripItem> MenuItems(ToolStripItemCollection items)
		{
			foreach (ToolStripItem item in items)
			{
				yield return item;
				if (item is ToolStripMenuItem)
					foreach (ToolStripItem sub in MenuItems(((ToolStripMenuItem)item).DropDownItems))
						yield return sub;
			}
		}

		protected static XmlDocument Xml(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			return doc;
		}

		protected static void SetAttribute(string file, string xpath, string name, string value)
		{
			XmlDocument doc = Xml(file);
			((XmlElement)doc.SelectSingleNode(xpath)).SetAttribute(name, value);
			doc.Save(file);
		}
	}
}
