using System;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace ObveVik
{
    /// <summary>
    /// Check for Updates: reads the update page for the announced version, tells whether it is
    /// newer than the running one, links to the page, and lets the user choose how often the
    /// automatic check runs (WebUpdate, saved by OnlineSupport when changed).
    /// </summary>
    public class FormCheckUpdates : Form
    {
        private string       m_stURL = string.Empty;
        private Label        lblStatus;
        private LinkLabel    linkPage;
        private ComboBox     cbInterval;
        private Button       btnOK;

        public FormCheckUpdates()
        {
            this.lblStatus  = new Label();
            this.linkPage   = new LinkLabel();
            this.cbInterval = new ComboBox();
            this.btnOK      = new Button();

            this.lblStatus.Location = new Point( 12, 12 );
            this.lblStatus.Size     = new Size( 316, 32 );
            this.lblStatus.Text     = "Checking for updates...";
            this.lblStatus.Name     = "lblStatus";
            this.linkPage.Location  = new Point( 12, 48 );
            this.linkPage.Size      = new Size( 316, 18 );
            this.linkPage.Text      = "Open the update page";
            this.linkPage.LinkClicked += new LinkLabelLinkClickedEventHandler( linkPage_LinkClicked );

            Label label = new Label();
            label.Text = "Check automatically:";
            label.Location = new Point( 12, 79 );
            label.Size = new Size( 120, 18 );
            this.cbInterval.DropDownStyle = ComboBoxStyle.DropDownList;
            // In the order of OnlineSupport.EN_WEBUPDATE, so the index is the value.
            this.cbInterval.Items.AddRange( new object[] { "Daily", "Weekly", "Monthly", "Never" } );
            this.cbInterval.Location = new Point( 136, 76 );
            this.cbInterval.Size     = new Size( 120, 21 );
            this.cbInterval.Name     = "cbInterval";

            this.btnOK.Text         = "OK";
            this.btnOK.Location     = new Point( 253, 108 );
            this.btnOK.DialogResult = DialogResult.OK;

            this.Controls.AddRange( new Control[] { lblStatus, linkPage, label, cbInterval, btnOK } );
            this.AcceptButton    = btnOK;
            this.CancelButton    = btnOK;
            this.ClientSize      = new Size( 340, 142 );
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox     = false;
            this.MinimizeBox     = false;
            this.StartPosition   = FormStartPosition.CenterScreen;
            this.Text            = "Check for Updates";
            this.Load           += new EventHandler( FormCheckUpdates_Load );
        }

        public void Init( string stURL, OnlineSupport.EN_WEBUPDATE ewUpdates )
        {
            m_stURL = stURL ?? string.Empty;
            cbInterval.SelectedIndex = (int)ewUpdates;
        }

        public OnlineSupport.EN_WEBUPDATE WebUpdate
        {
            get { return (OnlineSupport.EN_WEBUPDATE)cbInterval.SelectedIndex; }
        }

        private void FormCheckUpdates_Load( object sender, EventArgs e )
        {
            Thread thread = new Thread( new ThreadStart( CheckThread ) );
            thread.IsBackground = true;
            thread.Start();
        }

        private void CheckThread()
        {
            string stStatus = CheckNow();
            try
            {
                this.BeginInvoke( new MethodInvoker( delegate { lblStatus.Text = stStatus; } ) );
            }
            catch ( InvalidOperationException ) {}
        }

        // The page carries the version as OnlineSupport.IsNewVersionAvailable reads it.
        private string CheckNow()
        {
            string stPage;
            try
            {
                stPage = new WebClient().DownloadString( m_stURL );
            }
            catch
            {
                return "Could not check for updates. Please check your Internet connection";
            }
            Match match = Regex.Match( stPage, @"TALLATROTAG\s+LAST_VERSION\s*=\s*([\d.]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline );
            if ( !match.Success )
            {
                return "Could not check for updates";
            }

            FileVersionInfo fileVer = FileVersionInfo.GetVersionInfo( Assembly.GetEntryAssembly().Location );
            string stInstalled = String.Format( "{0}.{1}", fileVer.FileMajorPart, fileVer.FileMinorPart );
            Version verServer, verInstalled;
            if ( Version.TryParse( match.Groups[1].Value, out verServer )
                && Version.TryParse( stInstalled, out verInstalled )
                && verInstalled < verServer )
            {
                return String.Format( "A new version {0} is available (installed: {1})", match.Groups[1].Value, stInstalled );
            }
            return String.Format( "You have the latest version ({0})", stInstalled );
        }

        private void linkPage_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
        {
            Process.Start( m_stURL );
        }
    }
}
