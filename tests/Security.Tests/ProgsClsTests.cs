/*
 * Checks that each mail entry under the "All Programs" menu built by ProgsClass.Init writes one
 * message file to the outbox folder of the test directory, with the expected recipient, subject
 * and body. Each of the four cases is clicked in turn, and the newest file is checked after each
 * click.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ProgsCls;
using Xunit;

namespace Security.Tests
{
	public class ProgsClsTests
	{
		[Fact]
		public void MenuMailsGoThroughMapi()
		{
			using (StandInDir dir = new StandInDir())
			{
				string stOutbox = Path.Combine(dir.Path, "outbox");
				// The subject is expected to carry this process's main window title and the
				// version given to Init.
				string stTitle = System.Diagnostics.Process.GetCurrentProcess().MainWindowTitle;
				// The Bug case expects the first /proc/meminfo value, given in kB, divided by 1024
				// in whole numbers; for example, 8000000 kB reads as "Total Mem: 7812Mb".
				var cases = new[]
				{
					new { Item = "Send an Advice", To = "\"advice, tallatro.com\" <advice@tallatro.com>", Subject = "Advice", Body = "Please write advice here:" },
					new { Item = "Customer Feedback", To = "\"Feedback, tallatro.com\" <support@tallatro.com>", Subject = "Feedback", Body = "Please write feedback, filling in the following sections:" },
					new { Item = "Technical Support", To = "\"support, tallatro.com\" <support@tallatro.com>", Subject = "Support", Body = "Please write message here:" },
					new { Item = "Report a Bug", To = "\"bug, tallatro.com\" <support@tallatro.com>", Subject = "Bug", Body = "Total Mem: " + (long.Parse(File.ReadAllLines("/proc/meminfo")[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) / 1024) + "Mb" },
				};
				Ui.Do(delegate
				{
					MainMenu menu = new MainMenu();
					new ProgsClass().Init(menu, "2.5");
					MenuItem programs = menu.MenuItems.Cast<MenuItem>().First(m => m.Text == "&All Programs");
					foreach (var mail in cases)
					{
						programs.MenuItems.Cast<MenuItem>().First(m => m.Text.Replace("&", "") == mail.Item).PerformClick();
						// Files are ordered by name, and the last one is taken as the mail the
						// click just wrote.
						string stEml = File.ReadAllText(Directory.GetFiles(stOutbox).OrderBy(f => f).Last());
						Assert.Contains("To: " + mail.To + "\r\n", stEml);
						Assert.Contains("Subject: " + mail.Subject + ", " + stTitle + ", 2.5\r\n", stEml);
						Assert.Contains(mail.Body, stEml);
						// Exactly one "To: " line must appear, so the recipient header is not
						// written twice.
						Assert.Single(stEml.Split('\n').Where(l => l.StartsWith("To: ")));
					}
				});
				// Four clicks must leave exactly four files in the outbox.
				Assert.Equal(4, Directory.GetFiles(stOutbox).Length);
			}
		}
	}
}
