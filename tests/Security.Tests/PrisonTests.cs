/*
 * Drives the Prison tab. A copy of /bin/sleep is added as a jailed program, and requests from its
 * running process are checked against the tab's registry and folder lists. Each request is decided
 * without any alert window and recorded in that program's own HTML logs. The test then removes one
 * registry entry and checks that the rest still match. It shows that the registry-logging checkbox
 * follows the selected program and removes the program together with its data folder. Before the
 * window opens, a folder with no listed program is planted under Data/Prison to check that startup
 * clears it.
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
	public class PrisonTests
	{
		/// <summary>
		/// Only the item texts are read, since those are what the list assertions compare.
		/// </summary>
		private static string[] Texts(ListView lv)
		{
			return Ui.Do(() => lv.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
		}

		/// <summary>
		/// Jailed requests are expected to be decided from the lists alone, so neither a registry
		/// nor a file alert may be open.
		/// </summary>
		private static bool NoAlert()
		{
			return Ui.OpenForms().All(f => !(f is WinFortress.RegistryAlert) && !(f is WinFortress.FileAlert));
		}

		[Fact]
		public void PrisonersAreDecidedByTheirOwnListsAndLogged() => Child.Run(delegate
		{
			using (MainWindow main = new MainWindow(dir => Directory.CreateDirectory(Host.Out("Data/Prison/ghost"))))
			{
				Assert.True(Host.WaitFor(() => !Directory.Exists(Host.Out("Data/Prison/ghost"))), "a folder no listed program uses is removed");
				main.ShowTab("Prison");
				WinFortress.FramePrison frame = main.Form.m_FramePrison;
				string stTemp = Environment.GetEnvironmentVariable("TEMP");
				string stExe = Path.Combine(stTemp, "jailed.exe");
				// The copy's name, "jailed", becomes both its row text and the name of its folder
				// and logs under Data/Prison.
				File.Copy("/bin/sleep", stExe);
				Process.Start("chmod", "+x " + stExe).WaitForExit();
				// Added as the Add button hands over the path its file dialog gives.
				Ui.Do(delegate
				{
					Ui.Call(frame, "AddFileToPrison", stExe);
					// UpdatePrison follows the add so the program, registry and folder lists show
					// the new entry before they are read.
					Ui.Call(frame, "UpdatePrison");
				});
				ListView keys = Ui.Field<ListView>(frame, "listViewRegistry");
				Assert.Equal(new[] { "jailed" }, Texts(Ui.Field<ListView>(frame, "listViewProgram")));
				// These three registry roots and the APPDATA folder are what a newly added program
				// is expected to get.
				Assert.Equal(new[] { @"HKEY_CURRENT_USER\Software\", @"HKEY_LOCAL_MACHINE\SYSTEM\", @"HKEY_LOCAL_MACHINE\Software\" }, Texts(keys));
				string stAppData = Environment.GetEnvironmentVariable("APPDATA");
				Assert.Contains(stAppData, Texts(Ui.Field<ListView>(frame, "listViewDirs")));

				Process jailed = Process.Start(new ProcessStartInfo(stExe, "600") { UseShellExecute = false });
				try
				{
					Assert.Equal("allowed", Hook.Reg(jailed.Id, @"HKEY_CURRENT_USER\Software\WFJail\k").Result);
					Assert.Equal("denied", Hook.Reg(jailed.Id, @"HKEY_CLASSES_ROOT\.jail\k").Result);
					Assert.Equal("allowed", Hook.File(jailed.Id, Path.Combine(stAppData, "data.exe")).Result);
					Assert.Equal("denied", Hook.File(jailed.Id, "/var/tmp/outside.exe").Result);
					// A sibling folder whose name merely starts with the APPDATA path is refused,
					// so a plain text prefix is not enough to match a listed folder.
					Assert.Equal("denied", Hook.File(jailed.Id, stAppData + "X/beside.exe").Result);
					Assert.True(NoAlert());
					string stRegLog = File.ReadAllText(Host.Out("Data/Prison/jailed/jailed_RegistryLog.html"));
					Assert.Contains(@"HKEY_CURRENT_USER\Software\WFJail\k", stRegLog);
					Assert.Contains(@"HKEY_CLASSES_ROOT\.jail\k", stRegLog);
					Assert.Contains("denied", stRegLog);
					string stFileLog = File.ReadAllText(Host.Out("Data/Prison/jailed/jailed_FileLog.html"));
					Assert.Contains("data.exe", stFileLog);
					Assert.Contains("outside.exe", stFileLog);

					// Removing an entry keeps the others found.
					Ui.Do(delegate
					{
						// Only the first entry, HKEY_CURRENT_USER\Software\, is selected before
						// Remove, so the checks below expect that root alone to turn denied while
						// both HKEY_LOCAL_MACHINE roots stay allowed.
						keys.SelectedItems.Clear();
						keys.Items[0].Selected = true;
						Ui.Field<ButtonXP>(frame, "btnRegistryRemoveKey").PerformClick();
					});
					Assert.Equal("allowed", Hook.Reg(jailed.Id, @"HKEY_LOCAL_MACHINE\Software\WFJail").Result);
					Assert.Equal("allowed", Hook.Reg(jailed.Id, @"HKEY_LOCAL_MACHINE\SYSTEM\WFJail").Result);
					Assert.Equal("denied", Hook.Reg(jailed.Id, @"HKEY_CURRENT_USER\Software\WFJail\k").Result);
				}
				finally
				{
					jailed.Kill();
				}

				// Each program shows and keeps its own logging choice.
				CheckBox logRegistry = Ui.Field<CheckBox>(frame, "cbLogToFileRegistry");
				// Logging is switched off for "jailed" first, so a second program that shows it on
				// proves the setting is kept per program.
				Ui.Do(() => logRegistry.Checked = false);
				Ui.Do(delegate
				{
					// Dropping a path that differs only in its file name adds a second program,
					// "other".
					DataObject data = new DataObject(DataFormats.FileDrop, new[] { stExe.Replace("jailed", "other") });
					Ui.Call(frame, "listViewProgram_DragDrop", Ui.Field<ListView>(frame, "listViewProgram"), new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
				});
				Assert.True(Ui.Do(() => logRegistry.Checked));
				Ui.Do(delegate
				{
					ListView programs = Ui.Field<ListView>(frame, "listViewProgram");
					programs.SelectedItems.Clear();
					programs.Items.Cast<ListViewItem>().First(i => i.Text == "jailed").Selected = true;
				});
				Assert.False(Ui.Do(() => logRegistry.Checked));

				Ui.Do(delegate
				{
					ListView programs = Ui.Field<ListView>(frame, "listViewProgram");
					// Remove acts on the selection made just above, "jailed", so only "other" is
					// left and jailed's data folder must be deleted with it.
					Ui.Field<ButtonXP>(frame, "buttonProgramRemove").PerformClick();
				});
				Assert.Equal(new[] { "other" }, Texts(Ui.Field<ListView>(frame, "listViewProgram")));
				Assert.False(Directory.Exists(Host.Out("Data/Prison/jailed")));
			}
		});
	}
}
