// Stand-in for the maker's ProgressDialog library: a small window with a label and a progress
// bar. Worker threads call it, and Close(), from outside the UI thread, even before it shows:
// what comes before it shows is kept and done when it shows, what comes after is marshalled.
namespace ProgressDialog
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;

	public interface IProgressCallback
	{
		void SetText(string text);
		void Increment(int val);
		void StepTo(int val);
		void End();
	}

	public class LoadReportDialog : Form, IProgressCallback
	{
		private readonly Label m_label = new Label { Dock = DockStyle.Top };
		private readonly ProgressBar m_progress = new ProgressBar { Dock = DockStyle.Bottom };
		private readonly List<MethodInvoker> m_pending = new List<MethodInvoker>();
		private bool m_bShown;

		public LoadReportDialog(bool centerScreen)
		{
			Text = "PRINODOR Reports";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			ShowInTaskbar = false;
			Width = 360;
			Height = 110;
			StartPosition = centerScreen ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
			Controls.Add(m_label);
			Controls.Add(m_progress);
		}

		public void SetText(string text) { OnUiThread(delegate { m_label.Text = text; }); }
		public void Increment(int val) { OnUiThread(delegate { m_progress.Value = Math.Min(m_progress.Maximum, m_progress.Value + val); }); }
		public void StepTo(int val) { OnUiThread(delegate { m_progress.Value = val; }); }
		public void End() { OnUiThread(delegate { m_progress.Value = m_progress.Maximum; }); }
		public new void Close() { OnUiThread(delegate { base.Close(); }); }

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			lock (m_pending)
			{
				m_bShown = true;
				foreach (MethodInvoker action in m_pending)
					action();
				m_pending.Clear();
			}
		}

		private void OnUiThread(MethodInvoker action)
		{
			lock (m_pending)
			{
				if (!m_bShown)
					m_pending.Add(action);
				else if (IsDisposed || !IsHandleCreated)
					return;
				else if (InvokeRequired)
					BeginInvoke(action);
				else
					action();
			}
		}
	}
}
