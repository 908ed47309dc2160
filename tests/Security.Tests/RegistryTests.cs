/*
 * Tests the Registry tab's handling of hooked registry requests from helper processes. Keys
 * outside protection are allowed and listed. Startup keys raise a Registry Alert, whose Allow or
 * Deny decides the result. An Allow with the program cache box ticked answers later requests
 * without asking. The second test has the editors change what is protected: it clears startup
 * protection, adds a custom key and unchecks the exe file association, checking each change by a
 * request made before and after it.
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
	public class RegistryTests
	{
		private static bool NoAlert()
		{
			// Only registry alerts count here; no file alerts are expected in this tab.
			return Ui.OpenForms().All(f => !(f is WinFortress.RegistryAlert));
		}

		private static string Status(MainWindow main)
		{
			// The registry status-bar text holds the request counts compared further down.
			return Ui.Do(() => main.Form.tsslRegistry.Text);
		}

		[Fact]
		public void RequestsAreLoggedAskedAnsweredAndCached() => Child.Run(delegate
		{
			using (MainWindow main = new MainWindow())
			{
				main.ShowTab("Registry");
				Process requester = Hook.Requester("regclient");
				try
				{
					Assert.Equal("allowed", Hook.Reg(requester.Id, @"HKEY_CURRENT_USER\SOFTWARE\WFTest\outside").Result);
					ListView lv = Ui.Field<ListView>(main.Form.m_FrameRegistry, "listViewRegistry");
					// The row is awaited rather than read at once; columns 0, 2 and 3 are expected
					// to hold the program name, the verdict and the key.
					Assert.True(Host.WaitFor(() => Ui.Do(() => lv.Items.Cast<ListViewItem>().Any(i =>
						i.SubItems[0].Text == "regclient" && i.SubItems[2].Text == "allowed" && i.SubItems[3].Text == @"HKEY_CURRENT_USER\SOFTWARE\WFTest\outside"))));

					// The request is left pending while the alert is shown, and its result is read
					// only after Deny has been clicked.
					var denied = Hook.Reg(requester.Id, Hook.RunKey + @"\wf1");
					Form alert = Ui.WaitForm("Registry Alert");
					Assert.Equal(Hook.RunKey + @"\wf1", alert.Invoke(new Func<string>(() => Ui.Field<TextBox>(alert, "TB_KeyPath").Text)));
					Assert.EndsWith("/regclient", (string)alert.Invoke(new Func<string>(() => Ui.Field<TextBox>(alert, "TB_FilePath").Text)));
					Ui.Click(alert, "Deny");
					Assert.Equal("denied", denied.Result);
					Assert.True(Host.WaitFor(NoAlert));

					var allowed = Hook.Reg(requester.Id, Hook.RunKey + @"\wf2");
					alert = Ui.WaitForm("Registry Alert");
					// Ticking the cache box before Allow is what lets the wf3 request below pass
					// with no alert.
					alert.Invoke(new MethodInvoker(() => Ui.Field<CheckBox>(alert, "cbAddToCacheProgram").Checked = true));
					Ui.Click(alert, "Allow");
					Assert.Equal("allowed", allowed.Result);

					Assert.True(Host.WaitFor(NoAlert));
					Assert.Equal("allowed", Hook.Reg(requester.Id, Hook.RunKey + @"\wf3").Result);
					Assert.True(NoAlert());
					// Four requests have been made so far: outside, wf1, wf2 and wf3, of which
					// three were allowed and one denied, and the expected text is 4/3/1.
					Assert.True(Host.WaitFor(() => Status(main) == "Registry: 4/3/1"), Status(main));

					// A program whose file is gone since it started is asked about all the same.
					Process gone = Hook.Gone("reggone");
					var goneAsked = Hook.Reg(gone.Id, Hook.RunKey + @"\wf5");
					Ui.Click(Ui.WaitForm("Registry Alert"), "Deny");
					Assert.Equal("denied", goneAsked.Result);
					Assert.True(Host.WaitFor(NoAlert), string.Join("|", Ui.OpenForms().Select(f => f.Text + f.Visible)));
					gone.Kill();

					// The log file must hold both the denied and the allowed key until Clear,
					// which is expected to empty both the list and the file.
					string stLog = File.ReadAllText(Host.Out("Logs/RegistryLog.html"));
					Assert.Contains(Hook.RunKey + @"\wf1", stLog);
					Assert.Contains(@"HKEY_CURRENT_USER\SOFTWARE\WFTest\outside", stLog);
					Ui.Do(() => Ui.Field<ButtonXP>(main.Form.m_FrameRegistry, "buttonXP_LogClear").PerformClick());
					Assert.Empty(Ui.Do(() => lv.Items.Cast<ListViewItem>().ToArray()));
					Assert.DoesNotContain("wf1", File.ReadAllText(Host.Out("Logs/RegistryLog.html")));
				}
				finally
				{
					requester.Kill();
				}

				// A request from a process that is gone is answered without asking.
				requester.WaitForExit();
				// The requester has been killed and waited for, so its PID no longer names a
				// running process, and the request must be denied with no alert.
				Assert.Equal("denied", Hook.Reg(requester.Id, Hook.RunKey + @"\wf4").Result);
				Assert.True(NoAlert());
			}
		});

		[Fact]
		public void TheEditorsChangeWhatIsProtected() => Child.Run(delegate
		{
			using (MainWindow main = new MainWindow())
			{
				main.ShowTab("Registry");
				WinFortress.FrameRegistry frame = main.Form.m_FrameRegistry;
				Process requester = Hook.Requester("regeditor");
				try
				{
					// Startup keys: protected, then not once the box is cleared.
					var asked = Hook.Reg(requester.Id, Hook.RunKey + @"\e1");
					// While startup protection is on, a write under the Run key raises an alert
					// and is denied here.
					Ui.Click(Ui.WaitForm("Registry Alert"), "Deny");
					Assert.Equal("denied", asked.Result);
					Assert.True(Host.WaitFor(NoAlert));
					// Clearing the checkbox must take effect at once: the next Run key request
					// passes, and the config's bProtectStartup reads false.
					Ui.Do(() => Ui.Field<CheckBox>(frame, "tcbStartupEntries").Checked = false);
					Assert.Equal("allowed", Hook.Reg(requester.Id, Hook.RunKey + @"\e2").Result);
					Assert.False(main.Form.Config.Reg.bProtectStartup);

					// Custom keys: a key added in the editor is protected.
					Assert.Equal("allowed", Hook.Reg(requester.Id, @"HKEY_CURRENT_USER\SOFTWARE\WFCustom\c1").Result);
					// The WFCustom key was allowed just before it was added, so the later denial
					// shows that the editor's change took effect.
					Ui.Post(() => Ui.Field<ButtonXP>(frame, "buttonXPCustomEntries").PerformClick());
					Form custom = Ui.WaitForm("Custom Entries");
					custom.Invoke(new MethodInvoker(delegate
					{
						Ui.Field<TextBox>(custom, "TBRegistryKey").Text = @"HKEY_CURRENT_USER\SOFTWARE\WFCustom\";
						Ui.Field<ButtonXP>(custom, "btnRegistryAddKey").PerformClick();
					}));
					Ui.Click(custom, "Ok");
					asked = Hook.Reg(requester.Id, @"HKEY_CURRENT_USER\SOFTWARE\WFCustom\c2");
					Ui.Click(Ui.WaitForm("Registry Alert"), "Deny");
					Assert.Equal("denied", asked.Result);
					Assert.True(Host.WaitFor(NoAlert));

					// File associations: ".exe" is protected until it is unchecked.
					asked = Hook.Reg(requester.Id, @"HKEY_CLASSES_ROOT\.exe\shell");
					Ui.Click(Ui.WaitForm("Registry Alert"), "Deny");
					Assert.Equal("denied", asked.Result);
					Assert.True(Host.WaitFor(NoAlert));
					Ui.Post(() => Ui.Field<ButtonXP>(frame, "buttonXPAssociations").PerformClick());
					Form associations = Ui.WaitForm("File Associations");
					associations.Invoke(new MethodInvoker(delegate
					{
						ListView list = Ui.Field<ListView>(associations, "listViewRegistryFilter");
						// Unchecking the "exe" row and pressing Ok is expected to lift protection
						// from HKEY_CLASSES_ROOT\.exe, so the same request is then allowed.
						list.Items.Cast<ListViewItem>().First(i => i.Text == "exe").Checked = false;
					}));
					Ui.Click(associations, "Ok");
					Assert.Equal("allowed", Hook.Reg(requester.Id, @"HKEY_CLASSES_ROOT\.exe\shell").Result);
				}
				finally
				{
					requester.Kill();
				}
			}
		});
	}
}
