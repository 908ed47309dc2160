/*
 * Lists the programs Windows starts at logon and lets the user disable, re-enable, delete, kill or
 * start them. Entries come from the Run-family registry keys of both hives and from the user and
 * common startup folders. Disabling moves an entry instead of removing it: a registry value goes
 * under the program's own key below SOFTWARE, and a startup file goes into a folder under APPDATA,
 * and both places are listed again with the Disabled status. Init rebuilds the list on a
 * background thread, and the action handlers call it after a change. Each row carries an
 * AutorunData tag, and a non-null RegKeyRoot in it marks a registry entry rather than a file. The
 * parent form supplies confirmation prompts, exe name and path parsing, icons, process killing and
 * the status bar text.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Management;
using System.Diagnostics;
using WCLPro;
using Microsoft.Win32;

namespace WinFortress
{
    /// <summary>
    /// Summary description for FrameAutorun.
    /// </summary>
    public class FrameAutorun : WCLPro.TransparentFrame
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;



        /// <summary>
        /// Root-relative path of the program's own key where disabled registry entries are parked.
        /// InitThread lists its Run, Runonce, RunonceEx, RunServices and RunServicesOnce sub keys
        /// in both HKLM and HKCU as disabled entries.
        /// </summary>
        private const String m_cstProgDisabledKey = "SOFTWARE\\Tallatro.com\\WinFortress\\Startup\\";
        private const String m_cstProgFolder = "\\Tallatro.com\\WinFortress\\";
        /// <summary>
        /// Appended to the APPDATA variable to form the folder that holds files disabled from the
        /// user's startup folder. The trailing backslash lets a file name be concatenated directly.
        /// </summary>
        private String m_cstLocalStartupFolder = "\\Tallatro.com\\WinFortress\\Startup\\";
        /// <summary>
        /// Same for files disabled from the common startup folder. It also lies under the current
        /// user's APPDATA, not under an all-users location.
        /// </summary>
        private String m_cstAllUsersStartupFolder = "\\Tallatro.com\\WinFortress\\StartupALL\\";
        private ButtonXP btn_Autorun_KillProcess;
        private ButtonXP btn_Autorun_Remove;
        private ButtonXP btn_Autorun_Disable;
        private ListViewPro LV_Autorun;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        /// <summary>
        /// Filled by the constructor from the shell folder registry values, each with a trailing
        /// backslash, and read through Common_Startup and Local_Startup.
        /// </summary>
        private String m_stCommonStartup = String.Empty;
        private String m_stLocalStartup = String.Empty;
        private ButtonXP btn_Details_Autorun;
        private ButtonXP btn_refresh;
        private TransparentLabel transparentLabel6;
        private ToolTip TTips;
        /// <summary>
        /// Worker that rebuilds the list. Init checks it so only one rebuild runs at a time, and
        /// Dispose passes it to KillThread.
        /// </summary>
        private Thread m_threadAutorunList;

        public FrameAutorun()
        {
            InitializeComponent();

            // Reads the real startup folder paths from the Shell Folders keys: Common Startup from
            // HKLM and Startup from HKCU. A backslash is appended so later code can add a file
            // name directly, e.g. a folder ending in Startup becomes Startup\ and then
            // Startup\app.lnk.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders\");
            m_stCommonStartup = (String)rk.GetValue("Common Startup");
            m_stCommonStartup += "\\";
            rk = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders\");
            m_stLocalStartup = (String)rk.GetValue("Startup");
            m_stLocalStartup += "\\";
        }

        /// <summary>
        /// Exposes the entry list to code outside this frame as a plain ListView.
        /// </summary>
        public ListView lv
        {
            get { return this.LV_Autorun; }
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The listing thread is handled before the components are disposed, since it adds
                // items to LV_Autorun through the thread-safe helpers.
                GenericSupport.KillThread(ref m_threadAutorunList);
                if (components != null)
                {
                    if (this.LV_Autorun != null)
                    {
                        // Sends the same list view message as FrameAutorun_Load, with a zero
                        // handle in place of the shared small image list.
                        Win32.SendMessage(this.LV_Autorun.Handle, 0x1003u, 1, IntPtr.Zero);
                    }

                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btn_Autorun_KillProcess = new WCLPro.ButtonXP();
            this.btn_Autorun_Remove = new WCLPro.ButtonXP();
            this.btn_Autorun_Disable = new WCLPro.ButtonXP();
            this.LV_Autorun = new WCLPro.ListViewPro();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.btn_Details_Autorun = new WCLPro.ButtonXP();
            this.btn_refresh = new WCLPro.ButtonXP();
            this.transparentLabel6 = new WCLPro.TransparentLabel();
            this.TTips = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // btn_Autorun_KillProcess
            // 
            this.btn_Autorun_KillProcess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Autorun_KillProcess.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btn_Autorun_KillProcess.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btn_Autorun_KillProcess.Image = null;
            this.btn_Autorun_KillProcess.Location = new System.Drawing.Point(446, 320);
            this.btn_Autorun_KillProcess.Name = "btn_Autorun_KillProcess";
            this.btn_Autorun_KillProcess.Padding = 5;
            this.btn_Autorun_KillProcess.Size = new System.Drawing.Size(44, 23);
            this.btn_Autorun_KillProcess.TabIndex = 11;
            this.btn_Autorun_KillProcess.Text = "Kill";
            this.TTips.SetToolTip(this.btn_Autorun_KillProcess, "Kill process from memory");
            this.btn_Autorun_KillProcess.Click += new System.EventHandler(this.btn_Autorun_KillProcess_Click);
            // 
            // btn_Autorun_Remove
            // 
            this.btn_Autorun_Remove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Autorun_Remove.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btn_Autorun_Remove.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btn_Autorun_Remove.Image = null;
            this.btn_Autorun_Remove.Location = new System.Drawing.Point(380, 320);
            this.btn_Autorun_Remove.Name = "btn_Autorun_Remove";
            this.btn_Autorun_Remove.Padding = 5;
            this.btn_Autorun_Remove.Size = new System.Drawing.Size(60, 23);
            this.btn_Autorun_Remove.TabIndex = 10;
            this.btn_Autorun_Remove.Text = "Delete";
            this.TTips.SetToolTip(this.btn_Autorun_Remove, "Delete entry [Del]");
            this.btn_Autorun_Remove.Click += new System.EventHandler(this.btn_Autorun_Remove_Click);
            // 
            // btn_Autorun_Disable
            // 
            this.btn_Autorun_Disable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Autorun_Disable.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btn_Autorun_Disable.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btn_Autorun_Disable.Image = null;
            this.btn_Autorun_Disable.Location = new System.Drawing.Point(312, 320);
            this.btn_Autorun_Disable.Name = "btn_Autorun_Disable";
            this.btn_Autorun_Disable.Padding = 5;
            this.btn_Autorun_Disable.Size = new System.Drawing.Size(60, 23);
            this.btn_Autorun_Disable.TabIndex = 9;
            this.btn_Autorun_Disable.Text = "Disable";
            this.TTips.SetToolTip(this.btn_Autorun_Disable, "Disable entry");
            this.btn_Autorun_Disable.Click += new System.EventHandler(this.btn_Autorun_Disable_Click);
            // 
            // LV_Autorun
            // 
            this.LV_Autorun.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.LV_Autorun.BackColor = System.Drawing.Color.WhiteSmoke;
            this.LV_Autorun.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.LV_Autorun.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.LV_Autorun.FullRowSelect = true;
            this.LV_Autorun.HideSelection = false;
            this.LV_Autorun.Location = new System.Drawing.Point(8, 24);
            this.LV_Autorun.MultiSelect = false;
            this.LV_Autorun.Name = "LV_Autorun";
            this.LV_Autorun.Size = new System.Drawing.Size(484, 288);
            this.LV_Autorun.TabIndex = 6;
            this.LV_Autorun.View = System.Windows.Forms.View.Details;
            this.LV_Autorun.KeyDown += new System.Windows.Forms.KeyEventHandler(this.LV_Autorun_KeyDown);
            this.LV_Autorun.DoubleClick += new System.EventHandler(this.LV_Autorun_DoubleClick);
            this.LV_Autorun.SelectedIndexChanged += new System.EventHandler(this.LV_Autorun_SelectedIndexChanged);
            this.LV_Autorun.MouseUp += new System.Windows.Forms.MouseEventHandler(this.LV_Autorun_MouseUp);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 116;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Description";
            this.columnHeader2.Width = 177;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Process";
            this.columnHeader3.Width = 75;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Status";
            // 
            // btn_Details_Autorun
            // 
            this.btn_Details_Autorun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btn_Details_Autorun.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btn_Details_Autorun.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btn_Details_Autorun.Image = null;
            this.btn_Details_Autorun.Location = new System.Drawing.Point(8, 320);
            this.btn_Details_Autorun.Name = "btn_Details_Autorun";
            this.btn_Details_Autorun.Padding = 5;
            this.btn_Details_Autorun.Size = new System.Drawing.Size(60, 23);
            this.btn_Details_Autorun.TabIndex = 7;
            this.btn_Details_Autorun.Text = "Details";
            this.TTips.SetToolTip(this.btn_Details_Autorun, "View details [Enter]");
            this.btn_Details_Autorun.Click += new System.EventHandler(this.btn_Details_Autorun_Click);
            // 
            // btn_refresh
            // 
            this.btn_refresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btn_refresh.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btn_refresh.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btn_refresh.Image = null;
            this.btn_refresh.Location = new System.Drawing.Point(76, 320);
            this.btn_refresh.Name = "btn_refresh";
            this.btn_refresh.Padding = 5;
            this.btn_refresh.Size = new System.Drawing.Size(60, 23);
            this.btn_refresh.TabIndex = 8;
            this.btn_refresh.Text = "Refresh";
            this.TTips.SetToolTip(this.btn_refresh, "Refresh list");
            this.btn_refresh.Click += new System.EventHandler(this.btn_refresh_Click);
            // 
            // transparentLabel6
            // 
            this.transparentLabel6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.transparentLabel6.BackColor = System.Drawing.Color.Transparent;
            this.transparentLabel6.Font = new System.Drawing.Font("Tahoma", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.transparentLabel6.Location = new System.Drawing.Point(10, 4);
            this.transparentLabel6.Name = "transparentLabel6";
            this.transparentLabel6.Size = new System.Drawing.Size(480, 16);
            this.transparentLabel6.TabIndex = 30;
            this.transparentLabel6.Text = "Software started with windows startup are shown below...";
            this.transparentLabel6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.transparentLabel6.TransparentBk = true;
            // 
            // FrameAutorun
            // 
            this.Controls.Add(this.transparentLabel6);
            this.Controls.Add(this.btn_Autorun_KillProcess);
            this.Controls.Add(this.btn_Autorun_Remove);
            this.Controls.Add(this.btn_Autorun_Disable);
            this.Controls.Add(this.LV_Autorun);
            this.Controls.Add(this.btn_Details_Autorun);
            this.Controls.Add(this.btn_refresh);
            this.Name = "FrameAutorun";
            this.Size = new System.Drawing.Size(500, 350);
            this.Resize += new System.EventHandler(this.FrameAutorun_Resize);
            this.Load += new System.EventHandler(this.FrameAutorun_Load);
            this.ResumeLayout(false);

        }


        #endregion  //Component Designer generated code


        /// <summary>
        /// Acts as Kill or Start depending on the Process column, the same test
        /// LV_Autorun_SelectedIndexChanged uses to caption this button. An empty Process cell means
        /// no running process matched the entry's exe name when the list was built.
        /// </summary>
        private void btn_Autorun_KillProcess_Click(object sender, System.EventArgs e)
        {
            if (LV_Autorun.SelectedItems.Count == 0)
            {
                return;
            }


            int iSel = LV_Autorun.SelectedItems[0].Index;
            Boolean bIsRunning = true;
            if (LV_Autorun.Items[iSel].SubItems[2].Text.Length == 0)
            {
                bIsRunning = false;
            }

            WinFortress form = (WinFortress)base.ParentForm;

            if (bIsRunning == true)
            {
                // The parent form asks for confirmation, with the list passed to it. Declining
                // leaves everything as it is.
                if (form.IsQuestionShowOk("Kill Process", "Are you sure that you want to kill:\n", LV_Autorun) == false)
                {
                    return;
                }

                // Names come from the first column, the exe name found while listing. With
                // MultiSelect off, this array holds one name.
                String[] stProcessList = new String[LV_Autorun.SelectedItems.Count];
                int i;
                for (i = 0; i < LV_Autorun.SelectedItems.Count; i++)
                {
                    stProcessList[i] = LV_Autorun.SelectedItems[i].Text;
                }

                // After the parent form kills the named process, Init rebuilds the list so the
                // Process column and the button caption are refreshed.
                form.KillProcess(stProcessList);
                this.Init();
            }
            else
            {
                // The Start branch takes its entry from the parent form's GetCurrentItemData, not
                // from the list's selection.
                Object oData = null;
                form.GetCurrentItemData(out oData);
                AutorunData obj = (AutorunData)oData;

                // For a startup folder entry, Path is the file in the folder, which can be a
                // shortcut. For a registry entry, it is the path RetrieveExePath extracted from
                // the value.
                if (File.Exists(obj.Path) == false)
                {
                    MessageBox.Show(String.Format("The system cannot find the file specified: '{0}'", obj.Path), "File not found");
                    return;
                }

                System.Diagnostics.Process.Start(obj.Path, "");
                this.Init();
            }
        }
        /// <summary>
        /// Deletes the selected entry outright, after confirmation. The Delete key in the list also
        /// comes here.
        /// </summary>
        private void btn_Autorun_Remove_Click(object sender, System.EventArgs e)
        {
            WinFortress form = (WinFortress)base.ParentForm;

            if (this.LV_Autorun.SelectedItems.Count == 0)
            {
                return;
            }
            if (form.IsQuestionShowOk("Delete autorun item", "Are you sure that you want to delete:\n", LV_Autorun) == false)
            {
                return;
            }

            int iSel = this.LV_Autorun.SelectedItems[0].Index;
            ListViewItem liSel = this.LV_Autorun.Items[iSel];

            AutorunData obj = (AutorunData)liSel.Tag;

            // A registry entry loses its value in the key it was listed from, which is the
            // disabled key for a disabled entry. A file entry's Path is the file inside the
            // startup or backup folder, so for a shortcut the shortcut is deleted and its target
            // stays.
            if (obj.RegKeyRoot != null)
            {
                RegistryKey rk = obj.RegKeyRoot.OpenSubKey(obj.RegSubKey, true);
                rk.DeleteValue(obj.RegSubKeyValue);
            }
            else
            {
                File.Delete(obj.Path);
            }

            this.Init();

        }
        /// <summary>
        /// Moves the selected entry between its active place and its disabled place. The direction
        /// comes from the entry's current Disabled flag, which is passed to the mover.
        /// </summary>
        private void btn_Autorun_Disable_Click(object sender, System.EventArgs e)
        {
            if (LV_Autorun.SelectedItems.Count == 0)
            {
                return;
            }


            int iSel = LV_Autorun.SelectedItems[0].Index;

            ListViewItem liSel = LV_Autorun.Items[iSel];

            AutorunData obj = (AutorunData)liSel.Tag;

            if (obj.RegKeyRoot != null)
            {
                MoveStartupRegValueToDisabledKey(obj.RegKeyRoot, obj.RegSubKey, obj.RegSubKeyValue, obj.Disabled);
            }
            else
            {
                MoveStartupFileToDisabledFolder(obj.Path, obj.Disabled);
            }
            // Init rebuilds every row and tag from the registry and folders, so the status shown
            // afterwards comes from where the entry now lives.
            obj.Disabled = !obj.Disabled;
            this.Init();

        }
        public String Common_Startup
        {
            get
            {
                return m_stCommonStartup;
            }
        }
        public String Local_Startup
        {
            get
            {
                return m_stLocalStartup;
            }
        }
        private void LV_Autorun_DoubleClick(object sender, System.EventArgs e)
        {
            btn_Details_Autorun_Click(sender, e);
        }
        /// <summary>
        /// Enter opens the details dialog and Delete runs the delete handler, which still asks for
        /// confirmation. A null sender and null args are passed because neither handler reads them.
        /// </summary>
        private void LV_Autorun_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                btn_Details_Autorun_Click(null, null);
            }

            if (e.KeyCode == Keys.Delete)
            {
                btn_Autorun_Remove_Click(null, null);
            }
        }
        /// <summary>
        /// Shows the selected entry in a modal dialog. Owner is set before ShowCurrentItem runs.
        /// The form is disposed after it closes, because a form shown with ShowDialog is not
        /// disposed on close.
        /// </summary>
        private void btn_Details_Autorun_Click(object sender, System.EventArgs e)
        {
            FormAutorunDetail form = new FormAutorunDetail();
            form.Owner = this.ParentForm;
            form.ShowCurrentItem();
            form.ShowDialog(this);
            form.Dispose();
        }
        private void btn_refresh_Click(object sender, System.EventArgs e)
        {
            this.Init();
        }
        /// <summary>
        /// Fills the list with the Name property of every Win32_Process instance from WMI, e.g.
        /// explorer.exe. The list is cleared first, so it holds one snapshot, and the listing
        /// methods compare exe names to it ignoring case.
        /// </summary>
        private void GetProcessNameList(ref ArrayList list)
        {
            list.Clear();
            ManagementClass processes = new ManagementClass("Win32_Process");
            ManagementObjectCollection moc = processes.GetInstances();
            foreach (ManagementObject process in moc)
            {
                String stProcessName = process.Properties["Name"].Value.ToString();
                list.Add(stProcessName);
            }
            processes.Dispose();
        }
        /// <summary>
        /// Shows a startup count of zero in the parent form's status bar. ShowAutorunCount replaces
        /// it with the real count once a rebuild ends.
        /// </summary>
        public void PreInit()
        {
            WinFortress form = (WinFortress)base.ParentForm;
            form.tsslStartup.Text = String.Format("Startup: {0}", 0);
        }
        /// <summary>
        /// Runs on the worker thread started by Init. Running processes are read once up front and
        /// shared by all the add calls. The selected index is saved before the list is cleared and
        /// set again after sorting, so the same position is selected, not necessarily the same
        /// entry.
        /// </summary>
        private void InitThread()
        {
            ArrayList arrProclist = new ArrayList();
            GetProcessNameList(ref arrProclist);

            int iSelIndex = ListviewManagerThreadSafe.GetSelectedItem(this, LV_Autorun);

            ListviewManagerThreadSafe.BeginUpdate(this, LV_Autorun);
            ListviewManagerThreadSafe.ClearItems(this, LV_Autorun);

            // Each source is read on its own, and a key or folder that is missing adds nothing.
            // The last argument sets the Status column: true for the program's own disabled keys
            // and backup folders.
            AddToAutorunList(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\ModuleUsage\", arrProclist, false);

            AddToAutorunList(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\", arrProclist, false);
            AddToAutorunList(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Runonce\", arrProclist, false);
            AddToAutorunList(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnceEx\", arrProclist, false);
            AddToAutorunList(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunServices\", arrProclist, false);
            AddToAutorunList(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunServicesOnce\", arrProclist, false);

            AddToAutorunList(Registry.LocalMachine, m_cstProgDisabledKey + @"Run\", arrProclist, true);
            AddToAutorunList(Registry.LocalMachine, m_cstProgDisabledKey + @"Runonce\", arrProclist, true);
            AddToAutorunList(Registry.LocalMachine, m_cstProgDisabledKey + @"RunonceEx\", arrProclist, true);
            AddToAutorunList(Registry.LocalMachine, m_cstProgDisabledKey + @"RunServices\", arrProclist, true);
            AddToAutorunList(Registry.LocalMachine, m_cstProgDisabledKey + @"RunServicesOnce\", arrProclist, true);

            AddToAutorunList(Registry.CurrentUser, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\", arrProclist, false);
            AddToAutorunList(Registry.CurrentUser, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Runonce\", arrProclist, false);
            AddToAutorunList(Registry.CurrentUser, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnceEx\", arrProclist, false);
            AddToAutorunList(Registry.CurrentUser, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunServices\", arrProclist, false);
            AddToAutorunList(Registry.CurrentUser, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunServicesOnce\", arrProclist, false);

            AddToAutorunList(Registry.CurrentUser, m_cstProgDisabledKey + @"Run\", arrProclist, true);
            AddToAutorunList(Registry.CurrentUser, m_cstProgDisabledKey + @"Runonce\", arrProclist, true);
            AddToAutorunList(Registry.CurrentUser, m_cstProgDisabledKey + @"RunonceEx\", arrProclist, true);
            AddToAutorunList(Registry.CurrentUser, m_cstProgDisabledKey + @"RunServices\", arrProclist, true);
            AddToAutorunList(Registry.CurrentUser, m_cstProgDisabledKey + @"RunServicesOnce\", arrProclist, true);

            AddToAutorunList_startupMenu(Local_Startup, arrProclist, false);
            AddToAutorunList_startupMenu(Common_Startup, arrProclist, false);

            // Backup folders are built the same way MoveStartupFileToDisabledFolder builds them,
            // so files it moves there are found here.
            String[] stStartup = new String[2];
            stStartup[0] = Environment.GetEnvironmentVariable("APPDATA") + m_cstLocalStartupFolder;
            stStartup[1] = Environment.GetEnvironmentVariable("APPDATA") + m_cstAllUsersStartupFolder;

            AddToAutorunList_startupMenu(stStartup[0], arrProclist, true);
            AddToAutorunList_startupMenu(stStartup[1], arrProclist, true);

            ListviewManagerThreadSafe.Sort(this, LV_Autorun);
            ListviewManagerThreadSafe.EndUpdate(this, LV_Autorun);

            ListviewManagerThreadSafe.SetSelectedItem(this, LV_Autorun, iSelIndex);

            // The status bar count is the number of rows after the rebuild, enabled and disabled
            // together.
            ShowAutorunCount();
        }
        //delegate used for ThreadSafe calls to ShowAutorunCount()
        private delegate void ShowAutorunCountCallback();
        /// <summary>
        /// Called from the worker thread. When InvokeRequired is true, it re-runs itself on the UI
        /// thread through Invoke and returns, so the status text is set only on the thread that
        /// owns the controls.
        /// </summary>
        private void ShowAutorunCount()
        {
            if (this.InvokeRequired)
            {
                ShowAutorunCountCallback d = new ShowAutorunCountCallback(ShowAutorunCount);
                this.Invoke(d);
                return;
            }

            WinFortress form = (WinFortress)base.ParentForm;
            form.tsslStartup.Text = String.Format("Startup: {0}", this.LV_Autorun.Items.Count);
        }

        /// <summary>
        /// Starts a rebuild unless one is still running. A call made during a rebuild is dropped,
        /// not queued, so that rebuild's result stands. The thread is a background thread, so it
        /// does not keep the process alive on exit.
        /// </summary>
        public void Init()
        {
            if (m_threadAutorunList != null)
            {
                if (m_threadAutorunList.IsAlive == true)
                {
                    return;
                }
            }
            ThreadStart stbtStart = new ThreadStart(InitThread);
            m_threadAutorunList = new Thread(stbtStart);
            m_threadAutorunList.IsBackground = true;
            m_threadAutorunList.Start();
        }
        /// <summary>
        /// Adds one row per file in a startup folder. The row's name, description, icon and running
        /// test use the file itself or, for a .lnk, its resolved target. AutorunData.Path keeps the
        /// file in the folder, so disable, enable and delete act on the shortcut. RegKeyRoot stays
        /// null, which marks the row as a file entry.
        /// </summary>
        private void AddToAutorunList_startupMenu(String stStartupFolder, ArrayList arrProclist, Boolean bDisabled)
        {
            // One buffer is reused for every file, and each ListViewItem builds its own sub-items
            // from these strings when it is constructed.
            String[] stItemDesc = new String[LV_Autorun.Columns.Count];
            DirectoryInfo di = new DirectoryInfo(stStartupFolder);
            if (di.Exists == false)
            {
                return;
            }

            foreach (FileInfo f in di.GetFiles())
            {
                // Files with an .ini extension are skipped, which keeps desktop.ini out of the
                // list.
                if (String.Compare(f.Extension, ".ini", true) == 0)
                {
                    continue;
                }
                FileVersionInfo file_vers = null;
                String stFilePath = String.Empty;

                if (String.Compare(f.Extension, ".lnk", true) == 0)
                {
                    StringBuilder targetPath = new StringBuilder(1024);
                    // The shortcut's target is written into a 1024-character buffer.
                    ShortCuts.ResolveShortcut(f.FullName, targetPath, 1024);

                    stFilePath = targetPath.ToString();
                }
                else
                {
                    stFilePath = f.FullName;
                }

                try
                {
                    // A file whose version info can't be read, for example a shortcut whose target
                    // is missing, leaves file_vers null and gets no row.
                    file_vers = FileVersionInfo.GetVersionInfo(stFilePath);
                }
                catch
                {
                }
                if (file_vers != null)
                {
                    Boolean bIsRunning = false;
                    WinFortress form = (WinFortress)base.ParentForm;

                    String stExeName;
                    if (form.RetrieveExeName(stFilePath, out stExeName) == true)
                    {
                        int i;
                        for (i = 0; i < arrProclist.Count; i++)
                        {
                            // Case-insensitive match against the WMI process names. For example,
                            // app.exe and APP.EXE count as running.
                            if (String.Compare(stExeName, (String)arrProclist[i], true) == 0)
                            {
                                bIsRunning = true;
                                break;
                            }
                        }
                    }
                    stItemDesc[0] = stExeName;
                    stItemDesc[1] = file_vers.FileDescription;
                    // The Process column stays empty when no process matched, and the Kill/Start
                    // button tests for that emptiness.
                    stItemDesc[2] = (bIsRunning) ? "Running" : String.Empty;
                    stItemDesc[3] = bDisabled ? "Disabled" : "Enabled";

                    AutorunData obj = new AutorunData();
                    obj.Path = f.FullName;
                    obj.Disabled = bDisabled;
                    obj.Description = stItemDesc[1];

                    ListViewItem li = new ListViewItem(stItemDesc);
                    li.Tag = obj;

                    int iIconIndex;
                    // The icon index is requested with the system image list flags. A failed
                    // lookup leaves the item without an image index.
                    if (form.GetIcon(stFilePath, Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_USEFILEATTRIBUTES, out iIconIndex) == true)
                    {
                        li.ImageIndex = iIconIndex;
                    }

                    // Added through the thread-safe helper because this runs on the worker thread.
                    ListviewManagerThreadSafe.AddListViewItem(this, LV_Autorun, li);
                }
            }
        }
        /// <summary>
        /// Adds one row per named value in a run key, and a key that can't be opened adds nothing.
        /// Unlike folder rows, the Description column holds the value name. The tag records hive,
        /// sub key and value name so disable and delete can find the value again.
        /// </summary>
        private void AddToAutorunList(RegistryKey rkRunRoot, String stSubKey, ArrayList arrProclist, Boolean bDisabled)
        {
            RegistryKey rk = rkRunRoot.OpenSubKey(stSubKey, false);
            if (rk == null)
            {
                return;
            }

            String[] stItemDesc = new String[LV_Autorun.Columns.Count];

            String[] valnames = rk.GetValueNames();

            for (int i = 0; i < rk.ValueCount; i++)
            {
                // An empty name is the key's default value, which is not listed.
                if (valnames[i].Length == 0)
                {
                    continue;
                }
                // Every column is reset to Unknown, so a value whose exe name can't be retrieved
                // shows Unknown as its name and is never marked Running.
                for (int a = 0; a < stItemDesc.Length; a++)
                {
                    stItemDesc[a] = "Unknown";
                }
                String stExePath = (String)rk.GetValue(valnames[i]);
                stItemDesc[1] = valnames[i];

                String stExeName;
                Boolean bIsRunning = false;
                WinFortress form = (WinFortress)base.ParentForm;

                if (form.RetrieveExeName(stExePath, out stExeName) == true)
                {
                    stItemDesc[0] = stExeName;

                    int x;
                    for (x = 0; x < arrProclist.Count; x++)
                    {
                        if (String.Compare(stExeName, (String)arrProclist[x], true) == 0)
                        {
                            bIsRunning = true;
                            break;
                        }
                    }
                }

                stItemDesc[2] = (bIsRunning) ? "Running" : String.Empty;
                stItemDesc[3] = (bDisabled) ? "Disabled" : "Enabled";

                AutorunData obj = new AutorunData();
                // Keeping the hive object and the sub key string lets the handlers reopen this key
                // for writing later.
                obj.RegKeyRoot = rkRunRoot;
                obj.RegSubKey = stSubKey;
                obj.RegSubKeyValue = valnames[i];
                obj.Disabled = bDisabled;
                obj.Description = stItemDesc[1];

                // RetrieveExePath is applied after the name lookup used the raw value. Its result
                // feeds the icon lookup and the Start button.
                form.RetrieveExePath(ref stExePath);

                obj.Path = stExePath;

                ListViewItem li = new ListViewItem(stItemDesc);
                li.Tag = obj;

                int iIconIndex;
                if (form.GetIcon(stExePath, Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_USEFILEATTRIBUTES, out iIconIndex) == true)
                {
                    li.ImageIndex = iIconIndex;
                }

                ListviewManagerThreadSafe.AddListViewItem(this, LV_Autorun, li);
            }
        }
        /// <summary>
        /// Enables the four action buttons only while a row is selected. It captions two of them
        /// from the row: Enable or Disable from its Disabled flag, and Start or Kill from whether
        /// its Process column is empty.
        /// </summary>
        private void LV_Autorun_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            Boolean bEnable = true;
            if (LV_Autorun.SelectedItems.Count == 0)
            {
                bEnable = false;
            }

            btn_Autorun_KillProcess.Enabled = bEnable;
            btn_Autorun_Remove.Enabled = bEnable;
            btn_Autorun_Disable.Enabled = bEnable;
            btn_Details_Autorun.Enabled = bEnable;
            if (bEnable == false)
            {
                return;
            }
            int iSel = LV_Autorun.SelectedItems[0].Index;
            Boolean bIsRunning = true;
            if (LV_Autorun.Items[iSel].SubItems[2].Text.Length == 0)
            {
                bIsRunning = false;
            }

            ListViewItem liSel = LV_Autorun.Items[iSel];
            AutorunData obj = (AutorunData)liSel.Tag;

            btn_Autorun_Disable.Text = (obj.Disabled == true) ? "Enable" : "Disable";
            btn_Autorun_KillProcess.Text = (bIsRunning == true) ? "Kill" : "Start";

        }

        /// <summary>
        /// Moves a startup folder file to its backup folder (bDisabled false) or back to its
        /// startup folder (bDisabled true). The destination is the chosen folder plus the name
        /// RetrieveExeName yields for the file. Both folder strings end with a backslash, so e.g. a
        /// backup folder ending Startup\ and app.lnk give Startup\app.lnk. If RetrieveExeName
        /// fails, nothing is moved.
        /// </summary>
        private void MoveStartupFileToDisabledFolder(String stFilePath, Boolean bDisabled)
        {
            String[] strUserP = new String[2];
            strUserP[0] = Environment.GetEnvironmentVariable("USERPROFILE");
            strUserP[1] = Environment.GetEnvironmentVariable("ALLUSERSPROFILE");

            String stFullpath;
            String[] stStartupFolders = new String[2];
            stStartupFolders[0] = this.Local_Startup;
            stStartupFolders[1] = this.Common_Startup;

            String[] stStartupBackup = new String[2];
            stStartupBackup[0] = Environment.GetEnvironmentVariable("APPDATA") + m_cstLocalStartupFolder;
            stStartupBackup[1] = Environment.GetEnvironmentVariable("APPDATA") + m_cstAllUsersStartupFolder;

            String stMoveto = String.Empty;

            int i;
            // The index pairs each profile variable with a folder. Index 0 (USERPROFILE) goes with
            // the user's startup folder and its backup, and index 1 (ALLUSERSPROFILE) goes with
            // the common ones. An enabled file is matched by the first profile found inside its
            // path; a disabled one by its backup folder (in the full form the listing gives), as
            // both backups lie inside USERPROFILE.
            String[] stFrom = bDisabled ? Array.ConvertAll(stStartupBackup, Path.GetFullPath) : strUserP;
            for (i = 0; i < stFrom.Length; i++)
            {
                if (stFilePath.IndexOf(stFrom[i]) >= 0)
                {
                    // Disabling an enabled entry moves it into the backup folder, creating that
                    // folder if needed. Enabling a disabled entry moves it back to the real
                    // startup folder.
                    if (bDisabled == false)
                    {
                        stMoveto = stStartupBackup[i];
                        // CreateDirectory does nothing when the folder already exists, so
                        // disabling works the first time and on later calls.
                        DirectoryInfo diMoveto = Directory.CreateDirectory(stMoveto);
                        if (diMoveto == null)
                        {
                            MessageBox.Show("Can't create directory", "error");
                            return;
                        }
                    }
                    else
                    {
                        stMoveto = stStartupFolders[i];
                    }
                    break;
                }
            }

            String stName;
            WinFortress form = (WinFortress)base.ParentForm;
            if (form.RetrieveExeName(stFilePath, out stName) == false)
            {
                return;
            }
            stFullpath = stMoveto + stName;
            // File.Move throws if a file with that name is already at the destination.
            File.Move(stFilePath, stFullpath);

        }
        /// <summary>
        /// Moves a run value between a standard run key and the matching key under the program's
        /// disabled key, in the same hive. The value is written to the target first and deleted
        /// from the source last.
        /// </summary>
        private void MoveStartupRegValueToDisabledKey(RegistryKey rkRoot, String stSubKey, String stValueName, Boolean bDisabled)
        {
            RegistryKey rk = rkRoot.OpenSubKey(stSubKey, true);

            String stExePath = (String)rk.GetValue(stValueName);
            // Example: disabling a value from HKCU ...\CurrentVersion\Runonce\ fails the first
            // three tests and matches Runonce, so it lands in the disabled Runonce key. A
            // ModuleUsage sub key matches none of the names, so the value stays where it was.
            if (bDisabled == false)
            {
                RegistryKey rkDisabled = null;
                // The order of these tests matters. "Run" is a substring of the other names, and
                // "RunServices" and "Runonce" of "RunServicesOnce" and "RunOnceEx", so the longer
                // names must be tested first; registry names ignore case. "> 0" is enough here
                // because every sub key passed in begins with "SOFTWARE", so a match never sits at
                // index 0.
                if (stSubKey.IndexOf(@"RunServicesOnce", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    rkDisabled = rkRoot.CreateSubKey(m_cstProgDisabledKey + @"RunServicesOnce\");
                }
                else if (stSubKey.IndexOf(@"RunServices", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    rkDisabled = rkRoot.CreateSubKey(m_cstProgDisabledKey + @"RunServices\");
                }
                else if (stSubKey.IndexOf(@"RunOnceEx", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    rkDisabled = rkRoot.CreateSubKey(m_cstProgDisabledKey + @"RunonceEx\");
                }
                else if (stSubKey.IndexOf(@"Runonce", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    rkDisabled = rkRoot.CreateSubKey(m_cstProgDisabledKey + @"Runonce\");
                }
                else if (stSubKey.IndexOf(@"Run", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    rkDisabled = rkRoot.CreateSubKey(m_cstProgDisabledKey + @"Run\");
                }
                // Returning here skips both SetValue and the delete at the end, so an unmatched
                // value is neither copied nor removed.
                if (rkDisabled == null)
                {
                    return;
                }
                rkDisabled.SetValue(stValueName, stExePath);
            }
            else
            {
                RegistryKey rkDisabled = null;
                // This is the same longest-name-first test as above, mapping a disabled key back
                // to its standard Windows run key in the same hive, created if it is missing.
                if (stSubKey.IndexOf(@"RunServicesOnce", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    rkDisabled = rkRoot.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunServicesOnce\");
                }
                else if (stSubKey.IndexOf(@"RunServices", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    rkDisabled = rkRoot.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunServices\");
                }
                else if (stSubKey.IndexOf(@"RunOnceEx", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    rkDisabled = rkRoot.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnceEx\");
                }
                else if (stSubKey.IndexOf(@"Runonce", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    rkDisabled = rkRoot.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Runonce\");
                }
                else if (stSubKey.IndexOf(@"Run", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    rkDisabled = rkRoot.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\");
                }

                rkDisabled.SetValue(stValueName, stExePath);
            }
            // The source value is deleted only after its copy in the target key has been set.
            rk.DeleteValue(stValueName);
        }

        /// <summary>
        /// When the frame loads, a raw message passes the shared small image list handle from the
        /// parent form type to the list view. Dispose sends the same message with a zero handle.
        /// </summary>
        private void FrameAutorun_Load(object sender, System.EventArgs e)
        {
            Win32.SendMessage(this.LV_Autorun.Handle, 0x1003u, 1, WinFortress.m_ipImageListSmall);
        }

        /// <summary>
        /// The parent form recomputes the column widths whenever the frame resizes.
        /// </summary>
        private void FrameAutorun_Resize(object sender, System.EventArgs e)
        {
            WinFortress form = (WinFortress)base.ParentForm;
            form.ChangeListViewColumnWidth(LV_Autorun);
        }
        /// <summary>
        /// Applies the parent form's skin colors: the list background, and one shared background
        /// for all five buttons, each read as a packed ARGB integer.
        /// </summary>
        public void LoadSkin()
        {
            WinFortress form = (WinFortress)base.ParentForm;

            this.LV_Autorun.BackColor = Color.FromArgb(form.SkinConfig.iColBk);
            Color backColor = Color.FromArgb(form.SkinConfig.iColButtonBk);
            this.btn_Details_Autorun.BackColor = backColor;
            this.btn_refresh.BackColor = backColor;
            this.btn_Autorun_Disable.BackColor = backColor;
            this.btn_Autorun_Remove.BackColor = backColor;
            this.btn_Autorun_KillProcess.BackColor = backColor;
        }

        private void LV_Autorun_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }


    }
}
