/*
 * Lists Internet Explorer add-ons found under four HKLM registry keys and lets the user view or
 * delete the selected one. Init starts a background thread that clears the list, calls AddToIEList
 * once per key, sorts, and restores the old selection. It goes through ListviewManagerThreadSafe,
 * so the worker never touches the list view directly, and ShowIECount marshals the total to the
 * main form's status bar. Each row's Tag holds an IEData with the entry's registry location, which
 * DeleteIEPlugin uses before calling Init again. The parent form must be a WinFortress, which
 * supplies file names, icons and confirmation dialogs.
 */
namespace WinFortress {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Diagnostics;
    using System.Windows.Forms;
    using System.Threading;
    using Microsoft.Win32;

    /// <summary>
    /// Page listing the installed Internet Explorer plug-ins.
    /// </summary>
    public class FrameIE : WCLPro.TransparentFrame
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private WCLPro.ButtonXP btn_Delete_IEPlug;
        private WCLPro.ListViewPro LV_IE;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.ColumnHeader columnHeader7;
        private System.Windows.Forms.ColumnHeader columnHeader8;
        private WCLPro.ButtonXP btn_Details_IE;
        private System.Windows.Forms.ToolTip toolTips;
        private WCLPro.TransparentLabel transparentLabel6;
        private WCLPro.ButtonXP Btn_Refresh_IE;
        /// <summary>
        /// Worker that fills the list. Init checks it so a second fill does not start while one
        /// runs, and Dispose hands it to GenericSupport.KillThread.
        /// </summary>
        private Thread m_threadIEList;

