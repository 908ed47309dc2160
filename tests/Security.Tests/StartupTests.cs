/*
 * Drives the main window's Startup tab by planting registry Run values and startup-folder files,
 * finding their rows through SelectRow, pressing the tab's Disable and Remove buttons, and
 * checking where each entry ends up. The Disable button toggles, so a second press on a disabled
 * row enables it again. A disabled entry is moved under the program's own Startup key or data
 * folder and moved back on enable. Dialogs are opened with Ui.Post and answered with Ui.Click
 * because they are modal.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using WCLPro;
using Xunit;

namespace Security.Tests
{
	public class StartupTests
	{
		private const string m_cstRun = @"SOFTWARE\Microsoft\Windows\CurrentVersion\";
		/// <summary>
		/// Disabled Run values are moved here, under a subkey named for the key they came from.
		/// </summary>
		private const string m_cstDisabled = @"SOFTWARE\Tallatro.com\WinFortress\Startup\";

		/// <summary>
		/// A missing key and a missing value both read as null, which the polls below take to mean
		/// the value was moved or deleted.
		/// </summary>
		private static object Value(string stKey, string stName)
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(stKey);
			return key == null ? null : key.GetValue(stName);
		}

		private static void Press(MainWindow main, string stButton)
		{
			Ui.Do(() => Ui.Field<ButtonXP>(main.Form.m_FrameAutorun, stButton).PerformClick());
		}

		private static bool IsLink(ListViewItem item)
		{
			// Matches by the entry's path, not by the row text, which shows the target's name.
			return ((WinFortress.AutorunData)item.Tag).Path.EndsWith("sleeper.lnk");
		}

		private static ListViewItem Select(MainWindow main, Func<ListViewItem, bool> match)
		{
			return main.SelectRow(main.Form.m_FrameAutorun.lv, match, Ui.Field<ButtonXP>(main.Form.m_FrameAutorun, "btn_refresh"));
		}

		/// <summary>
		/// Mono's registry takes "Run\" and "Run" for two keys, and closing a key object can drop
		/// the key others hold; the test spells each key as the frame does and closes none.
		/// </summary>
		[Fact]
		public void RunValuesListDisableEnableAndDelete() => Child.Run(delegate
		{
			// A random suffix keeps these value names from clashing with entries that other runs
			// may have left.
			string stName = "WFTest" + Guid.NewGuid().ToString("N").Substring(0, 6);
			string stCommand = "/bin/sleep 1000 " + stName;
			Registry.CurrentUser.CreateSubKey(m_cstRun + @"RunOnceEx\").SetValue(stName, stCommand);
			// A second value in the same key, later disabled and then deleted through the Remove
			// button.
			Registry.CurrentUser.CreateSubKey(m_cstRun + @"RunOnceEx\").SetValue(stName + "Del", stCommand);
			using (MainWindow main = new MainWindow())
			{
				main.ShowTab("Startup");
				ListViewItem row = Select(main, i => i.SubItems[1].Text == stName);
				// Column 0 shows the command's program name, column 1 the value name and column 3
				// the state.
				Assert.Equal(new[] { "sleep", stName, "Enabled" }, Ui.Do(() => new[] { row.SubItems[0].Text, row.SubItems[1].Text, row.SubItems[3].Text }));

				// Posted, because the click shows a modal dialog, and a Do call would wait until
				// that dialog closed.
				Ui.Post(() => Ui.Field<ButtonXP>(main.Form.m_FrameAutorun, "btn_Details_Autorun").PerformClick());
				Form details = Ui.WaitForm("Startup Item Details");
				Assert.Equal("/bin/sleep", (string)details.Invoke(new Func<string>(() => Ui.Field<TextBox>(details, "TB_FilePath").Text)));
				// The source reads as the hive, the key path with its trailing backslash, then the
				// value name.
				Assert.Equal(@"HKEY_CURRENT_USER\" + m_cstRun + @"RunOnceEx\" + stName, (string)details.Invoke(new Func<string>(() => Ui.Field<TextBox>(details, "TB_Source").Text)));
				Ui.Click(details, "Close");

				Press(main, "btn_Autorun_Disable");
				// The registry is polled until the value leaves the Run key, and its command must
				// then be found unchanged under the disabled key.
				Assert.True(Host.WaitFor(() => Value(m_cstRun + @"RunOnceEx\", stName) == null));
				Assert.Equal(stCommand, Value(m_cstDisabled + @"RunonceEx\", stName));
				Select(main, i => i.SubItems[1].Text == stName && i.SubItems[3].Text == "Disabled");

				// The same button on a disabled row enables it again, moving the value back.
				Press(main, "btn_Autorun_Disable");
				Assert.True(Host.WaitFor(() => Value(m_cstDisabled + @"RunonceEx\", stName) == null));
				Assert.Equal(stCommand, Value(m_cstRun + @"RunOnceEx\", stName));
				Select(main, i => i.SubItems[1].Text == stName && i.SubItems[3].Text == "Enabled");

				// Disabling a second value of that key keeps the one enabled again.
				Select(main, i => i.SubItems[1].Text == stName + "Del");
				Press(main, "btn_Autorun_Disable");
				Assert.True(Host.WaitFor(() => Value(m_cstRun + @"RunOnceEx\", stName + "Del") == null));
				Assert.Equal(stCommand, Value(m_cstRun + @"RunOnceEx\", stName));

				// With no row selected, the Delete key asks nothing.
				Ui.Post(delegate
				{
					main.Form.m_FrameAutorun.lv.SelectedItems.Clear();
					// The key handler is called directly, with a Delete key event and nothing
					// selected.
					Ui.Call(main.Form.m_FrameAutorun, "LV_Autorun_KeyDown", main.Form.m_FrameAutorun.lv, new KeyEventArgs(Keys.Delete));
				});
				Assert.DoesNotContain(Ui.OpenForms(), f => f.Text == "Delete autorun item");

				Select(main, i => i.SubItems[1].Text == stName + "Del" && i.SubItems[3].Text == "Disabled");
				Ui.Post(() => Ui.Field<ButtonXP>(main.Form.m_FrameAutorun, "btn_Autorun_Remove").PerformClick());
				// Removing a disabled row deletes its backed-up value once the confirmation is
				// answered Yes.
				Ui.Click(Ui.WaitForm("Delete autorun item"), "Yes");
				Assert.True(Host.WaitFor(() => Value(m_cstDisabled + @"RunonceEx\", stName + "Del") == null));
			}
			// By now only stName is left in the Run key, so it is deleted here, which is why the
			// key is opened writable.
			Registry.CurrentUser.OpenSubKey(m_cstRun + @"RunOnceEx\", true).DeleteValue(stName);
		});

		[Fact]
		public void StartupFolderShortcutDisablesEnablesAndDeletes() => Child.Run(delegate
		{
			using (MainWindow main = new MainWindow())
			{
				string stFolder = Path.Combine(Environment.GetEnvironmentVariable("USERPROFILE"), "Start Menu/Programs/Startup");
				string stLink = Path.Combine(stFolder, "sleeper.lnk");
				Ui.Do(() => WinFortressShortcut.Create("/bin/sleep", stLink));
				string stBackup = Path.Combine(Environment.GetEnvironmentVariable("APPDATA"), "Tallatro.com/WinFortress/Startup/sleeper.lnk");
				string stCommon = Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), "Start Menu/Programs/Startup/common1.exe");
				// An executable placed in the all-users startup folder and matched by its path
				// through isCommon.
				File.Copy("/bin/sleep", stCommon);
				Func<ListViewItem, bool> isCommon = i => ((WinFortress.AutorunData)i.Tag).Path.EndsWith("common1.exe");

				main.ShowTab("Startup");
				ListViewItem row = Select(main, IsLink);
				Assert.Equal("sleep", Ui.Do(() => row.Text));
				Assert.Equal("Enabled", Ui.Do(() => row.SubItems[3].Text));

				Press(main, "btn_Autorun_Disable");
				Assert.True(Host.WaitFor(() => File.Exists(stBackup) && !File.Exists(stLink)));
				Select(main, i => IsLink(i) && i.SubItems[3].Text == "Disabled");
				Press(main, "btn_Autorun_Disable");
				Assert.True(Host.WaitFor(() => File.Exists(stLink) && !File.Exists(stBackup)));

				// An all-users file goes back to the all-users folder.
				Select(main, isCommon);
				Press(main, "btn_Autorun_Disable");
				Select(main, i => isCommon(i) && i.SubItems[3].Text == "Disabled");
				Press(main, "btn_Autorun_Disable");
				Assert.True(Host.WaitFor(() => File.Exists(stCommon)));

				Select(main, i => IsLink(i) && i.SubItems[3].Text == "Enabled");
				Ui.Post(() => Ui.Field<ButtonXP>(main.Form.m_FrameAutorun, "btn_Autorun_Remove").PerformClick());
				Ui.Click(Ui.WaitForm("Delete autorun item"), "Yes");
				Assert.True(Host.WaitFor(() => !File.Exists(stLink)));
				// Deleting the shortcut must leave its target program in place.
				Assert.True(File.Exists("/bin/sleep"));
			}
		});
	}

	/// <summary>
	/// The program's own shortcut call, as the shell makes a shortcut.
	/// </summary>
	internal static class WinFortressShortcut
	{
		/// <summary>
		/// Reaches the program's ShortCuts type by name and asserts that its CreateShortcut call
		/// reports success.
		/// </summary>
		public static void Create(string stTarget, string stLink)
		{
			Type shortcuts = typeof(WinFortress.WinFortress).Assembly.GetType("WinFortress.ShortCuts");
			Assert.True((bool)shortcuts.GetMethod("CreateShortcut").Invoke(null, new object[] { stTarget, stLink }));
		}
	}
}
