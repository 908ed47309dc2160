/*
 * Builds a nested menu of program entries, each with Details and Download commands that open a web
 * page for a fixed numeric program ID, plus four commands that compose mail through a MAPI
 * wrapper. Init must run before any click can happen, because it creates the menu and stores the
 * version string used in mail subjects. Every mail command goes through ComposeMail, which reuses
 * the one mapi instance created with the object. Feedback and bug mails first build a sectioned
 * body template, and the bug report also prepends system details read from Environment and WMI.
 */
using System.Windows.Forms;
using System.Diagnostics;
using System;
using System.Management;

namespace ProgsCls
{
	public class ProgsClass
	{
		/// <summary>
		/// One wrapper instance shared by all four mail commands; ComposeMail calls Logoff on it
		/// before and after each use instead of creating a new one per message.
		/// </summary>
		Win32Mapi.Mapi mapi = new Win32Mapi.Mapi();
		/// <summary>
		/// Appended to every mail subject; stays empty if a mail command somehow runs before Init
		/// has stored a version.
		/// </summary>
		private string m_stVersion = String.Empty;

		public ProgsClass()
		{
			// Reset runs once here, so the shared object gets the same call before the first mail
			// that ComposeMail gives it after every send.
			mapi.Reset();
		}

		// Called by your main form to setup the menu items
		public void Init(MainMenu mmenu, string stVersion)
		{
			// Init adds a new "All Programs" item to the given menu on each call, so calling it
			// twice produces two copies of the whole tree.
			m_stVersion = stVersion;

			// All programs
			MenuItem mcoProgs = mmenu.MenuItems.Add("&All Programs");

			// Personal Web Helper
			MenuItem mcoPWH = mcoProgs.MenuItems.Add("&Personal Web Helper");
			// Every product gets a Details and a Download child wired to its own pair of handlers,
			// and both handlers pass the same program ID to the two URL builders; adding a product
			// means one submenu, two handlers and one ID.
			mcoPWH.MenuItems.Add(new MenuItem("&Details", new System.EventHandler(this.onPWHDetails_click)));
			mcoPWH.MenuItems.Add(new MenuItem("&Download", new System.EventHandler(this.onPWHDownload_click)));

			// Popup Assassin Free
			MenuItem mcoPAF = mcoProgs.MenuItems.Add("&Popup Assassin Free");
			mcoPAF.MenuItems.Add(new MenuItem("&Details", new System.EventHandler(this.onPAFDetails_click)));
			mcoPAF.MenuItems.Add(new MenuItem("&Download", new System.EventHandler(this.onPAFDownload_click)));

			// Popup Assassin Pro
			MenuItem mcoPAP = mcoProgs.MenuItems.Add("&Popup Assassin Pro");
			mcoPAP.MenuItems.Add(new MenuItem("&Details", new System.EventHandler(this.onPAPDetails_click)));
			mcoPAP.MenuItems.Add(new MenuItem("&Download", new System.EventHandler(this.onPAPDownload_click)));

			// Wall Photo Maker
			MenuItem mcoWPM = mcoProgs.MenuItems.Add("&Wall Photo Maker");
			mcoWPM.MenuItems.Add(new MenuItem("&Details", new System.EventHandler(this.onWPMDetails_click)));
			mcoWPM.MenuItems.Add(new MenuItem("&Download", new System.EventHandler(this.onWPMDownload_click)));

			// Transparent Window Manager
			MenuItem mcoTWM = mcoProgs.MenuItems.Add("&Transparent Window Manager");
			mcoTWM.MenuItems.Add(new MenuItem("&Details", new System.EventHandler(this.onTWMDetails_click)));
			mcoTWM.MenuItems.Add(new MenuItem("&Download", new System.EventHandler(this.onTWMDownload_click)));

			// Spy-Ad Exterminator Pro
			MenuItem mcoSEP = mcoProgs.MenuItems.Add("&Spy-Ad Exterminator Pro");
			mcoSEP.MenuItems.Add(new MenuItem("&Details", new System.EventHandler(this.onSEPDetails_click)));
			mcoSEP.MenuItems.Add(new MenuItem("&Download", new System.EventHandler(this.onSEPDownload_click)));

			// Spy-Ad Exterminator Free
			MenuItem mcoSEF = mcoProgs.MenuItems.Add("&Spy-Ad Exterminator Free");
			mcoSEF.MenuItems.Add(new MenuItem("&Details", new System.EventHandler(this.onSEFDetails_click)));
			mcoSEF.MenuItems.Add(new MenuItem("&Download", new System.EventHandler(this.onSEFDownload_click)));

			// Software Shield Personal
			MenuItem mcoSSP = mcoProgs.MenuItems.Add("&Software Shield Personal");
			mcoSSP.MenuItems.Add(new MenuItem("&Details", new System.EventHandler(this.onSSPDetails_click)));
			mcoSSP.MenuItems.Add(new MenuItem("&Download", new System.EventHandler(this.onSSPDownload_click)));

			// Software Shield Pro
			MenuItem mcoSSPro = mcoProgs.MenuItems.Add("&Software Shield Pro");
			mcoSSPro.MenuItems.Add(new MenuItem("&Details", new System.EventHandler(this.onSSProDetails_click)));
			mcoSSPro.MenuItems.Add(new MenuItem("&Download", new System.EventHandler(this.onSSProDownload_click)));

			// Software Shield Plug-ins
			MenuItem mcoSSPgs = mcoProgs.MenuItems.Add("&Software Shield Plug-ins");

			// Flash 
			MenuItem mcoSSPgsFlash = mcoSSPgs.MenuItems.Add("&Flash Plug-in");
			// Plug-ins sit one level deeper than the other products: All Programs, then the
			// plug-in group, then each plug-in with its own Details and Download.
			mcoSSPgsFlash.MenuItems.Add(new MenuItem("&Details", new System.EventHandler(this.onSSPgsFlashDetails_click)));
			mcoSSPgsFlash.MenuItems.Add(new MenuItem("&Download", new System.EventHandler(this.onSSPgsFlashDownload_click)));

			// MASH
			MenuItem mcoSSPgsMash = mcoSSPgs.MenuItems.Add("&Mash Plug-in");
			mcoSSPgsMash.MenuItems.Add(new MenuItem("&Details", new System.EventHandler(this.onSSPgsMashDetails_click)));
			mcoSSPgsMash.MenuItems.Add(new MenuItem("&Download", new System.EventHandler(this.onSSPgsMashDownload_click)));

			// Upx
			MenuItem mcoSSPgsUpx = mcoSSPgs.MenuItems.Add("&UPX Plug-in");
			mcoSSPgsUpx.MenuItems.Add(new MenuItem("&Details", new System.EventHandler(this.onSSPgsUpxDetails_click)));
			mcoSSPgsUpx.MenuItems.Add(new MenuItem("&Download", new System.EventHandler(this.onSSPgsUpxDownload_click)));

			// WinFortress
			MenuItem mcoWF = mcoProgs.MenuItems.Add("&WinFortress");
			mcoWF.MenuItems.Add(new MenuItem("&Details", new System.EventHandler(this.onWFDetails_click)));
			mcoWF.MenuItems.Add(new MenuItem("&Download", new System.EventHandler(this.onWFDownload_click)));

			// Separator
			mcoProgs.MenuItems.Add("-");

			// Send an employee advice
			mcoProgs.MenuItems.Add(new MenuItem("&Send an Advice", new System.EventHandler(this.onSendAdvice_click)));

			// Send a user feedback
			mcoProgs.MenuItems.Add(new MenuItem("&Customer Feedback", new System.EventHandler(this.onCustomerFeedback_click)));

			// Send a request for tech support
			mcoProgs.MenuItems.Add(new MenuItem("&Technical Support", new System.EventHandler(this.onTechSupport_click)));

			// Send a bug report
			mcoProgs.MenuItems.Add(new MenuItem("&Report a Bug", new System.EventHandler(this.onReportBug_click)));
		}