        public FrameIE()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                {
                    // The fill thread is handed to KillThread before the controls are disposed,
                    // since that thread adds items to LV_IE.
                    GenericSupport.KillThread(ref m_threadIEList);

                    if ( LV_IE != null )
                    {
                        // Sending a zero handle detaches the small image list attached in
                        // FrameIE_Load, which is a static of the main form rather than of this
                        // control.
                        Win32.SendMessage(LV_IE.Handle, Win32.LVM_SETIMAGELIST, Win32.LVSIL_SMALL, IntPtr.Zero);
                    }

                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Tells which registry key an entry came from. AddToIEList uses it to pick how the CLSID
        /// is found, its name fills the Type column, and DeleteIEPlugin uses it to choose between
        /// deleting a value and a subkey.
        /// </summary>
        public enum IE_Type {
            Extension,
            BHO,
            Toolbar,
            ExplorerBar
        }
        #region Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btn_Delete_IEPlug = new WCLPro.ButtonXP();
            this.LV_IE = new WCLPro.ListViewPro();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.btn_Details_IE = new WCLPro.ButtonXP();
            this.Btn_Refresh_IE = new WCLPro.ButtonXP();
            this.toolTips = new System.Windows.Forms.ToolTip(this.components);
            this.transparentLabel6 = new WCLPro.TransparentLabel();
            this.SuspendLayout();
            // 
            // btn_Delete_IEPlug
            // 
            this.btn_Delete_IEPlug.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Delete_IEPlug.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btn_Delete_IEPlug.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.btn_Delete_IEPlug.Image = null;
            this.btn_Delete_IEPlug.Location = new System.Drawing.Point(416, 320);
            this.btn_Delete_IEPlug.Name = "btn_Delete_IEPlug";
            this.btn_Delete_IEPlug.Padding = 5;
            this.btn_Delete_IEPlug.TabIndex = 7;
            this.btn_Delete_IEPlug.Text = "Delete";
            this.toolTips.SetToolTip(this.btn_Delete_IEPlug, "Delete Plug-in [Del]");
            this.btn_Delete_IEPlug.Click += new System.EventHandler(this.btn_Delete_IEPlug_Click);
            // 
            // LV_IE
            // 
            this.LV_IE.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.LV_IE.BackColor = System.Drawing.Color.WhiteSmoke;
            this.LV_IE.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader5,
            this.columnHeader6,
            this.columnHeader7,
            this.columnHeader8});
            this.LV_IE.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.LV_IE.FullRowSelect = true;
            this.LV_IE.HideSelection = false;
            this.LV_IE.Location = new System.Drawing.Point(8, 24);
            this.LV_IE.MultiSelect = false;
            this.LV_IE.Name = "LV_IE";
            this.LV_IE.Size = new System.Drawing.Size(484, 292);
            this.LV_IE.TabIndex = 4;
            this.LV_IE.View = System.Windows.Forms.View.Details;
            this.LV_IE.KeyDown += new System.Windows.Forms.KeyEventHandler(this.LV_IE_KeyDown);
            this.LV_IE.DoubleClick += new System.EventHandler(this.LV_IE_DoubleClick);
            this.LV_IE.SelectedIndexChanged += new System.EventHandler(this.LV_IE_SelectedIndexChanged);
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "File";
            this.columnHeader5.Width = 100;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "Name";
            this.columnHeader6.Width = 171;
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = "Type";
            this.columnHeader7.Width = 90;
            // 
            // columnHeader8
            // 
            this.columnHeader8.Text = "Company";
            this.columnHeader8.Width = 96;
            // 
            // btn_Details_IE
            // 
            this.btn_Details_IE.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btn_Details_IE.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btn_Details_IE.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.btn_Details_IE.Image = null;
            this.btn_Details_IE.Location = new System.Drawing.Point(8, 320);
            this.btn_Details_IE.Name = "btn_Details_IE";
            this.btn_Details_IE.Padding = 5;
            this.btn_Details_IE.TabIndex = 5;
            this.btn_Details_IE.Text = "Details";
            this.toolTips.SetToolTip(this.btn_Details_IE, "View details [Enter]");
            this.btn_Details_IE.Click += new System.EventHandler(this.btn_Details_IE_Click);
            // 
            // Btn_Refresh_IE
            // 
            this.Btn_Refresh_IE.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.Btn_Refresh_IE.BackColor = System.Drawing.Color.LightSteelBlue;
            this.Btn_Refresh_IE.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.Btn_Refresh_IE.Image = null;
            this.Btn_Refresh_IE.Location = new System.Drawing.Point(92, 320);
            this.Btn_Refresh_IE.Name = "Btn_Refresh_IE";
            this.Btn_Refresh_IE.Padding = 5;
            this.Btn_Refresh_IE.TabIndex = 6;
            this.Btn_Refresh_IE.Text = "Refresh";
            this.toolTips.SetToolTip(this.Btn_Refresh_IE, "Refresh list");
            this.Btn_Refresh_IE.Click += new System.EventHandler(this.Btn_Refresh_IE_Click);
            // 
            // transparentLabel6
            // 
            this.transparentLabel6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.transparentLabel6.BackColor = System.Drawing.Color.Transparent;
            this.transparentLabel6.Font = new System.Drawing.Font("Tahoma", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.transparentLabel6.Location = new System.Drawing.Point(10, 4);
            this.transparentLabel6.Name = "transparentLabel6";
            this.transparentLabel6.Size = new System.Drawing.Size(480, 16);
            this.transparentLabel6.TabIndex = 28;
            this.transparentLabel6.Text = "Plugins are gathered here...";
            this.transparentLabel6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.transparentLabel6.TransparentBk = true;
            // 
            // FrameIE
            // 
            this.Controls.Add(this.transparentLabel6);
            this.Controls.Add(this.btn_Delete_IEPlug);
            this.Controls.Add(this.LV_IE);
            this.Controls.Add(this.btn_Details_IE);
            this.Controls.Add(this.Btn_Refresh_IE);
            this.Name = "FrameIE";
            this.Size = new System.Drawing.Size(500, 350);
            this.Resize += new System.EventHandler(this.FrameIE_Resize);
            this.Load += new System.EventHandler(this.FrameIE_Load);
            this.ResumeLayout(false);

        }
        #endregion 

        public ListView lv { get { return LV_IE; } }
        private void btn_Delete_IEPlug_Click(object sender, System.EventArgs e)
        {
            DeleteIEPlugin();
        }
        private void LV_IE_DoubleClick(object sender, System.EventArgs e)
        {
            btn_Details_IE_Click(sender, e);
        }
        private void LV_IE_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // A null EventArgs is passed, which btn_Details_IE_Click does not read.
                btn_Details_IE_Click(sender, null);
            }

            if (e.KeyCode == Keys.Delete)
            {
                DeleteIEPlugin();
            }
        }
        private void btn_Details_IE_Click(object sender, System.EventArgs e)
        {
            FormIEDetail frmIEDetail = new FormIEDetail();
            frmIEDetail.Owner = this.ParentForm;
            frmIEDetail.ShowCurrentItem();
            // ShowDialog is modal, so Dispose runs only after the dialog closes.
            frmIEDetail.ShowDialog(this);
            frmIEDetail.Dispose();
        }
        public void Btn_Refresh_IE_Click(object sender, System.EventArgs e)
        {
            Init();            
        }
        
        /// <summary>
        /// Adds one row per subkey of stSubKey under rkRoot, or per value name if the key has no
        /// subkeys. If the key is missing, nothing is added. The columns are File, Name, Type and
        /// Company.
        /// </summary>
        void AddToIEList
            (
            RegistryKey rkRoot, 
            string stSubKey,
            IE_Type IEType,
            bool bDisabled
            ) 
        {
            WCLPro.ListViewPro lv = LV_IE;
            RegistryKey rk = rkRoot.OpenSubKey(stSubKey, false);
            
            if (rk == null)
            {
                return;
            }

            // row is reused for every entry; each of its four cells is assigned again before each
            // item is built (row[0] at the "Unknown" branch or from stFile).
            string[] row = new string[lv.Columns.Count];
            
            string[] str_array = rk.GetSubKeyNames();
            
            if (str_array.Length == 0)
            {
                // Fallback for keys that list entries as values. Example: values named "{A}" and
                // "" give one entry, "{A}", because the default value has an empty name and is
                // skipped below.
                str_array = rk.GetValueNames();
            }

            for (int i=0; i<str_array.Length; i++)
            {
                //value/subkey
                if (str_array[i].Length == 0)
                {
                    continue; //Skip on default value
                }
                string stKeyValue = string.Empty;
                string stCLSID = string.Empty;
                string stIcon = string.Empty;
                
                switch(IEType)
                {
                    // Extension subkeys give the CLSID from ClsidExtension or else BandCLSID, plus
                    // the Exec and Icon values; each missing value becomes empty. An empty CLSID
                    // skips the CLSID lookup, so Exec stays as the file path.
                    case IE_Type.Extension:
                        RegistryKey rkEx = rk.OpenSubKey(str_array[i]);
                        
                        stCLSID = (string) rkEx.GetValue("ClsidExtension");
                        if (stCLSID == null)
                            stCLSID = (string) rkEx.GetValue("BandCLSID");
                        if (stCLSID == null)
                            stCLSID = string.Empty;

                        stKeyValue = (string) rkEx.GetValue("Exec");

                        if (stKeyValue == null)
                            stKeyValue = string.Empty;

                        stIcon = (string) rkEx.GetValue("Icon");
                        if (stIcon == null)
                            stIcon = string.Empty;
                        

                        break;
                    case IE_Type.BHO:
                        // For this type and the two below, the entry's own name is its CLSID.
                        stCLSID = str_array[i];
                        break;
                    case IE_Type.Toolbar:
                    case IE_Type.ExplorerBar:
                        stCLSID = str_array[i];
                        break;
                }

                row[1] = stCLSID;
                row[2] = IEType.ToString();
                row[3] = string.Empty;
                IEData data = new IEData();

                // With a CLSID, the path becomes the default value of
                // HKCR\CLSID\{clsid}\InprocServer32, replacing any Exec value. If that key is
                // missing, a row with File and Company "Unknown", no icon and an empty file path
                // is added, and the loop moves on.
                if (stCLSID != null && stCLSID.Length > 0)
                {
                    string stDLLPath = "CLSID\\" + stCLSID + "\\InprocServer32\\";
                    RegistryKey rkIE = Registry.ClassesRoot.OpenSubKey(stDLLPath);

                    row[0] = "Unknown";
                    row[3] = "Unknown";
                    if (rkIE == null)
                    {
                        ListViewItem lvitem = new ListViewItem(row);
                        data.RegKeyRoot = rkRoot;
                        data.stRegSubKey = stSubKey;
                        data.stRegValue = str_array[i];
                        data.stRegSubKeyFull = stSubKey + "\\" + str_array[i];
                        data.stFilePath = "";
                        data.enIEType = IEType;
                        data.Description = row[1];
                        lvitem.Tag = data;
                        ListviewManagerThreadSafe.AddListViewItem(this, lv, lvitem);
                        continue;
                    } 
                    else
                    {
                        // May be null; the null checks below then leave the version, file name and
                        // icon lookups empty.
                        stKeyValue = (string)rkIE.GetValue("");
                    }
                }
                
                FileVersionInfo ver = null;
                try
                {
                    // GetVersionInfo throws on a bad or missing path. The catch leaves ver null,
                    // so Name stays the CLSID and Company stays "Unknown", or empty when there was
                    // no CLSID.
                    if (stKeyValue != null)
                        ver = FileVersionInfo.GetVersionInfo(stKeyValue);
                }
                catch
                {
                }

                string stFile = string.Empty;
                WinFortress mainForm = (WinFortress)this.ParentForm;
                // The File column comes from the main form's RetrieveExeName applied to the path;
                // an empty path leaves it empty.
                if (stKeyValue != null && stKeyValue.Length > 0)
                    mainForm.RetrieveExeName(stKeyValue, out stFile);
                
                row[0] = stFile;
                // Example: a CLSID whose DLL has ProductName "Foo" and an empty CompanyName shows
                // Name "Foo" and Company "Unknown".
                if (ver != null && ver.ProductName != null)
                {
                    if (ver.ProductName.Length != 0)
                    {
                        row[1] = ver.ProductName; //CLSID if no ProductName
                    }
                    if (ver.CompanyName != null && ver.CompanyName.Length != 0)
                    {
                        row[3] = ver.CompanyName;
                    }
                }
               
                if (stIcon == null || stIcon.Length == 0)
                {
                    // Without an Icon value, the icon is looked up from the DLL or Exec path
                    // itself.
                    stIcon = stKeyValue;
                }                
                ListViewItem Item = new ListViewItem(row);
                
                int iIcon;
                // When GetIcon fails the item is shown without an image.
                if (mainForm.GetIcon(stIcon, Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_USEFILEATTRIBUTES, out iIcon))
                {
                    Item.ImageIndex = iIcon;
                }
        
                // stRegSubKeyFull is what deletes a subkey entry, and stRegSubKey plus stRegValue
                // delete a toolbar value. Example: BHO {X} gives "...\Browser Helper Objects\{X}".
                data.RegKeyRoot = rkRoot;
                data.stRegSubKey = stSubKey;
                data.stRegValue = str_array[i];
                data.stRegSubKeyFull = stSubKey + "\\" + str_array[i];
                data.stFilePath = stKeyValue;
                data.enIEType = IEType;
                data.Description = row[1];
                Item.Tag = data;
                ListviewManagerThreadSafe.AddListViewItem(this, lv, Item);
            }            
        }

        /// <summary>
        /// Prints number of IE plugins in statusbar
        /// </summary>
        public void PreInit()
        {
            WinFortress mainForm = (WinFortress)this.ParentForm;
            ToolStripStatusLabel tsslIE = mainForm.tsslIE;
            // Shows a count of 0 before the first fill has run.
            tsslIE.Text = string.Format("IE plugins: {0}", 0);
        }

        private void InitThread()
        {
            // The selection is saved before clearing and restored by index, not by entry, so after
            // a deletion the row that moved into that position gets selected.
            int iSel = ListviewManagerThreadSafe.GetSelectedItem(this, LV_IE);

            ListviewManagerThreadSafe.BeginUpdate(this, LV_IE);            
            ListviewManagerThreadSafe.ClearItems(this, LV_IE);

            AddToIEList(Registry.LocalMachine,
                 "SOFTWARE\\Microsoft\\Internet Explorer\\Extensions",
                 IE_Type.Extension, false);
            
            AddToIEList(Registry.LocalMachine, 
                "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Browser Helper Objects", 
                IE_Type.BHO, false);
            
            AddToIEList(Registry.LocalMachine,
                 "SOFTWARE\\Microsoft\\Internet Explorer\\Explorer Bars",
                 IE_Type.ExplorerBar, false);
            
            AddToIEList(Registry.LocalMachine, 
                "SOFTWARE\\Microsoft\\Internet Explorer\\Toolbar", 
                IE_Type.Toolbar, false);

            ListviewManagerThreadSafe.Sort(this, LV_IE);
            // Sorting happens before EndUpdate, so the reload is drawn once.
            ListviewManagerThreadSafe.EndUpdate(this, LV_IE);            

            ListviewManagerThreadSafe.SetSelectedItem(this, LV_IE, iSel);
            
            // Runs on the worker thread, so ShowIECount has to marshal.
            ShowIECount();
        }

        private delegate void ShowIECountCallback();
        private void ShowIECount()
        {
            if (this.InvokeRequired)
            {
                ShowIECountCallback delShowIECount = new ShowIECountCallback(ShowIECount);
                // Invoke blocks the worker until the label is updated on the UI thread.
                this.Invoke(delShowIECount, new object[] { });
                return;
            }

            WinFortress mainForm = (WinFortress)this.ParentForm;
            ToolStripStatusLabel tsslIE = mainForm.tsslIE;
            tsslIE.Text = string.Format("IE plugins: {0}", LV_IE.Items.Count);
        }

        /// <summary>
        /// Init listview
        /// </summary>
        public void Init()
        {
            // A refresh asked for while a fill is still running is dropped, not queued.
            if (m_threadIEList != null && m_threadIEList.IsAlive)
            {
                return;
            }

            ThreadStart thrd = new ThreadStart(InitThread);
            m_threadIEList = new Thread(thrd);
            // As a background thread it does not keep the process alive at exit.
            m_threadIEList.IsBackground = true;
            m_threadIEList.Start();                
        }

        private void DeleteIEPlugin()
        {
            ListViewItem lvItem;
            WinFortress mainForm = (WinFortress)this.ParentForm;
            if (!mainForm.GetCurrentLVItem(out lvItem))
                return;

            // Nothing is deleted unless the main form's confirmation returns true.
            if (!mainForm.IsQuestionShowOk("Delete IE Plug-in", "Are you sure that you want to delete:\n", LV_IE))
                return;            

            IEData data = (IEData)lvItem.Tag;

            // Toolbar plug-ins are stored as values under a single key, so only the value is
            // deleted; every other type owns a subkey, which is removed whole. DeleteSubKey fails
            // if that subkey has children of its own; a failure (that, no rights, an entry already
            // gone) is shown.
            try
            {
                // Toolbar entries are values under one shared key, so only the value is removed.
                // The other types own a subkey, which is removed whole.
                if (data.enIEType != IE_Type.Toolbar)
                {
                    data.RegKeyRoot.DeleteSubKey(data.stRegSubKeyFull);
                }
                else
                {
                    RegistryKey rkTemp;
                    // Opened writable, which DeleteValue needs. The finally block closes it even
                    // when the deletion throws.
                    rkTemp = data.RegKeyRoot.OpenSubKey(data.stRegSubKey, true);
                    try
                    {
                        rkTemp.DeleteValue(data.stRegValue);
                    }
                    finally
                    {
                        rkTemp.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Can't delete IE Plug-in");
            }
            
            // The list is reloaded whether or not the deletion worked, so it matches the registry.
            Init();
        }

        private void LV_IE_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            bool bEnable = true;
            // Details and Delete are enabled only while a row is selected.
            if (LV_IE.SelectedItems.Count == 0)
            {
                bEnable = false;
            }
            btn_Details_IE.Enabled = bEnable;            
            btn_Delete_IEPlug.Enabled = bEnable;       
        }

        
        private void FrameIE_Load(object sender, System.EventArgs e)
        {
            // Attaches the main form's small image list, so the icon indices from GetIcon with
            // SHGFI_SYSICONINDEX index into it.
            Win32.SendMessage(LV_IE.Handle, Win32.LVM_SETIMAGELIST, Win32.LVSIL_SMALL, WinFortress.m_ipImageListSmall);                    
        }

        private void FrameIE_Resize(object sender, System.EventArgs e)
        {
            WinFortress mainForm = (WinFortress)this.ParentForm;
            mainForm.ChangeListViewColumnWidth(LV_IE);
            
        }

        public void LoadSkin()
        {
            WinFortress main = (WinFortress)this.ParentForm;
            // Skin colours are stored as ARGB integers. The list takes the background colour and
            // all three buttons take the button colour.
            Color col = System.Drawing.Color.FromArgb((int)main.SkinConfig.iColBk);
            LV_IE.BackColor = col;
            Color colBtn = System.Drawing.Color.FromArgb((int)main.SkinConfig.iColButtonBk);
            btn_Details_IE.BackColor = colBtn;
            Btn_Refresh_IE.BackColor = colBtn;
            btn_Delete_IEPlug.BackColor = colBtn;
        }
    }
}
