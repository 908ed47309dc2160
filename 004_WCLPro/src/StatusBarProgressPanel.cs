/*
 * A status bar panel that can host a ProgressBar. ShowProgressBar creates the bar, adds it to the
 * parent status bar, switches the panel to owner draw and subscribes to the parent's DrawItem. The
 * handler then moves the bar onto this panel's bounds on each draw. HideProgressBar undoes these
 * steps, and both methods need the panel already added to a StatusBar, since they use Parent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WCLPro
{
	[ToolboxBitmapAttribute(typeof(System.Windows.Forms.StatusBarPanel))]
	public class StatusBarProgressPanel : StatusBarPanel
	{

		private ProgressBar m_progressBar = null;

		[Category("Progress")]
		public ProgressBar ProgressBar
		{
			get
			{
				return m_progressBar;
			}
		}

		public void ShowProgressBar(int iMin, int iMax)
		{
			// A second call while a bar is shown does nothing and leaves its Minimum and Maximum
			// unchanged.
			if (m_progressBar != null)
				return;
			
			m_progressBar = new ProgressBar();
			m_progressBar.Minimum = iMin;
			m_progressBar.Maximum = iMax;

			Parent.Controls.Add(m_progressBar);
			Style = StatusBarPanelStyle.OwnerDraw;
			Parent.DrawItem += new StatusBarDrawItemEventHandler(ParentDrawItemHandler);
		}

		public void HideProgressBar()
		{
			if (m_progressBar == null)
				return;
			Parent.Controls.Remove(m_progressBar);
			m_progressBar.Dispose();
			m_progressBar = null;
			Style = StatusBarPanelStyle.Text;
			Parent.DrawItem -= new StatusBarDrawItemEventHandler(ParentDrawItemHandler);
		}

		private void ParentDrawItemHandler(object sender, System.Windows.Forms.StatusBarDrawItemEventArgs sbdevent)
		{
			if (m_progressBar == null && sbdevent.Panel == this)
				return;
			
			// DrawItem fires for every owner-drawn panel, so the bar follows only this panel's
			// bounds.
			if (sbdevent.Panel == this)
				m_progressBar.Bounds = sbdevent.Bounds;
		}

	}
}
