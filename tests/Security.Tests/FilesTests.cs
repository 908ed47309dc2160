/*
 * Runs in a child process and drives the Files tab of the main window with write requests from a
 * copy of /bin/sleep, sent through hookclient. Each request is a task whose result is the verdict;
 * a request that raises a File Alert completes only after the alert is answered, so the test
 * clicks first and reads Result after. It then checks that the program cache, edited in the File
 * Cache dialog, decides later requests without an alert, and that a cancelled edit keeps the saved
 * one.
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
	public class FilesTests
	{
		/// <summary>
		/// Polled through Host.WaitFor after each answer, so the next request does not find the
		/// previous alert still open.
		/// </summary>
		private static bool NoAlert()
		{
			return Ui.OpenForms().All(f => !(f is WinFortress.FileAlert));
		}

		[Fact]
		public void WritesAreAskedAnsweredAndDecidedByTheEditedCache() => Child.Run(delegate
		{
			using (MainWindow main = new MainWindow())
			{
				main.ShowTab("Files");
				WinFortress.FrameFiles frame = main.Form.m_FrameFiles;
				Process requester = Hook.Requester("fileclient");
				string stTemp = Environment.GetEnvironmentVariable("TEMP");
				try
				{
					Assert.Equal("allowed", Hook.File(requester.Id, Path.Combine(stTemp, "notes.txt")).Result);
					ListView lv = Ui.Field<ListView>(frame, "listViewFiles");
					string stNotes = Path.Combine(stTemp, "notes.txt");
					// Column 2 of a row holds the verdict and column 3 the full path.
					Assert.True(Host.WaitFor(() => Ui.Do(() => lv.Items.Cast<ListViewItem>().Any(i => i.SubItems[2].Text == "allowed" && i.SubItems[3].Text == stNotes))));

					var denied = Hook.File(requester.Id, Path.Combine(stTemp, "setup.exe"));
					Form alert = Ui.WaitForm("File Alert");
					Assert.Equal(Path.Combine(stTemp, "setup.exe"), alert.Invoke(new Func<string>(() => Ui.Field<TextBox>(alert, "TB_CreatePath").Text)));
					Ui.Click(alert, "Deny");
					Assert.Equal("denied", denied.Result);
					Assert.True(Host.WaitFor(NoAlert));

					var allowed = Hook.File(requester.Id, Path.Combine(stTemp, "tool.dll"));
					alert = Ui.WaitForm("File Alert");
					// Set on the alert's own thread; this adds the program to the cache, so
					// other.exe below is allowed with no alert to answer.
					alert.Invoke(new MethodInvoker(() => Ui.Field<CheckBox>(alert, "cbAddToCacheProgram").Checked = true));
					Ui.Click(alert, "Allow");
					Assert.Equal("allowed", allowed.Result);
					Assert.True(Host.WaitFor(NoAlert));
					Assert.Equal("allowed", Hook.File(requester.Id, Path.Combine(stTemp, "other.exe")).Result);
					// Four requests so far (notes, setup, tool, other), three allowed and one
					// denied, give "Files: 4/3/1".
					Assert.True(Host.WaitFor(() => Ui.Do(() => main.Form.tsslFiles.Text) == "Files: 4/3/1"), Ui.Do(() => main.Form.tsslFiles.Text));

					// A program whose file is gone since it started is asked about all the same.
					Process gone = Hook.Gone("filegone");
					var goneAsked = Hook.File(gone.Id, Path.Combine(stTemp, "gone.exe"));
					Ui.Click(Ui.WaitForm("File Alert"), "Deny");
					Assert.Equal("denied", goneAsked.Result);
					Assert.True(Host.WaitFor(NoAlert));
					gone.Kill();

					// The cache dialog lists the program; its toggle denies it from then on.
					Ui.Post(() => Ui.Field<ButtonXP>(frame, "buttonXP_CachView").PerformClick());
					Form cache = Ui.WaitForm("File Cache");
					cache.Invoke(new MethodInvoker(delegate
					{
						ListViewPro programs = Ui.Field<ListViewPro>(cache, "listViewProCacheProgram");
						// Only the requester is listed: the gone program was denied without the
						// cache box checked.
						Assert.Equal(1, programs.Items.Count);
						ButtonXP access = (ButtonXP)programs.GetEmbeddedControl(1, 0);
						Assert.Equal("Allowed", access.Text);
						access.PerformClick();
						Assert.Equal("Denied", access.Text);
					}));
					Ui.Click(cache, "Save");
					// Result is read with no alert answered, so the saved Denied entry must decide
					// it; NoAlert confirms that nothing was asked.
					Assert.Equal("denied", Hook.File(requester.Id, Path.Combine(stTemp, "last.exe")).Result);
					Assert.True(NoAlert());

					// A toggle that is cancelled is taken back.
					Ui.Post(() => Ui.Field<ButtonXP>(frame, "buttonXP_CachView").PerformClick());
					cache = Ui.WaitForm("File Cache");
					cache.Invoke(new MethodInvoker(() => ((ButtonXP)Ui.Field<ListViewPro>(cache, "listViewProCacheProgram").GetEmbeddedControl(1, 0)).PerformClick()));
					Ui.Click(cache, "Cancel");
					Assert.Equal("denied", Hook.File(requester.Id, Path.Combine(stTemp, "again.exe")).Result);
					Assert.True(NoAlert());
					Assert.Contains("last.exe", File.ReadAllText(Host.Out("Logs/FileLog.html")));
				}
				finally
				{
					// The requester sleeps for 600 seconds, so it is ended here even when an
					// assertion fails.
					requester.Kill();
				}
			}
		});
	}
}
