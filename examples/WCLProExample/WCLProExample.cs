// WCLPro's example: a form whose status bar shows a StatusBarProgressPanel running.
using System;
using System.Windows.Forms;
using WCLPro;

namespace Examples
{
	internal class WCLProExample : Form
	{
		private StatusBar m_statusBar = new StatusBar();
		private StatusBarProgressPanel m_panelProgress = new StatusBarProgressPanel();
		private Timer m_timer = new Timer();

		private WCLProExample()
		{
			StatusBarPanel panelText = new StatusBarPanel();
			panelText.Text = "Working...";
			panelText.AutoSize = StatusBarPanelAutoSize.Spring;
			// The progress panel keeps a fixed 200-pixel width, while the text panel springs to
			// fill the rest of the bar.
			m_panelProgress.Width = 200;
			m_statusBar.ShowPanels = true;
			m_statusBar.Panels.AddRange(new StatusBarPanel[] { panelText, m_panelProgress });
			Controls.Add(m_statusBar);
			Text = "WCLPro StatusBarProgressPanel";
			ClientSize = new System.Drawing.Size(420, 160);

			m_timer.Interval = 100;
			// Each 100-millisecond tick advances the bar by one and wraps from Maximum back to
			// Minimum. With a range of 0 to 50, one cycle takes 51 ticks, or 5.1 seconds.
			m_timer.Tick += delegate
			{
				ProgressBar bar = m_panelProgress.ProgressBar;
				bar.Value = bar.Value == bar.Maximum ? bar.Minimum : bar.Value + 1;
			};
			Load += delegate
			{
				m_panelProgress.ShowProgressBar(0, 50);
				m_timer.Start();
			};
		}

		[STAThread]
		private static void Main()
		{
			Application.Run(new WCLProExample());
		}
	}
}