		/// <summary>
		/// Puts the program ID into the {0} slot of a fixed details-page address; for example ID 12
		/// makes the query end in prog=12.
		/// </summary>
		private string GetURL_ViewDetails(int iProgID)
		{
			return string.Format("http://www.tallatro.com/viewprogram.php?prog={0}", iProgID);
		}

		/// <summary>
		/// Same pattern for the download page, but the query parameter is id_prog, so ID 12 gives
		/// id_prog=12.
		/// </summary>
		private string GetURL_Download(int iProgID)
		{
			return string.Format("http://www.tallatro.com/download_prog.php?id_prog={0}", iProgID);
		}

		// All programs, PWH
		private void onPWHDetails_click(object sender, EventArgs e)
		{
			// Process.Start with a web address hands it to the shell, which opens it with the
			// default browser.
			Process.Start(GetURL_ViewDetails(12));
		}
		private void onPWHDownload_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_Download(12));
		}

		// All programs, PAF
		private void onPAFDetails_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_ViewDetails(7));
		}
		private void onPAFDownload_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_Download(7));
		}

		// All programs, PAP
		private void onPAPDetails_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_ViewDetails(11));
		}
		private void onPAPDownload_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_Download(11));
		}

		// All programs, WPM
		private void onWPMDetails_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_ViewDetails(9));
		}
		private void onWPMDownload_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_Download(9));
		}

		// All programs, TWM
		private void onTWMDetails_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_ViewDetails(10));
		}
		private void onTWMDownload_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_Download(10));
		}

		// All programs, SEP
		private void onSEPDetails_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_ViewDetails(16));
		}
		private void onSEPDownload_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_Download(16));
		}

		// All programs, SEF
		private void onSEFDetails_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_ViewDetails(19));
		}
		private void onSEFDownload_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_Download(19));
		}

		// All programs, SSP
		private void onSSPDetails_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_ViewDetails(13));
		}
		private void onSSPDownload_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_Download(13));
		}

		// All programs, SSPro
		private void onSSProDetails_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_ViewDetails(18));
		}
		private void onSSProDownload_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_Download(18));
		}

		// All programs, SSPgs
		private void onSSPgsFlashDetails_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_ViewDetails(14));
		}
		private void onSSPgsFlashDownload_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_Download(14));
		}

		/// <summary>
		/// Mash and UPX follow the same pattern as Flash, each with its own ID shared by its two
		/// handlers.
		/// </summary>
		private void onSSPgsMashDetails_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_ViewDetails(15));
		}
		private void onSSPgsMashDownload_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_Download(15));
		}

		private void onSSPgsUpxDetails_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_ViewDetails(17));
		}
		private void onSSPgsUpxDownload_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_Download(17));
		}

		// All programs, WF
		private void onWFDetails_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_ViewDetails(21));
		}
		private void onWFDownload_click(object sender, EventArgs e)
		{
			Process.Start(GetURL_Download(21));
		}

		/// <summary>
		/// Builds the subject and recipient, then sends sBody through the shared mapi object; the
		/// name and address are passed straight to AddRecip as one recipient.
		/// </summary>
		private void ComposeMail(string sName, string sAddress, string sSubj, string sBody)
		{
			// Logging off first means each call starts from its own Logon, whatever state an
			// earlier call left behind.
			mapi.Logoff();

			// A false result from Logon ends the method quietly: no recipient is added, nothing is
			// sent and no message is shown.
			if (!mapi.Logon(IntPtr.Zero))
			{
				return;
			}
		
			// For example sSubj "Bug" becomes "Bug, " plus the process's main window title plus ",
			// " plus the stored version; with no main window the title is empty and the subject
			// reads "Bug, , " followed by the version.
			string stSubj = sSubj + ", " + Process.GetCurrentProcess().MainWindowTitle + ", " + m_stVersion;
			mapi.AddRecip(sName, sAddress, false);
			mapi.Send(stSubj, sBody);
			// Reset and Logoff follow every send, so the shared object is handed back for the next
			// click in the same way it was set up.
			mapi.Reset();
			mapi.Logoff();
		}

		private void onSendAdvice_click(object sender, EventArgs e)
		{
			// Advice and support mails start with a single prompt line; only feedback and bug
			// mails use the generated section templates.
			ComposeMail("advice, tallatro.com", "advice@tallatro.com", "Advice", "Please write advice here:\r\n");
		}

		private void onTechSupport_click(object sender, EventArgs e)
		{
			ComposeMail("support, tallatro.com", "support@tallatro.com", "Support", "Please write message here:\r\n");
		}

		private void onCustomerFeedback_click(object sender, EventArgs e)
		{
			string stBuf = "";
			// GetBody_Feedback assigns rather than appends, so whatever stBuf held beforehand is
			// discarded.
			GetBody_Feedback(ref stBuf);
			ComposeMail("Feedback, tallatro.com", "support@tallatro.com", "Feedback", stBuf);
		}

		private void onReportBug_click(object sender, EventArgs e)
		{
			string stBuf = "";
			// GetBody_ReportBug appends to the string it receives, so the report begins with
			// stBuf's starting text, which here is empty.
			GetBody_ReportBug(ref stBuf);
			ComposeMail("bug, tallatro.com", "support@tallatro.com", "Bug", stBuf);
		}

		private void GetBody_ReportBug(ref string sBody)
		{
			// Each detail line is appended and then ended with Environment.NewLine, while the
			// template part below uses literal \r\n.
			sBody += string.Format("OS Version: {0}", Environment.OSVersion);
			sBody += Environment.NewLine;
			sBody += string.Format("Current Version of .NET Version: {0}", Environment.Version);
			sBody += Environment.NewLine;
			// Integer division truncates: 52,428,800 bytes gives 50 Mb, and anything under
			// 1,048,576 bytes shows as 0 Mb.
			sBody += string.Format("Working Set: {0}Mb", Environment.WorkingSet/1024/1024);
			sBody += Environment.NewLine;

			// Queries WMI for every installed memory module; each instance reports its own
			// Capacity in bytes.
			ManagementClass mc = new ManagementClass("Win32_PhysicalMemory");
			ManagementObjectCollection moc = mc.GetInstances();
			UInt64 ulTotalMem = 0;
			foreach (ManagementObject mo in moc)
			{
				// Capacities are summed across modules; two modules of 4,294,967,296 bytes each
				// give 8,589,934,592 bytes, and Convert.ToUInt64 turns a null value into 0.
				ulTotalMem += Convert.ToUInt64(mo.Properties["Capacity"].Value);
				// Each module object and the collection and class are disposed here because WMI
				// objects hold unmanaged resources.
				mo.Dispose();
			}
			moc.Dispose();
			mc.Dispose();

			// Same truncating conversion as the working set; the 8,589,934,592-byte total above
			// prints as 8192 Mb.
			sBody += string.Format("Total Mem: {0}Mb", ulTotalMem/1024/1024);
			sBody += Environment.NewLine;
			// Labelled as the current directory but reports the folder the executable started
			// from, on its own line after the label.
			sBody += string.Format("Current Directory: \r\n{0}", Application.StartupPath);
			sBody += Environment.NewLine;

			// A "--" divider separates the generated system details from the part the user fills
			// in.
			sBody += "\r\n--\r\n";
			sBody += "Please report a bug, filling in the following sections:\r\n";
			sBody += "\r\n";
			sBody += "\r\n";


			// These ten headings match GetBody_Feedback one for one, but each template has its own
			// copy, so editing one leaves the other unchanged.
			sBody += "--------Installation or Deployment--------\r\n";
			sBody += "\r\n";

			sBody += "--------Ease of Use--------\r\n";
			sBody += "\r\n";

			sBody += "--------Customization or Preferences--------\r\n";
			sBody += "\r\n";

			sBody += "--------Interoperability or Integration--------\r\n";
			sBody += "\r\n";

			sBody += "--------Security--------\r\n";
			sBody += "\r\n";

			sBody += "--------Performance--------\r\n";
			sBody += "\r\n";

			sBody += "--------Networking or Connectivity--------\r\n";
			sBody += "\r\n";

			sBody += "--------Help and Documentation--------\r\n";
			sBody += "\r\n";

			sBody += "--------Accessibility--------\r\n";
			sBody += "\r\n";

			sBody += "--------Other--------\r\n";
			sBody += "\r\n";
		}

		private void GetBody_Feedback(ref string sBody)
		{
			// Assigning here throws away any text the caller passed in, unlike GetBody_ReportBug,
			// which keeps it and appends.
			sBody = "Please write feedback, filling in the following sections:\r\n";
			sBody += "\r\n";
			sBody += "\r\n";


			sBody += "--------Installation or Deployment--------\r\n";
			sBody += "\r\n";

			sBody += "--------Ease of Use--------\r\n";
			sBody += "\r\n";

			sBody += "--------Customization or Preferences--------\r\n";
			sBody += "\r\n";

			sBody += "--------Interoperability or Integration--------\r\n";
			sBody += "\r\n";

			sBody += "--------Security--------\r\n";
			sBody += "\r\n";

			sBody += "--------Performance--------\r\n";
			sBody += "\r\n";

			sBody += "--------Networking or Connectivity--------\r\n";
			sBody += "\r\n";

			sBody += "--------Help and Documentation--------\r\n";
			sBody += "\r\n";

			sBody += "--------Accessibility--------\r\n";
			sBody += "\r\n";

			sBody += "--------Other--------\r\n";
			sBody += "\r\n";
		}
	}
}
