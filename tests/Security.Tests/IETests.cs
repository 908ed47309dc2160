/*
 * Exercises the IE Plugins tab against real registry entries. An extension key under the Internet
 * Explorer Extensions path and an InprocServer32 key for its CLSID are written first. The test
 * then finds the matching row, checks its columns and the details dialog, and deletes the entry
 * through the confirmation box. It then repeats the delete on an entry removed from the registry
 * after it was listed, expecting a failure box and a list read again without that entry.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using WCLPro;
using Xunit;

namespace Security.Tests
{
	public class IETests
	{
		[Fact]
		public void ExtensionListsShowsAndDeletes() => Child.Run(delegate
		{
			const string stExtensions = @"SOFTWARE\Microsoft\Internet Explorer\Extensions";
			// Fresh GUIDs on each run keep these keys apart from any real extension entries and
			// from one another.
			string stGuid = "{" + Guid.NewGuid() + "}";
			string stClsid = "{" + Guid.NewGuid() + "}";
			RegistryKey ext = Registry.LocalMachine.CreateSubKey(stExtensions + "\\" + stGuid);
			ext.SetValue("ClsidExtension", stClsid);
			ext.SetValue("Exec", "/bin/sleep");
			ext.Flush();
			// Exec and the server's default value both point at /bin/sleep, so the first column is
			// expected to read "sleep" whichever of the two it comes from.
			RegistryKey server = Registry.ClassesRoot.CreateSubKey("CLSID\\" + stClsid + "\\InprocServer32");
			server.SetValue("", "/bin/sleep");
			server.Flush();
			using (MainWindow main = new MainWindow())
			{
				main.ShowTab("IE Plugins");
				WinFortress.FrameIE frame = main.Form.m_FrameIE;
				// Other extensions may be listed too, so the row is matched by the end of its full
				// subkey path; the refresh button is passed to SelectRow along with the match.
				ListViewItem row = main.SelectRow(frame.lv, i => ((WinFortress.IEData)i.Tag).stRegSubKeyFull.EndsWith(stGuid), Ui.Field<ButtonXP>(frame, "Btn_Refresh_IE"));
				Assert.Equal(new[] { "sleep", stClsid, "Extension" }, Ui.Do(() => new[] { row.SubItems[0].Text, row.SubItems[1].Text, row.SubItems[2].Text }));

				Ui.Post(() => Ui.Field<ButtonXP>(frame, "btn_Details_IE").PerformClick());
				Form details = Ui.WaitForm("Internet Explorer Plugin Details");
				Assert.EndsWith(stGuid, (string)details.Invoke(new Func<string>(() => Ui.Field<TextBox>(details, "TB_KeyPath").Text)));
				Ui.Click(details, "Close");

				Ui.Post(() => Ui.Field<ButtonXP>(frame, "btn_Delete_IEPlug").PerformClick());
				Ui.Click(Ui.WaitForm("Delete IE Plug-in"), "Yes");
				// The delete is checked in two places: the registry key must be gone, and no row
				// may still end with its GUID.
				Assert.True(Host.WaitFor(() => Registry.LocalMachine.OpenSubKey(stExtensions + "\\" + stGuid) == null));
				Assert.True(Host.WaitFor(() => Ui.Do(() => frame.lv.Items.Cast<ListViewItem>().All(i => !((WinFortress.IEData)i.Tag).stRegSubKeyFull.EndsWith(stGuid)))));

				// An entry removed meanwhile by another program: the failure is shown.
				string stGone = "{" + Guid.NewGuid() + "}";
				Registry.LocalMachine.CreateSubKey(stExtensions + "\\" + stGone).SetValue("Exec", "/bin/sleep");
				main.SelectRow(frame.lv, i => ((WinFortress.IEData)i.Tag).stRegSubKeyFull.EndsWith(stGone), Ui.Field<ButtonXP>(frame, "Btn_Refresh_IE"));
				// The key is removed after its row is selected but before Delete is clicked, so
				// the program's own delete finds nothing there.
				Registry.LocalMachine.DeleteSubKeyTree(stExtensions + "\\" + stGone);
				Ui.Post(() => Ui.Field<ButtonXP>(frame, "btn_Delete_IEPlug").PerformClick());
				Ui.Click(Ui.WaitForm("Delete IE Plug-in"), "Yes");
				Ui.Click(Ui.WaitForm("Can't delete IE Plug-in"), "OK");
				// The list is read again without it.
				Assert.True(Host.WaitFor(() => Ui.Do(() => frame.lv.Items.Cast<ListViewItem>().All(i => !((WinFortress.IEData)i.Tag).stRegSubKeyFull.EndsWith(stGone)))
					&& !Ui.Field<System.Threading.Thread>(frame, "m_threadIEList").IsAlive));
			}
			// DeleteSubKeyTree with one argument throws when the key is missing, so this also
			// expects the plugin delete to have left the CLSID key in place.
			Registry.ClassesRoot.DeleteSubKeyTree("CLSID\\" + stClsid);
		});
	}
}
