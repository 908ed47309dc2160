/*
 * Tests the Services tab against three services written into the test directory before the window
 * opens, each described by semicolon-separated key=value settings. After each action, the
 * service's store file is read back for its State, StartMode and ProcessId. The /proc entries of
 * the started program show it running and ending. The test covers the list columns, the details
 * dialog's start, pause, resume, stop and startup-type change, a service whose program is missing,
 * the process menu opened on a service row, and deletion.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WCLPro;
using Xunit;

namespace Security.Tests
{
	public class ServicesTests
	{
		/// <summary>
		/// Returns the service's store file text, or null once the file is gone, which is how the
		/// deletion at the end is detected.
		/// </summary>
		private static string Store(MainWindow main, string stName)
		{
			try
			{
				return File.ReadAllText(Path.Combine(main.Dir.Path, "services", stName));
			}
			catch (FileNotFoundException)
			{
				return null;
			}
		}

		/// <summary>
		/// The process is gone, or a zombie that its parent has not reaped yet.
		/// </summary>
		private static bool Ended(object oPID)
		{
			// In /proc/PID/stat the state letter follows the closing parenthesis of the command
			// name, so ") Z " marks a zombie.
			string stStat = "/proc/" + oPID + "/stat";
			return !File.Exists(stStat) || File.ReadAllText(stStat).Contains(") Z ");
		}

		[Fact]
		public void ListsDetailsStartsStopsChangesAndDeletes() => Child.Run(delegate
		{
			using (MainWindow main = new MainWindow(dir =>
			{
				dir.Service("Sleeper", "DisplayName=Sleeper service;PathName=/bin/sleep 1000;StartMode=Manual;State=Stopped;ServiceType=Own Process;ProcessId=0");
				dir.Service("Waker", "DisplayName=Waker service;PathName=\\bin\\true;StartMode=Auto;State=Running;ServiceType=Own Process;ProcessId=0");
				dir.Service("Broken", "DisplayName=Broken service;PathName=/nonexistent/broken;StartMode=Manual;State=Stopped;ServiceType=Own Process;ProcessId=0");
			}))
			{
				main.ShowTab("Services");
				WinFortress.FrameServices frame = main.Form.m_FrameServices;
				ButtonXP refresh = Ui.Field<ButtonXP>(frame, "btn_Service_Refresh");
				main.SelectRow(frame.lv, i => i.Text == "Waker", refresh);
				Assert.Equal(new[] { "Waker", "Waker service", "Running", "Auto" }, Ui.Do(() => frame.lv.SelectedItems[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()));
				main.SelectRow(frame.lv, i => i.Text == "Sleeper", refresh);
				// Sleeper's state column is expected to be blank even though its settings say
				// State=Stopped.
				Assert.Equal("", Ui.Do(() => frame.lv.SelectedItems[0].SubItems[2].Text));

				Ui.Post(() => Ui.Field<ButtonXP>(frame, "btn_Service_Details").PerformClick());
				Form details = Ui.WaitForm("Service Details");
				Assert.Equal("Sleeper", details.Invoke(new System.Func<string>(() => Ui.Field<TextBox>(details, "TB_Service").Text)));
				// Pause must be disabled while the service is stopped.
				Assert.False((bool)details.Invoke(new System.Func<bool>(() => Ui.Field<Button>(details, "btn_Pause").Enabled)));
				Ui.Click(details, "Start");
				Assert.Contains("State=Running", Store(main, "Sleeper"));
				// "ProcessId=" is 10 characters long, so Substring(10) leaves the PID of the
				// started program.
				string stPID = Store(main, "Sleeper").Split('\n').First(l => l.StartsWith("ProcessId=")).Substring(10);
				Assert.EndsWith("sleep", File.ReadAllText("/proc/" + stPID + "/comm").Trim());
				Ui.Click(details, "Pause");
				Assert.Contains("State=Paused", Store(main, "Sleeper"));
				Ui.Click(details, "Resume");
				Assert.Contains("State=Running", Store(main, "Sleeper"));
				Ui.Click(details, "Stop");
				Assert.Contains("State=Stopped", Store(main, "Sleeper"));
				// Stop must end the program itself, not only change the stored state.
				Assert.True(Host.WaitFor(() => Ended(stPID)));
				// Started again because the process-menu checks below need Sleeper running with a
				// nonzero PID in its row's Tag.
				Ui.Click(details, "Start");
				details.Invoke(new MethodInvoker(() => Ui.Field<ComboBox>(details, "CB_Startup").SelectedItem = "Disabled"));
				Ui.Click(details, "Apply");
				Assert.Contains("StartMode=Disabled", Store(main, "Sleeper"));
				Ui.Click(details, "Close");
				Assert.True(Host.WaitFor(() => Ui.Do(() => !details.Visible)));

				// A service whose program is missing says so; once disabled it offers no Start.
				main.SelectRow(frame.lv, i => i.Text == "Broken", refresh);
				Ui.Post(() => Ui.Field<ButtonXP>(frame, "btn_Service_Details").PerformClick());
				Form broken = Ui.WaitForm("Service Details");
				// BeginInvoke does not wait for the click, so this thread stays free to answer the
				// Start Service box that the click opens.
				broken.BeginInvoke(new MethodInvoker(Ui.Field<ButtonXP>(broken, "btn_Start").PerformClick));
				Ui.Click(Ui.WaitForm("Start Service"), "OK");
				Assert.Contains("State=Stopped", Store(main, "Broken"));
				broken.Invoke(new MethodInvoker(() => Ui.Field<ComboBox>(broken, "CB_Startup").SelectedItem = "Disabled"));
				Ui.Click(broken, "Apply");
				Assert.False((bool)broken.Invoke(new System.Func<bool>(() => Ui.Field<Button>(broken, "btn_Start").Enabled)));
				Ui.Click(broken, "Close");

				// The process menu, opened on the service's row, names that row and acts on its program.
				ListViewItem row = main.SelectRow(frame.lv, i => i.Text == "Sleeper" && (int)i.Tag != 0, refresh);
				int iPID = Ui.Do(() => (int)row.Tag);
				MouseEventArgs right = new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0);
				// A right click at (5, 5) is sent to the list's mouse-up handler; the menu items
				// clicked next are fields of the Processes tab's frame.
				Ui.Do(() => Ui.Call(frame, "LV_Services_MouseUp", frame.lv, right));
				Ui.Post(Ui.Field<ToolStripMenuItem>(main.Form.m_FrameProcList, "detailsToolStripMenuItem").PerformClick);
				Form process = Ui.WaitForm("Process Details");
				Assert.Equal("sleep", process.Invoke(new System.Func<string>(() => Ui.Field<TextBox>(process, "TB_Process").Text)));
				Ui.Click(process, "Close");
				Ui.Do(() => Ui.Call(frame, "LV_Services_MouseUp", frame.lv, right));
				Ui.Post(Ui.Field<ToolStripMenuItem>(main.Form.m_FrameProcList, "killProcessToolStripMenuItem").PerformClick);
				Form question = Ui.WaitForm("Kill process");
				// The kill question is expected to name the service, Sleeper, rather than its
				// program, sleep.
				Assert.EndsWith("kill:\nSleeper\n", Ui.Field<string>(question, "msgbox_text"));
				Ui.Click(question, "Yes");
				Assert.True(Host.WaitFor(() => Ended(iPID)));

				main.SelectRow(frame.lv, i => i.Text == "Sleeper", refresh);
				Ui.Post(() => Ui.Field<ButtonXP>(frame, "btn_Service_Delete").PerformClick());
				Ui.Click(Ui.WaitForm("Delete Service"), "Yes");
				// Deletion must remove both the store file and the list row, and leave no Delete
				// Service box showing.
				Assert.True(Host.WaitFor(() => Store(main, "Sleeper") == null));
				Assert.True(Host.WaitFor(() => Ui.Do(() => frame.lv.Items.Cast<ListViewItem>().All(i => i.Text != "Sleeper"))));
				Assert.Null(Ui.OpenForms().FirstOrDefault(f => f.Text == "Delete Service" && f.Visible));
			}
		});
	}
}
