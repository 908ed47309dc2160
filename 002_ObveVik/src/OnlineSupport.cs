/*
 * Adds an online-support menu to a WinForms application and handles what its entries do: opening
 * product web pages, sending support mail through a web form, and checking for new versions. Init
 * builds the menu and must run before InitWebUpdate, which shows or hides the update entry, loads
 * the saved check interval from the current user's registry and can start a background version
 * check. Every mail path, including the static ExceptionReport, fills in a FormSendMail dialog and
 * hands the result to SendMail. SendMail stores URL-encoded values in static fields, then starts
 * one thread that posts them to the server and a second that shows progress and reports the
 * outcome. The version check reads a version tag from a web page, compares it with the entry
 * assembly's file version, and records when it ran so that it repeats no more often than the
 * chosen interval.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Management;
using System.Windows.Forms;
using System.Net;
using System.Reflection;
using System.Security.Permissions;
using System.Text.RegularExpressions;


using Microsoft.Win32;


namespace ObveVik
{
    /// <summary>
    /// Link demand: any code that links to this class must be strong-name signed with the public
    /// key given here, and the check happens when the call is linked rather than on each call.
    /// </summary>
    [StrongNameIdentityPermission( SecurityAction.LinkDemand, PublicKey = "00240000048000009400000006020000002400005253413100040000010001003fad2d4f83c90547cba7d1e24573ad7b6c3c06dc2a274238462d57176437b27d72b01e2a72e0f36a6742af61b0e5063a6ea864edbd5229eb7d2c17ab4701a124dc83fb132daf4d926d5b1592787bb09f2f758dc0eb48cabb4b9cb7bff5c64e8f7f0e5a8f244bc973212529013e11c224ed0a799b8a5b7eab2a9c65468d794aa0" )]
    public class OnlineSupport
    {
        /// <summary>
        /// Check intervals for the automatic update test. The numeric values are saved as a
        /// registry DWord and cast back, so reordering the members would change what saved settings
        /// mean.
        /// </summary>
        public enum EN_WEBUPDATE
        {
            EW_DAILY = 0,
            EW_EWEEKLY,
            EW_MONTHLY,
            EW_NEVER
        }


        const string        m_stMailTo            = "support@tallatro.com";
        private string      m_stVersion;
        /// <summary>
        /// Static because the sending threads are static and use it as the caption of their result
        /// message boxes.
        /// </summary>
        private static string m_stSoftwareName;
        /// <summary>
        /// Parent of the menu's owning strip, captured in Init. ShowCheckForUpdatesForm uses it to
        /// marshal the update dialog onto the UI thread; while it is null, the dialog runs on the
        /// calling thread.
        /// </summary>
        private Control     m_ctrlParent          = null;
        /// <summary>
        /// Shared by every instance: only one send runs at a time, and starting a new one aborts
        /// the previous pair of threads.
        /// </summary>
        private static Thread m_threadSend          = null;
        private static Thread m_threadControl       = null;
        private Thread      m_threadCheckNewVersion = null;

        /// <summary>
        /// Written by Send_Thread and read by SendControl_Thread only after the send thread has
        /// ended.
        /// </summary>
        private static bool m_bSent;

        /// <summary>
        /// URL-encoded form values that SendMail sets before it starts Send_Thread, which reads
        /// them to build the POST body.
        /// </summary>
        private static string m_stWebFrom;
        private static string m_stWebTo;
        private static string m_stWebSubj;
        private static string m_stWebMessage;

        private string        m_stURL_WebUpdate;
        /// <summary>
        /// Weekly until InitWebUpdate finds a saved interval or the update dialog changes it.
        /// </summary>
        private EN_WEBUPDATE  m_ewUpdates           = EN_WEBUPDATE.EW_EWEEKLY;
        private ToolStripMenuItem m_tsmiCheckForUpdates;
        private ToolStripSeparator m_tsmiCheckForUpdatesSeparator;


        public OnlineSupport()
        {
        }

        #region Thread Handling

        /// <summary>
        /// Takes the field by ref so the caller's thread reference is cleared in both cases.
        /// Returns true only when a live thread was actually aborted.
        /// </summary>
        private bool KillThread( ref Thread pthread )
        {
            if ( pthread != null && pthread.IsAlive )
            {
                pthread.Abort();
                pthread = null;
                return true;
            }

            pthread = null;
            return false;
        }

        /// <summary>
        /// Stops every thread that is still running. The send and control threads are static, so
        /// this also stops a send that another instance started.
        /// </summary>
        public void Dispose()
        {
            KillThread( ref m_threadSend );
            KillThread( ref m_threadControl );
            KillThread( ref m_threadCheckNewVersion );
        }


        private static string GetFileVersion()
        {
            Assembly       assembly    = Assembly.GetEntryAssembly();
            FileVersionInfo fileVer     = FileVersionInfo.GetVersionInfo( assembly.Location );
            
            return String.Format( "{0}.{1}", fileVer.FileMajorPart, fileVer.FileMinorPart );
        }

        /// <summary>
        /// Reads the product name from the entry assembly's file version resource. The registry
        /// path for update settings is built from it.
        /// </summary>
        private static string GetProductName()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            FileVersionInfo fileVer = FileVersionInfo.GetVersionInfo( assembly.Location );

            return ( fileVer.ProductName );
        }

        #endregion


        /// <summary>
        /// Returns without doing anything when no menu item is given. In that case
        /// m_tsmiCheckForUpdates stays null and a later call to InitWebUpdate would fail, so Init
        /// must succeed first.
        /// </summary>
        public void Init( ToolStripMenuItem tsmenuItem )
        {
            if ( tsmenuItem == null ) 
            {
                return;
            }

            if(tsmenuItem.GetCurrentParent() != null)
            {
                // The menu strip's parent is usually the main form. ShowCheckForUpdatesForm later
                // uses it to decide whether it has to Invoke onto the UI thread.
                m_ctrlParent = tsmenuItem.GetCurrentParent().Parent;
            }

            // Version and name are cached here for the mail subjects, the registry path and the
            // comparison in the update check.
            m_stVersion = GetFileVersion();
            m_stSoftwareName = GetProductName();

            // Add online support as submenu
            ToolStripMenuItem tsmiAllPrograms = (ToolStripMenuItem) tsmenuItem.DropDownItems.Add( "&All Programs" );
            // Reused for each product submenu. Each one gets a Details and a Download entry, and
            // their handlers pass the same numeric program id to the two URL builders.
            ToolStripMenuItem tsmiMain;

            tsmiMain = (ToolStripMenuItem) tsmiAllPrograms.DropDownItems.Add( "&Online Storage", null, onOnlineStorage_click );
            tsmiAllPrograms.DropDownItems.Add( "-" );

            tsmiMain = (ToolStripMenuItem) tsmiAllPrograms.DropDownItems.Add( "&Personal Web Helper" );
                tsmiMain.DropDownItems.Add( "&Details", null, onPWHDetails_click );
                tsmiMain.DropDownItems.Add( "&Download", null, onPWHDownload_click );

            tsmiMain = (ToolStripMenuItem) tsmiAllPrograms.DropDownItems.Add( "&Popup Assassin Pro" );
                tsmiMain.DropDownItems.Add( "&Details", null, onPAPDetails_click );
                tsmiMain.DropDownItems.Add( "&Download", null, onPAPDownload_click );

            tsmiMain = (ToolStripMenuItem) tsmiAllPrograms.DropDownItems.Add( "&Wall Photo Maker" );
                tsmiMain.DropDownItems.Add( "&Details", null, onWPMDetails_click );
                tsmiMain.DropDownItems.Add( "&Download", null, onWPMDownload_click );

            tsmiMain = (ToolStripMenuItem) tsmiAllPrograms.DropDownItems.Add( "&Transparent Window Manager" );
                tsmiMain.DropDownItems.Add( "&Details", null, onTWMDetails_click );
                tsmiMain.DropDownItems.Add( "&Download", null, onTWMDownload_click );

            tsmiMain = (ToolStripMenuItem) tsmiAllPrograms.DropDownItems.Add( "&WinFortress" );
                tsmiMain.DropDownItems.Add( "&Details", null, onWFDetails_click );
                tsmiMain.DropDownItems.Add( "&Download", null, onWFDownload_click );

            tsmiMain = (ToolStripMenuItem) tsmiAllPrograms.DropDownItems.Add( "&GEO Spider" );
                tsmiMain.DropDownItems.Add( "&Details", null, onGSDetails_click );
                tsmiMain.DropDownItems.Add( "&Download", null, onGSDownload_click );

            tsmiMain = (ToolStripMenuItem) tsmiAllPrograms.DropDownItems.Add( "&YearBooker Studio" );
                tsmiMain.DropDownItems.Add( "&Details", null, onYBSDetails_click );
                tsmiMain.DropDownItems.Add( "&Download", null, onYBSDownload_click );



            // Add separator
            tsmenuItem.DropDownItems.Add( "-" );

            // Add entries for Online Support
            m_tsmiCheckForUpdates = new ToolStripMenuItem( "Check for &Updates", null, onCheckForUpdates_click );
            // Hidden by default; InitWebUpdate alone decides whether the update entry and its
            // separator appear.
            m_tsmiCheckForUpdates.Visible = false;
            m_tsmiCheckForUpdatesSeparator = new ToolStripSeparator();
            m_tsmiCheckForUpdatesSeparator.Visible = false;
            tsmenuItem.DropDownItems.Add( m_tsmiCheckForUpdates );
            tsmenuItem.DropDownItems.Add( m_tsmiCheckForUpdatesSeparator );

            tsmenuItem.DropDownItems.Add( "Suggest &Features", null, onSendAdvice_click );
            tsmenuItem.DropDownItems.Add( "&Customer Feedback", null, onCustomerFeedback_click );
            tsmenuItem.DropDownItems.Add( "&Technical Support", null, onTechSupport_click );

            tsmenuItem.DropDownItems.Add( "Report a &Bug", null, onReportBug_click );
        }


        /// <summary>
        /// Depends on Init having run, since it uses the update menu item and the software name
        /// that Init sets. An empty URL turns off later checks, because IsNewVersionAvailable
        /// returns false for it.
        /// </summary>
        public void InitWebUpdate( bool bShowMenu, bool bAllowAutoCheck, string stURL )
        {
            m_tsmiCheckForUpdates.Visible = bShowMenu;
            m_tsmiCheckForUpdatesSeparator.Visible = bShowMenu;
            m_stURL_WebUpdate = stURL;

            // The stored interval is the one in force, for the dialog and every later save.
            RegistryKey rkey = Registry.CurrentUser.OpenSubKey( CheckUpdatesGetResourcePath(), false );
            if ( rkey != null )
            {
                object vInterval = rkey.GetValue( "interval" );
                if ( vInterval != null )
                {
                    // The value was saved as a DWord, so it comes back boxed as an int, and
                    // unboxing it to this int-based enum is allowed.
                    m_ewUpdates = (EN_WEBUPDATE)vInterval;
                }
                rkey.Close();
            }

            // Show Webupdates on start
            if ( bAllowAutoCheck == true )
            {
                // Starts a background thread and returns at once. The actual check waits 30
                // seconds and runs only if IsVersionCheckNow finds the interval has passed.
                CheckNewVersion();
            }
        }


        /// <summary>
        /// Puts the numeric program id into the query string of the product details page;
        /// GetURL_Download does the same for the download page.
        /// </summary>
        private string GetURL_ViewDetails( int iProgID )
        {
            return String.Format("http://www.tallatro.com/viewprogram.php?prog={0}", iProgID );
        }

        private string GetURL_Download( int iProgID )
        {
            return String.Format("http://www.tallatro.com/download_prog.php?id_prog={0}", iProgID );
        }


        /// <summary>
        /// Opens the link with the shell, which normally uses the default browser. The other
        /// Details and Download handlers differ only in the program id they pass.
        /// </summary>
        private void onPWHDetails_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_ViewDetails(12) );
        }

        private void onPWHDownload_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_Download(12) );
        }


        private void onPAFDetails_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_ViewDetails(7) );
        }

        private void onPAFDownload_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_Download(7) );
        }

        private void onPAPDetails_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_ViewDetails(11) );
        }

        private void onPAPDownload_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_Download(11) );
        }


        private void onWPMDetails_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_ViewDetails(9) );
        }

        private void onWPMDownload_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_Download(9) );
        }


        private void onTWMDetails_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_ViewDetails(10) );
        }

        private void onTWMDownload_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_Download(10) );
        }


        private void onSEPDetails_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_ViewDetails(16) );
        }

        private void onSEPDownload_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_Download(16) );
        }


        private void onSEFDetails_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_ViewDetails(19) );
        }

        private void onSEFDownload_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_Download(19) );
        }


        private void onSSPDetails_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_ViewDetails(13) );
        }

        private void onSSPDownload_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_Download(13) );
        }


        private void onSSProDetails_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_ViewDetails(18) );
        }

        private void onSSProDownload_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_Download(18) );
        }


        private void onSSPgsFlashDetails_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_ViewDetails(14) );
        }

        private void onSSPgsFlashDownload_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_Download(14) );
        }


        private void onSSPgsMashDetails_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_ViewDetails(15) );
        }

        private void onSSPgsMashDownload_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_Download(15) );
        }


        private void onSSPgsUpxDetails_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_ViewDetails(17) );
        }

        private void onSSPgsUpxDownload_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_Download(17) );
        }


        private void onWFDetails_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_ViewDetails(21) );
        }

        private void onWFDownload_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_Download(21) );
        }


        private void onGSDetails_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_ViewDetails(22) );
        }

        private void onGSDownload_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_Download(22) );
        }


        private void onYBSDetails_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_ViewDetails(23) );
        }

        private void onYBSDownload_click(object sender, EventArgs e)
        {
            Process.Start( GetURL_Download(23) );
        }


        private void onOnlineStorage_click(object sender, EventArgs e)
        {
            Process.Start( "http://www.tallatro.com" );
        }

        /// <summary>
        /// The four mail handlers share one pattern: build the subject as "&lt;kind&gt;,
        /// &lt;product&gt; (&lt;version&gt;)", for example "Support, App (1.2)", prefill the
        /// dialog, and send only when it closes with OK. The form is disposed on both paths.
        /// </summary>
        private void onSendAdvice_click(object sender, EventArgs e)
        {
            FormSendMail form = new FormSendMail();
            string stSubj;

            stSubj = String.Format("{0}, {1} ({2})", "Suggest Features", m_stSoftwareName, m_stVersion );
            form.Init( m_stMailTo, stSubj, string.Empty );
            
            if ( form.ShowDialog() != DialogResult.OK )
            {
                form.Dispose();
                return;
            }

            // Sends whatever sender, recipient, subject and message the user left in the dialog,
            // not the prefilled values.
            SendMail( form.m_stFrom, form.m_stTo, form.m_stSubject, form.m_stMessage );

            form.Dispose();
        }

        private void onTechSupport_click(object sender, EventArgs e)
        {
            FormSendMail form = new FormSendMail();
            string stSubj;

            stSubj = String.Format("{0}, {1} ({2})", "Support", m_stSoftwareName, m_stVersion );
            form.Init( m_stMailTo, stSubj, string.Empty );
            
            if ( form.ShowDialog() != DialogResult.OK )
            {
                form.Dispose();
                return;
            }

            SendMail( form.m_stFrom, form.m_stTo, form.m_stSubject, form.m_stMessage );

            form.Dispose();
        }


        private void onCustomerFeedback_click(object sender, EventArgs e)
        {
            string     stMessage = "";
            // Prefills the message with the empty feedback template so the user writes under its
            // section headings.
            GetBody_Feedback( ref stMessage );

            FormSendMail form = new FormSendMail();
            string stSubj;

            stSubj = String.Format("{0}, {1} ({2})", "Feedback", m_stSoftwareName, m_stVersion );
            form.Init( m_stMailTo, stSubj, stMessage );
            
            if ( form.ShowDialog() != DialogResult.OK )
            {
                form.Dispose();
                return;
            }

            SendMail( form.m_stFrom, form.m_stTo, form.m_stSubject, form.m_stMessage );

            form.Dispose();
        }


        private void onReportBug_click(object sender, EventArgs e)
        {
            // Prefills the message with system details, so a bug report carries the OS, CPU,
            // runtime and memory data without the user typing them.
            string     stMessage = GetBody_ReportBug();

            FormSendMail form = new FormSendMail();
            string stSubj;

            stSubj = String.Format("{0}, {1} ({2})", "Bug", m_stSoftwareName, m_stVersion );
            form.Init( m_stMailTo, stSubj, stMessage );
            
            if ( form.ShowDialog() != DialogResult.OK )
            {
                form.Dispose();
                return;
            }

            SendMail( form.m_stFrom, form.m_stTo, form.m_stSubject, form.m_stMessage );

            form.Dispose();
        }


        /// <summary>
        /// Collects OS, CPU, .NET version, memory and startup folder as text. The WMI queries are
        /// wrapped in empty catches, so a failing query just leaves its lines out and never stops
        /// the report.
        /// </summary>
        private static string GetBody_ReportBug()
        {
            StringBuilder stringBody = new StringBuilder();

            stringBody.AppendLine(string.Format("OS Version: {0}", Environment.OSVersion.ToString()));

            stringBody.Append( GetProcessorName() );

            stringBody.AppendLine(string.Format("Version of .NET: {0}", Environment.Version.ToString()));
            // Whole megabytes by integer division: a working set of 157,286,400 bytes is reported
            // as 150Mb.
            stringBody.AppendLine(string.Format("Working Set: {0}Mb", System.Environment.WorkingSet / 1024 / 1024));

            try
            {
                ManagementClass  mc = new ManagementClass("Win32_PhysicalMemory");
                ManagementObjectCollection moc = mc.GetInstances();

                ManagementObjectCollection.ManagementObjectEnumerator mobjenum = moc.GetEnumerator();
                // Looks at only the first memory instance, so with two 4 GB modules the line reads
                // "Total Mem: 4096Mb". An empty collection makes Current invalid, and the catch
                // then skips the line.
                mobjenum.MoveNext();

                ManagementObject mo = (ManagementObject)mobjenum.Current;
                
                stringBody.AppendLine(string.Format("Total Mem: {0}Mb", (UInt64)mo.Properties["Capacity"].Value / 1024 / 1024));
            }
            catch {}

            stringBody.AppendLine(string.Format("Current Directory: \r\n{0}", Application.StartupPath));

            return stringBody.ToString();
        }


        /// <summary>
        /// Static, so it works without an instance or a prior Init: it gets the product name and
        /// version directly instead of from cached fields. It builds a body with a space for
        /// reproduction steps, the system details and the exception's message, type and stack
        /// trace.
        /// </summary>
        public static void ExceptionReport( Exception ex )
        {
            StringBuilder stringBody = new StringBuilder();

            stringBody.AppendLine("Please write minimum set of steps to reproduce the problem. Be as clear and concise as possible.");
            stringBody.AppendLine("Problems which are not reproducible are often impossible to fix.");
            stringBody.AppendLine("Describe your steps as specifically as possible.");
            stringBody.AppendLine("");
            stringBody.AppendLine("=====COMMENTS BEGIN=====");
            stringBody.AppendLine("");
            stringBody.AppendLine("");
            stringBody.AppendLine("");
            stringBody.AppendLine("");
            stringBody.AppendLine("======COMMENTS END======");
            stringBody.AppendLine("");

            stringBody.Append( GetBody_ReportBug() );

            stringBody.AppendLine( "" );
            stringBody.AppendLine( "======EXCEPTION DETAILS======" );

            stringBody.Append( "Unhandled Exception:  " + ex.Message );
            stringBody.Append( "\r\nException Type:  " + ex.GetType() );
            stringBody.Append( "\r\nStack Trace:  \r\n" + ex.StackTrace );
            stringBody.AppendLine( "" );

            FormSendMail form = new FormSendMail();
            string stSubj;

            // The exception message goes into the subject, for example "Bug - Object reference not
            // set..., App (1.2)".
            stSubj = String.Format("Bug - {0}, {1} ({2})", ex.Message, GetProductName(), GetFileVersion() );
            form.Init( m_stMailTo, stSubj, stringBody.ToString() );
            
            if ( form.ShowDialog() != DialogResult.OK )
            {
                form.Dispose();
                return;
            }

            // Sends with an empty sender and the fixed support address, so edits to the dialog's
            // From and To fields are ignored; only the subject and message the user edited are
            // sent.
            SendMail( "", m_stMailTo, form.m_stSubject, form.m_stMessage );

            form.Dispose();
        }


        /// <summary>
        /// Writes one line per processor WMI reports, numbered from 1, for example "CPU1:
        /// &lt;name&gt;". If the query fails, whatever was collected before the failure is
        /// returned, which may be an empty string.
        /// </summary>
        private static string GetProcessorName()
        {
            StringBuilder stringBody = new StringBuilder();

            try
            {
                ManagementClass  mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc = mc.GetInstances();

                int iProc = 1;
                foreach ( ManagementObject mo in moc )
                {
                    stringBody.AppendLine(string.Format( "CPU{0}: {1}", iProc++, mo["Name"] ));
                }
            }
            catch {}

            return stringBody.ToString();
        }



        /// <summary>
        /// Replaces whatever the caller passed in with a fixed template of section headings
        /// separated by blank lines.
        /// </summary>
        private void GetBody_Feedback( ref string sBody )
        {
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



        private static string CanonicalizeString( string stIn )
        {
            // This assumes a non-null input; every caller passes form fields or constant text, and
            // ExceptionReport passes an empty sender. Form encoding escapes '&', '=', '+', '%' and
            // the rest, so each value stays whole in the body.
            return WebUtility.UrlEncode( stIn );
        }


        /// <summary>
        /// Runs on its own background thread and shows a progress window, pumping messages with
        /// DoEvents every 5 ms while the send thread lives. Closing or hiding the window counts as
        /// cancelling: the send thread is aborted and no result message is shown.
        /// </summary>
        private static void SendControl_Thread()
        {
            FormSending frmSending = new FormSending();
            frmSending.Show();

            bool bAborted = false;

            while ( true )
            {
                // Safe to read without a null check, because SendMail assigns and starts the send
                // thread before it starts this thread.
                if ( m_threadSend.IsAlive == false ) 
                {
                    break;
                }

                if ( frmSending.Visible == false ) 
                {
                    bAborted = true;
                    m_threadSend.Abort();
                    break;
                }

                Application.DoEvents();

                Thread.Sleep(5);
            }
        
            // The window may already be disposed if the user closed it, so it is closed and
            // disposed only when it still exists.
            if ( frmSending.IsDisposed == false )
            {
                frmSending.Close();
                frmSending.Dispose();
            }

            if ( bAborted == false )
            {
                // The result is shown only after the send thread has ended, so m_bSent holds its
                // final value here.
                if ( m_bSent == true )
                {
                    MessageBox.Show( "Message has been sent successfully", m_stSoftwareName );
                }
                else
                {
                    MessageBox.Show( "Message was not sent. Please check your Internet connection", m_stSoftwareName );
                }
            }
        }




        /// <summary>
        /// Posts the encoded fields to the server's mail script with WinINet and records whether
        /// the request was sent. m_bSent is cleared first, so an abort or exception before the end
        /// leaves it false and the control thread reports failure.
        /// </summary>
        private static void Send_Thread()
        {
            m_bSent = false;

            IntPtr hInternet;
            IntPtr hConnect;
            IntPtr hRequest; 

            hInternet  = Win32.InternetOpen( "Microsoft Internet Explorer", 0, "", "", 0 );
            // Port 80 and service 3, the WinINet value for HTTP, give a plain HTTP connection to
            // the mail server.
            hConnect   = Win32.InternetConnect( hInternet, "www.tallatro.com", 80, "", "", 3, 0x80000500u, IntPtr.Zero );
            
            StringBuilder lpszAccept = new StringBuilder(255);
            lpszAccept.Append("*/*");
            hRequest = Win32.HttpOpenRequest( hConnect, "POST", "\\send_mail.php", string.Empty, string.Empty, ref lpszAccept, 0x80000500u, IntPtr.Zero );

            StringBuilder inString;
              
            inString = new StringBuilder();
            // Builds the form body as submit=1&version=2&from=...&to=...&subject=...&message=....
            // The values were URL-encoded by SendMail, so an '&' inside a message cannot split a
            // field.
            inString.Append("submit=1");
            inString.Append("&version=2");
            inString.Append("&from=");
            inString.Append(m_stWebFrom);
            inString.Append("&to=");
            inString.Append(m_stWebTo);
            inString.Append("&subject=");
            inString.Append(m_stWebSubj);
            inString.Append("&message=");
            inString.Append(m_stWebMessage);

            string sHeader = "Content-Type: application/x-www-form-urlencoded\r\n";
            bool bSent = Win32.HttpSendRequest( hRequest, sHeader, sHeader.Length, inString.ToString(), inString.Length );
            
            
            Win32.InternetCloseHandle( hInternet );

            // True only when HttpSendRequest reports success; the server's reply is not read, so
            // it only shows that the request went out.
            m_bSent = bSent;
        }


        /// <summary>
        /// All four values are encoded before any thread starts, because Send_Thread reads these
        /// static fields as soon as it runs.
        /// </summary>
        private static void SendMail( string stFrom, string stTo, string stSubj, string stMessage )
        {
            m_stWebFrom       = CanonicalizeString( stFrom );
            m_stWebTo         = CanonicalizeString( stTo );
            m_stWebSubj       = CanonicalizeString( stSubj );
            m_stWebMessage    = CanonicalizeString( stMessage );

            
            // A new send replaces one still running: both old threads are aborted before the new
            // pair starts, so only the latest message is sent and reported.
            if ( m_threadSend != null && m_threadSend.IsAlive )
            {
                m_threadSend.Abort();
            }
            
            if ( m_threadControl != null && m_threadControl.IsAlive )
            {
                m_threadControl.Abort();
            }

            ThreadStart ts = new ThreadStart( Send_Thread );
            m_threadSend = new Thread( ts );
            m_threadSend.IsBackground = true;
            m_threadSend.Start();

            // Started after the send thread so that m_threadSend already points to the live thread
            // this one watches.
            ts = new ThreadStart( SendControl_Thread );
            m_threadControl = new Thread( ts );
            m_threadControl.IsBackground = true;
            m_threadControl.Start();
        }


        #region Web updates

        /// <summary>
        /// Downloads the update page and looks for a version tag in it. Any failure, whether an
        /// empty URL, a network error, no tag or a version that does not parse, returns false, so
        /// the caller cannot tell a failure apart from being up to date.
        /// </summary>
        private bool IsNewVersionAvailable( string stCurrentVersion )
        {
            if ( m_stURL_WebUpdate.Length == 0 )
            {
                return false;
            }

            WebClient    client = new WebClient();
            string       pageContents = string.Empty;

            try
            {
                Stream       stream;
                TextReader   reader;
                stream       = client.OpenRead( m_stURL_WebUpdate );
                reader       = new StreamReader( stream );
                pageContents = reader.ReadToEnd();
                reader.Close();
            }
            catch
            {
                return false;
            }

            #region Scan for version

            // Get version
            string        stRegex = @"TALLATROTAG\s+LAST_VERSION\s*=\s*([\d.]+)";
            Regex        regex = new Regex( stRegex, RegexOptions.IgnoreCase | RegexOptions.Multiline );
            MatchCollection  matchColl = regex.Matches( pageContents );

            if ( matchColl.Count == 0 )
            {
                return false;
            }

            // Only the first tag is used if the page has several. Group 1 is the run of digits and
            // dots after the equals sign.
            Match    match = matchColl[0];
            string   stServerVersion;
            stServerVersion = match.Groups[1].Value;

            // Compare versions part by part
            Version verCurrentVersion;
            Version verServerVersion;

            // A version without a dot, such as "2", fails to parse and so reports no update.
            try
            {
                verCurrentVersion = new Version( stCurrentVersion );
                verServerVersion  = new Version( stServerVersion );
            }
            catch
            {
                return false;
            }

            // Compared part by part, "2.10" is higher than "2.9"; an equal version is not an
            // update.
            if ( verCurrentVersion < verServerVersion )
            {
                return true;
            }

            #endregion

            return false;
        }


        /// <summary>
        /// Per-user key named after the product, shared by InitWebUpdate, UpdateLastCheck and
        /// IsVersionCheckNow.
        /// </summary>
        private string CheckUpdatesGetResourcePath()
        {
            return @"Software\Tallatro.com\" + m_stSoftwareName + @"\CheckUpdates\";
        }



        /// <summary>
        /// Creates the key if it is missing and saves the current time, installed version and
        /// interval together. The three are written as a set because IsVersionCheckNow treats any
        /// missing one as a reason to check.
        /// </summary>
        private void UpdateLastCheck()
        {
            RegistryKey rkey = Registry.CurrentUser.CreateSubKey( CheckUpdatesGetResourcePath() );

            // Stored as DateTime.ToBinary in a QWord, so it comes back as an Int64 that FromBinary
            // turns back into local time.
            rkey.SetValue( "lastcheck", DateTime.Now.ToBinary(), RegistryValueKind.QWord );
            rkey.SetValue( "version_installed", m_stVersion, RegistryValueKind.String );
            rkey.SetValue( "interval", (int)m_ewUpdates, RegistryValueKind.DWord );

            rkey.Close();
        }



        // Returns true if timer has passed since last version check.
        private bool IsVersionCheckNow()
        {
            // No key means no check has been recorded yet, so the first run always checks.
            RegistryKey rkey = Registry.CurrentUser.OpenSubKey( CheckUpdatesGetResourcePath(), false );
            if ( rkey == null )
            {
                return true;
            }

            object vLastCheck        = rkey.GetValue( "lastcheck" );
            object vInterval         = rkey.GetValue( "interval" );
            object vInstalledVersion = rkey.GetValue( "version_installed" );

            rkey.Close();

            if ( vLastCheck == null || vInterval == null || vInstalledVersion == null ) 
            {
                return true;
            }

            string stInstalledVersion = (string)vInstalledVersion;
            // A changed installed version, for example after an upgrade from 1.2 to 1.3, forces an
            // immediate check whatever the interval.
            if ( string.Compare( stInstalledVersion, m_stVersion ) != 0 )
            {
                return true;
            }

            EN_WEBUPDATE   updInterval  = (EN_WEBUPDATE)vInterval;
            DateTime  dtLastCheck = DateTime.FromBinary( (Int64)vLastCheck );

            // Example: weekly interval with the last check 8 days ago gives 8 > 7, so a check
            // runs; at exactly 7 days it does not, because the comparisons are strict.
            TimeSpan   timeDiff     = DateTime.Now - dtLastCheck;

            bool   bCheckNow     = false;
            switch ( updInterval )
            {
                case EN_WEBUPDATE.EW_DAILY:
                    if ( timeDiff.TotalHours > 24 )
                    {
                        bCheckNow = true;
                    }
                    break;

                case EN_WEBUPDATE.EW_EWEEKLY:
                    if ( timeDiff.TotalDays > 7 )
                    {
                        bCheckNow = true;
                    }
                    break;

                case EN_WEBUPDATE.EW_MONTHLY:
                    if ( timeDiff.TotalDays > 30 )
                    {
                        bCheckNow = true;
                    }
                    break;

                case EN_WEBUPDATE.EW_NEVER:
                    bCheckNow = false;
                    break;
            }

            return ( bCheckNow );
        }



        /// <summary>
        /// The 30-second delay keeps the check away from application startup. The last-check time
        /// is saved whenever a check was due, even when the page could not be read, so a failed
        /// check also waits a full interval before it is tried again.
        /// </summary>
        private void CheckNewVersionThread()
        {
            Thread.Sleep( 30000 );

            if ( IsVersionCheckNow() )
            {
                if ( IsNewVersionAvailable( m_stVersion ) )
                {
                    ShowCheckForUpdatesForm();
                }
                UpdateLastCheck();
            }
        }


        /// <summary>
        /// Overwrites the stored thread reference, so only the latest check thread is aborted by
        /// Dispose.
        /// </summary>
        private void CheckNewVersion()
        {
            ThreadStart ts = new ThreadStart( CheckNewVersionThread );
            m_threadCheckNewVersion = new Thread( ts );
            m_threadCheckNewVersion.IsBackground = true;
            m_threadCheckNewVersion.Start();
        }



        private delegate void ShowCheckForUpdatesFormCallback();

        /// <summary>
        /// When called from the check thread, it re-invokes itself on the parent control's UI
        /// thread and waits for it there. The dialog is created in a try block, and if construction
        /// fails it returns without showing anything.
        /// </summary>
        private void ShowCheckForUpdatesForm()
        {
            if ( m_ctrlParent != null && m_ctrlParent.InvokeRequired )
            {
                ShowCheckForUpdatesFormCallback d = new ShowCheckForUpdatesFormCallback( ShowCheckForUpdatesForm );
                m_ctrlParent.Invoke( d );
            }
            else
            {
                FormCheckUpdates frmCheckUpdates = null;
                try
                {
                    frmCheckUpdates = new FormCheckUpdates();
                }
                catch
                {
                    return;
                }

                frmCheckUpdates.Text = Process.GetCurrentProcess().MainWindowTitle + " - " + frmCheckUpdates.Text;
                frmCheckUpdates.Init( m_stURL_WebUpdate, m_ewUpdates );

                frmCheckUpdates.ShowDialog();

                // A changed interval is saved at once through UpdateLastCheck, which also resets
                // the last-check time, so the new interval is counted from now.
                if ( m_ewUpdates != frmCheckUpdates.WebUpdate )
                {
                    m_ewUpdates = frmCheckUpdates.WebUpdate;
                    UpdateLastCheck();
                }

                frmCheckUpdates.Dispose();
            }
        }



        /// <summary>
        /// Shows the dialog directly, on demand, with no interval or version test; the dialog
        /// receives the update URL and does its own work.
        /// </summary>
        private void onCheckForUpdates_click(object sender, EventArgs e)
        {
            ShowCheckForUpdatesForm();
        }

        #endregion
    }
}
