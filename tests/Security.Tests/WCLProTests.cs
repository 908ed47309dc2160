/*
 * Drives two of the control library's widgets on the shared UI thread. A list view that hosts
 * buttons in its cells must keep each button mapped to its current row after rows above it are
 * removed, and must dispose the buttons of removed rows. A log monitor must plot its readings
 * scaled so that the highest one reaches the top.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WCLPro;
using Xunit;

namespace Security.Tests
{
	public class WCLProTests
	{
		[Fact]
		public void ListViewProMapsEmbeddedControlsToRowsAcrossRemovals()
		{
			Ui.Do(delegate
			{
				using (Form form = new Form())
				{
					ListViewPro lv = new ListViewPro();
					lv.View = View.Details;
					lv.Size = new Size(300, 200);
					lv.Columns.Add("Delete", 40);
					lv.Columns.Add("Access", 80);
					lv.Columns.Add("Name", 150);
					form.Controls.Add(lv);
					form.Show();
					List<int> clicked = new List<int>();
					ButtonXP[] buttons = new ButtonXP[5];
					for (int i = 0; i < buttons.Length; i++)
					{
						lv.Items.Add(new ListViewItem(new[] { "", "", "row" + i }));
						buttons[i] = new ButtonXP();
						buttons[i].Click += delegate (object sender, System.EventArgs e)
						{
							int iRow;
							// GetClickedItem turns the clicked button back into the index of the
							// row it sits in.
							Assert.True(lv.GetClickedItem(sender, out iRow));
							clicked.Add(iRow);
						};
						lv.AddControl(buttons[i], 0, i);
					}
					Assert.Equal(lv.Items[2].SubItems[0].Bounds.Top, buttons[2].Top);

					buttons[3].PerformClick();
					lv.RemoveItem(1, 2);
					// After rows 1 and 2 are removed, row3 moves up to index 1, so the same button
					// now reports 1 where it first reported 3.
					buttons[3].PerformClick();
					Assert.Equal(new[] { 3, 1 }, clicked);
					Assert.Equal(3, lv.Items.Count);
					Assert.Equal("row3", lv.Items[1].SubItems[2].Text);
					Assert.Same(buttons[3], lv.GetEmbeddedControl(0, 1));
					Assert.True(buttons[1].IsDisposed && buttons[2].IsDisposed);
					Assert.False(lv.GetClickedItem(buttons[1], out int iGone));

					lv.RemoveAll();
					Assert.Empty(lv.Items);
					Assert.Null(lv.GetEmbeddedControl(0, 0));
				}
			});
		}

		[Fact]
		public void LogMonitorDrawsItsValuesScaledToTheHighest()
		{
			Ui.Do(delegate
			{
				using (LogMonitor monitor = new LogMonitor())
				using (Bitmap bmp = new Bitmap(100, 50))
				{
					monitor.Size = new Size(100, 50);
					monitor.AddValue(0);
					monitor.AddValue(10);
					monitor.AddValue(5);
					monitor.DrawToBitmap(bmp, new Rectangle(0, 0, 100, 50));
					Color line = Color.LightGreen;
					// Newest at the right edge, 4 pixels a reading; 5 of 10 sits halfway up.
					Assert.Equal(line.ToArgb(), bmp.GetPixel(99, 49 - 5 * 49 / 10).ToArgb());
					Assert.Equal(line.ToArgb(), bmp.GetPixel(95, 0).ToArgb());
					Assert.Equal(line.ToArgb(), bmp.GetPixel(91, 49).ToArgb());
					Assert.NotEqual(line.ToArgb(), bmp.GetPixel(95, 40).ToArgb());
				}
			});
		}
	}
}
