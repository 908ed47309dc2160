using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
	/// <summary>
	/// The Help menu that OnlineSupport builds in the main window, with the maker's site
	/// stand-in reached through http_proxy. OnlineSupport shows its progress window and results
	/// on a thread of their own; Mono's GDI+ is not safe to use from two threads at once, so the
	/// main window is hidden and its process list (which rebuilds whenever a process starts or
	/// ends, as the site does) holds still meanwhile.
	/// </summary>
	public class OnlineSupportTests
	{
		private static int s_iPort;

		/// <summary>
		/// The site on one port for the whole process: the proxy setting is read once.
		/// </summary>
		private static Process Site(string stVersion)
		{
			if (s_iPort == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				s_iPort = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + s_iPort + "/");
			}
			int iPort = s_iPort;
			Process site = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} {2}", Host.Out("website.exe"), iPort, stVersion)) { UseShellExecute = false, RedirectStandardOutput = true });
			site.StandardOutput.ReadLine();
			return site;
		}

		private static void Menu(MainWindow main, string stItem)
		{
			Ui.Post(delegate
			{
				main.Form.Hide();
				Ui.Field<Timer>(main.Form.m_FrameProcList, "timerStatus").Stop();
				ToolStripMenuItem help = main.Form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "&Help");
				help.DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text.Replace("&", "") == stItem).PerformClick();
			});
		}

		/// <summary>
		/// Answers the result box and waits until the sending thread's windows are gone.
		/// </summary>
		private static void Answer(Form box)
		{
			Ui.Click(box, "OK");
			Assert.True(Host.WaitFor(() => Ui.OpenForms().All(f => f.GetType().Name != "MessageBoxForm" && !(f is ObveVik.FormSending))));
		}

		/// <summary>
		/// The message box that shows, by its text (Mono's message box draws it itself).
		/// </summary>
		private static string Message(out Form box)
		{
			Form found = null;
			Assert.True(Host.WaitFor(() => (found = Ui.OpenForms().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible)) != null));
			box = found;
			return string.Join(" ", found.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
				.Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(found)));
		}

		private static Form Compose(MainWindow main, string stItem, string stFrom, string stMessage)
		{
			Menu(main, stItem);
			Form mail = Ui.WaitForm("Send Message");
			Assert.True((bool)mail.Invoke(new Func<bool>(() => mail.ClientRectangle.Contains(Ui.Field<Button>(mail, "btnSend").Bounds))));
			mail.Invoke(new MethodInvoker(delegate
			{
				Ui.Field<TextBox>(mail, "tbFrom").Text = stFrom;
				if (stMessage != null)
					Ui.Field<TextBox>(mail, "tbMessage").Text = stMessage;
			}));
			return mail;
		}

		[Fact]
		public void MailEntriesPostTheirMessageToTheSite() => Child.Run(delegate
		{
			using (MainWindow main = new MainWindow())
			{
				Process site = Site("1.0");
				try
				{
					string stMailDir = Path.Combine(main.Dir.Path, "website/mail");
					string stVersion = FileVersionInfo.GetVersionInfo(Host.Out("Security.Tests.exe")).FileMajorPart + "." + FileVersionInfo.GetVersionInfo(Host.Out("Security.Tests.exe")).FileMinorPart;
					string[] items = { "Suggest Features", "Customer Feedback", "Technical Support", "Report a Bug" };
					string[] subjects = { "Suggest Features", "Feedback", "Support", "Bug" };
					for (int i = 0; i < items.Length; i++)
					{
						Form mail = Compose(main, items[i], "user@example.org", i < 2 ? "Hello <world> " + i + " a&b=c+d 100%" : null);
						string stBody = (string)mail.Invoke(new Func<string>(() => Ui.Field<TextBox>(mail, "tbMessage").Text));
						Ui.Click(mail, "Send");
						Form box;
						Assert.Contains("Message has been sent successfully", Message(out box));
						Answer(box);

						string stKept = File.ReadAllText(Directory.GetFiles(stMailDir).OrderBy(f => f).Last());
						Assert.Contains("from: user@example.org\n", stKept);
						Assert.Contains("to: support@tallatro.com\n", stKept);
						Assert.Contains("subject: " + subjects[i] + ", ", stKept);
						Assert.Contains(" (" + stVersion + ")\n", stKept);
						Assert.Contains("message: " + stBody.Replace("\r\n", "\n").Split('\n')[0], stKept);
						if (i < 2)
							Assert.Contains("message: " + stBody + "\n", stKept);
						if (i == 0)
							Assert.Contains("&message=Hello+%3Cworld%3E+0", stKept);
					}
					Assert.Contains("Total Mem: " + (long.Parse(File.ReadAllLines("/proc/meminfo")[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) / 1024) + "Mb", File.ReadAllText(Directory.GetFiles(stMailDir).OrderBy(f => f).Last()));

					// The report of an unhandled exception, as Main hands it over.
					Ui.Post(() => ObveVik.OnlineSupport.ExceptionReport(new InvalidOperationException("boom")));
					Form report = Ui.WaitForm("Send Message");
					Ui.Click(report, "Send");
					Form sent;
					Assert.Contains("Message has been sent successfully", Message(out sent));
					Answer(sent);
					string stReport = File.ReadAllText(Directory.GetFiles(stMailDir).OrderBy(f => f).Last());
					Assert.Contains("subject: Bug - boom, ", stReport);
					Assert.Contains("Exception Type:  System.InvalidOperationException", stReport);
				}
				finally
				{
					site.Kill();
				}

				// Nothing answers: the message is not sent.
				site.WaitForExit();
				Form unsent = Compose(main, "Technical Support", "user@example.org", "again");
				Ui.Click(unsent, "Send");
				Form failed;
				Assert.Contains("Message was not sent", Message(out failed));
				Answer(failed);
			}
		});

		[Fact]
		public void UpdateCheckTellsAHigherVersionNotTheSameAndSavesTheInterval() => Child.Run(delegate
		{
			string stKey = @"Software\Tallatro.com\" + FileVersionInfo.GetVersionInfo(Host.Out("Security.Tests.exe")).ProductName + @"\CheckUpdates\";
			// An interval chosen before (monthly), and no check made yet with this version.
			Registry.CurrentUser.DeleteSubKeyTree(stKey, false);
			Registry.CurrentUser.CreateSubKey(stKey).SetValue("interval", 2, RegistryValueKind.DWord);
			using (MainWindow main = new MainWindow())
			{
				// The tests' own version is 2.9 (Security.Tests.csproj): 2.10 is a newer one, found by
				// the check the program makes by itself 30 seconds after it starts.
				FileVersionInfo installed = FileVersionInfo.GetVersionInfo(Host.Out("Security.Tests.exe"));
				foreach (string stVersion in new[] { "2.10", "99.0", installed.FileMajorPart + "." + installed.FileMinorPart })
				{
					Process site = Site(stVersion);
					try
					{
						if (stVersion != "2.10")
							Menu(main, "Check for Updates");
						Form check = Ui.WaitForm("Check for Updates", 60000);
						Label status = (Label)check.Invoke(new Func<Label>(() => Ui.Field<Label>(check, "lblStatus")));
						Assert.True(Host.WaitFor(() => !((string)check.Invoke(new Func<string>(() => status.Text))).StartsWith("Checking")));
						string stStatus = (string)check.Invoke(new Func<string>(() => status.Text));
						if (stVersion == "2.10")
						{
							Assert.StartsWith("A new version 2.10 is available", stStatus);
							Assert.Equal(2, check.Invoke(new Func<int>(() => Ui.Field<ComboBox>(check, "cbInterval").SelectedIndex)));
						}
						else if (stVersion == "99.0")
						{
							Assert.StartsWith("A new version 99.0 is available", stStatus);
							check.Invoke(new MethodInvoker(() => Ui.Field<ComboBox>(check, "cbInterval").SelectedIndex = 0));
						}
						else
							Assert.StartsWith("You have the latest version", stStatus);
						Ui.Click(check, "OK");
						Assert.True(Host.WaitFor(() => Ui.Do(() => !check.Visible)));
						Assert.True(Host.WaitFor(() => Registry.CurrentUser.OpenSubKey(stKey).GetValue("lastcheck") != null));
						Assert.Equal(stVersion == "2.10" ? 2 : 0, Registry.CurrentUser.OpenSubKey(stKey).GetValue("interval"));
					}
					finally
					{
						site.Kill();
						site.WaitForExit();
					}
				}
			}
		});
	}
}
