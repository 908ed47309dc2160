/*
 * Tests the Processes tab against real child processes. A running sleep process is found by PID,
 * shown in the details dialog and killed after confirmation. A second test kills a copy of sleep
 * and deletes its program file. In between, the details dialog's Next or Prev button steps onto a
 * process whose program file is gone, and both the path and name fields must come out blank.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WCLPro;
using Xunit;

namespace Security.Tests
{
	public class ProcessesTests
	{
		private static Process Sleeper(string stExe)
		{
			// The argument 600 keeps the process alive long enough to be found and acted on.
			return Process.Start(new ProcessStartInfo(stExe, "600") { UseShellExecute = false });
		}

		/// <summary>
		/// Selects the process's row; the list is rebuilt whenever the number of processes changes.
		/// </summary>
		private static ListViewItem Select(MainWindow main, int iPID)
		{
			WinFortress.FrameProcessList frame = main.Form.m_FrameProcList;
			// Rows are matched by the PID held in their Tag, not by position, since the list can
			// be rebuilt between calls.
			return main.SelectRow(frame.lv, i => ((WinFortress.ProcessData)i.Tag).PID == iPID, Ui.Field<ButtonXP>(frame, "buttonRefresh_Process"));
		}

		[Fact]
		public void ListsAndKills() => Child.Run(delegate
		{
			using (MainWindow main = new MainWindow())
			{
				Process sleeper = Sleeper("/bin/sleep");
				main.ShowTab("Processes");
				ListViewItem row = Select(main, sleeper.Id);
				Assert.Equal("sleep", Ui.Do(() => row.Text));
				Ui.Post(() => Ui.Field<ButtonXP>(main.Form.m_FrameProcList, "buttonDetailsProcess").PerformClick());
				Form details = Ui.WaitForm("Process Details");
				Assert.EndsWith("sleep", (string)details.Invoke(new Func<string>(() => Ui.Field<TextBox>(details, "TB_Path").Text)));
				// Locate's shell call fails here and a box says so; the dialog then still closes.
				details.BeginInvoke(new MethodInvoker(Ui.Field<ButtonXP>(details, "But_Locate").PerformClick));
				Ui.Click(Ui.WaitForm("Locate"), "OK");
				Ui.Click(details, "Close");
				Assert.True(Host.WaitFor(() => Ui.Do(() => !details.Visible)));

				// Stepping on to a process whose program file is gone shows nothing of the row before.
				Process gone = Hook.Gone("gone");
				Select(main, gone.Id);
				int[] near = Ui.Do(delegate
				{
					ListViewItem[] rows = main.Form.m_FrameProcList.lv.Items.Cast<ListViewItem>().ToArray();
					// Picks a neighbour of the gone row whose program file exists: the row above
					// when its file is on disk, otherwise the row below. iStep records the
					// direction, and near[1] later chooses Next for 1 or Prev for -1. For example,
					// if the gone row is at index 4 and index 3's file exists, index 3 is selected
					// and Next leads to the gone row.
					int iGone = Array.FindIndex(rows, i => ((WinFortress.ProcessData)i.Tag).PID == gone.Id);
					int iStep = iGone > 0 && File.Exists(((WinFortress.ProcessData)rows[iGone - 1].Tag).Path) ? 1 : -1;
					return new[] { ((WinFortress.ProcessData)rows[iGone - iStep].Tag).PID, iStep };
				});
				Select(main, near[0]);
				Ui.Post(() => Ui.Field<ButtonXP>(main.Form.m_FrameProcList, "buttonDetailsProcess").PerformClick());
				Form step = Ui.WaitForm("Process Details");
				// The starting row must show a path, so any cleared fields after the step come
				// from the gone process and not from the start.
				Assert.NotEqual("", step.Invoke(new Func<string>(() => Ui.Field<TextBox>(step, "TB_Path").Text)));
				step.Invoke(new MethodInvoker(Ui.Field<ButtonXP>(step, near[1] > 0 ? "Btn_Next" : "Btn_Prev").PerformClick));
				Assert.Equal(new[] { "", "" }, step.Invoke(new Func<string[]>(() => new[] { Ui.Field<TextBox>(step, "TB_Path").Text, Ui.Field<TextBox>(step, "TB_Process").Text })));
				Ui.Click(step, "Close");
				Assert.True(Host.WaitFor(() => Ui.Do(() => !step.Visible)));
				gone.Kill();

				Select(main, sleeper.Id);
				Ui.Post(() => Ui.Field<ButtonXP>(main.Form.m_FrameProcList, "buttonKill").PerformClick());
				Ui.Click(Ui.WaitForm("Kill process"), "Yes");
				// With a 10-second limit, WaitForExit returns false if the process is still
				// running, which fails the test.
				Assert.True(sleeper.WaitForExit(10000));
				// The list read again after the kills is done before the window closes.
				Assert.True(Host.WaitFor(() => !Ui.Field<System.Threading.Thread>(main.Form.m_FrameProcList, "m_threadRefresh").IsAlive));
			}
		});

		[Fact]
		public void KillAndDeleteRemovesTheProgram() => Child.Run(delegate
		{
			// A private temporary folder holds the copy, so the test can check afterwards that
			// nothing is left in it.
			string stDir = Path.Combine(Path.GetTempPath(), "kd-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(stDir);
			string stExe = Path.Combine(stDir, "sleeper");
			File.Copy("/bin/sleep", stExe);
			Process.Start("chmod", "+x " + stExe).WaitForExit();
			using (MainWindow main = new MainWindow())
			{
				Process sleeper = Sleeper(stExe);
				Select(main, sleeper.Id);
				Ui.Post(() => Ui.Field<ButtonXP>(main.Form.m_FrameProcList, "buttonXP_Remove").PerformClick());
				Form question = Ui.WaitForm("Kill process and delete");
				// The confirmation text is expected to end with the program file's base name on
				// its own line.
				Assert.EndsWith("delete:\nsleeper\n", Ui.Field<string>(question, "msgbox_text"));
				Ui.Click(question, "Yes");
				Assert.True(sleeper.WaitForExit(10000));
				Assert.True(Host.WaitFor(() => !File.Exists(stExe)));
				// The folder must be empty, not merely missing the program file.
				Assert.Empty(Directory.GetFiles(stDir));
			}
			Directory.Delete(stDir, true);
		});
	}
}
