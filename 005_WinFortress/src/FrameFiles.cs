/*
 * A Windows Forms panel that lets the user pick which logical drives and file extensions are
 * protected, sends that filter to a file-hook driver manager, and shows what the driver reports
 * back. The constructor builds the controls, the HTML log, the answer cache, the driver wrapper
 * and the manager; Init then fills the drive combo, loads or creates the two filter lists, loads
 * the driver and starts a 10 ms timer. Each tick settles at most one pending access request, from
 * prison rules, the cache or a user alert on its own thread, and then adds the driver's access
 * records to the list, the log and the counters. Each list edit saves the list through the parent
 * form and then re-sends both lists read back from storage. Dispose stops the timer, ends the
 * alert thread, answers pending requests with allow, unhooks and unloads the driver.
 */
namespace WinFortress
{
    using System;

    using WCLPro;
    using System.Text;
    using System.Collections;
    using System.Threading;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Diagnostics;
    using DriverManagement;
    using EN_ACCESS = DriverManagement.FileDriverManager.EN_ACCESS;
    using EN_FILE_FUNCTION = DriverManagement.FileDriverManager.EN_FILE_FUNCTION;
    using RECORD_FILE_WAIT = DriverManagement.FileDriverManager.RECORD_FILE_WAIT;
    using RECORD = DriverManagement.FileDriverManager.RECORD;

    /// <summary>
    /// Expects its ParentForm to be a WinFortress form; almost every handler casts ParentForm to it
    /// for filter storage, process lookup, config and icons.
    /// </summary>
    public class FrameFiles : TransparentFrame
    {
        /// <summary>
        /// Holds a drive root string with an icon index and a display name, both worked out once in
        /// the constructor. An empty root stands for the "My Computer" entry at the top of the
        /// drive combo.
        /// </summary>
        private class DriveInfo
        {
            /// <summary>
            /// The order of these values does not follow the Win32 drive type codes; GetDriveType
            /// maps each code by hand.
            /// </summary>
            public enum DType
            {
                CD = 0,
                Fixed,
                Removable,
                RemoteDisk,
                RAMDisk,
                Undefinded
            }

            private string m_letter;
            private int m_iIcon;
            private string m_name;

            public int Icon
            {
                get { return m_iIcon; }
            }

            /// <summary>
            /// Returns an index into imageListDrivesSmall, which has seven images (0 to 6). The
            /// empty root gives 0, and A:\ or B:\ give 1 before any drive type is queried; other
            /// drives are ranked by type. Callers that fill listViewDirs subtract 1, because
            /// imageListDrivesSmallProt has six images; a fixed "C:\" gets 2 in the combo and 1 in
            /// the protected list. RAM disks and unknown types both end at 6, or 5 after the shift.
            /// </summary>
            public static int GetIconIndex(string stDrive)
            {


                if (string.Compare(stDrive,"",true)==0) return 0;

                if (string.Compare(stDrive,"A:\\",true)==0) return 1;
                if (string.Compare(stDrive,"B:\\",true)==0) return 1;

                DType dType = GetDriveType(stDrive);

                if (dType == DType.CD)
                    return 3;
                if (dType == DType.Fixed)
                    return 2;
                if (dType == DType.Removable)
                    return 5;
                if (dType == DType.RemoteDisk)
                    return 4;
                if (dType == DType.RAMDisk)
                    return 6;

                return 6;
            }

            /// <summary>
            /// Each comparison makes a new Win32.GetDriveType call on the same root. Any result not
            /// listed here maps to Undefinded.
            /// </summary>
            public static DType GetDriveType(string drive)
            {
                if (Win32.GetDriveType(drive) == 0x00000005) return DType.CD;
                if (Win32.GetDriveType(drive) == 0x00000003) return DType.Fixed;
                if (Win32.GetDriveType(drive) == 0x00000002) return DType.Removable;
                if (Win32.GetDriveType(drive) == 0x00000004) return DType.RemoteDisk;
                if (Win32.GetDriveType(drive) == 0x00000006) return DType.RAMDisk;

                return DType.Undefinded;
            }
            /// <summary>
            /// Floppy roots get fixed names without a volume query. Other roots get the volume
            /// label from GetVolumeInformation into a 256-character buffer. A failed query returns
            /// an empty name, and so does a volume with no label.
            /// </summary>
            private string GetDriveName(string drive)
            {
                if (drive.Length==0)    return "My Computer";

                if (string.Compare(drive,"A:\\",true)==0)        return "3.5 Floppy";
                if (string.Compare(drive,"B:\\",true)==0)        return "Floppy";


                StringBuilder drivename = new StringBuilder(256);
                long serial_number = 0, a = 0, b = 0;
                StringBuilder buf = new StringBuilder(256);
                long is_ok = 0;
                is_ok = Win32.GetVolumeInformation(drive, drivename, 256, out serial_number,
                        out a, out b,
                        buf, 256);


                if (is_ok != 0)
                    return drivename.ToString();

                return "";
            }

            public string Letter
            {
                get { return m_letter; }
            }

            public string Name
            {
                get { return m_name; }
            }

            /// <summary>
            /// Name and icon are cached here, so the combo only shows new labels or drives after
            /// findLogicalDrives builds fresh DriveInfo objects.
            /// </summary>
            public DriveInfo(string strLetter)
            {
                m_letter = strLetter;
                m_iIcon = GetIconIndex(strLetter);
                m_name = GetDriveName(strLetter);
            }
        }

        /// <summary>
        /// File names given to the parent form's Filter_Save and Filter_Read: one for the protected
        /// drive list, one for the extension list.
        /// </summary>
        private const string m_cstFilenameDirs = "FileFilter_Dirs.dat";
        private const string m_cstFilenameExt = "FileFilter_Ext.dat";

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList imageListFiles;
        private System.Windows.Forms.ColumnHeader columnHeader09;
        private WCLPro.TransparentCheckBox cbLogToFile;
        private WCLPro.ButtonXP buttonXP_LogView;
        private WCLPro.ButtonXP buttonXP_LogClear;

        /// <summary>
        /// Counters shown in the status bar and the statistic labels. Processed adds every record
        /// that ReadFileLog reads, asked counts OnAsked events, and blocked counts records whose
        /// access is deny.
        /// </summary>
        private uint m_iFilesProcessed = 0;
        private uint m_iFilesAsked = 0;
        private uint m_iFilesBlocked = 0;
        /// <summary>
        /// Counts the ReadFileLog calls that returned at least one record, not the records
        /// themselves. UpdateHistoryMonitor plots it and sets it back to zero.
        /// </summary>
        private uint m_iFileMonitorItemsCount = 0;
        private LogFile m_logFile;
        private WCLPro.ButtonXP buttonXP_CachView;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private WCLPro.TransparentLabel transparentLabel6;
        private WCLPro.ButtonXP buttonXP_Refresh;
        private System.Windows.Forms.ComboBox comboBoxDrives;
        /// <summary>
        /// Indexed directly by DriveInfo.GetIconIndex when the combo draws its items.
        /// </summary>
        private System.Windows.Forms.ImageList imageListDrivesSmall;
        private WCLPro.TransparentGroupBoxXP transparentGroupBoxXP1;
        private WCLPro.LogMonitor logMonitor;
        private WCLPro.TransparentLabel tlBlockedRes;
        private WCLPro.TransparentLabel tlAskedRes;
        private WCLPro.TransparentLabel tlDetectedRes;
        private WCLPro.TransparentLabel tlBlocked;
        private WCLPro.TransparentLabel tlAsked;
        private WCLPro.TransparentLabel tlDetected;
        private WCLPro.TransparentGroupBoxXP transparentGroupBoxXP2;

        /// <summary>
        /// Six-image list for listViewDirs, indexed by GetIconIndex minus 1.
        /// </summary>
        private ImageList imageListDrivesSmallProt;
        private WCLPro.TransparentGroupBoxXP transparentGroupBoxXP3;
        private WCLPro.TransparentGroupBoxXP transparentGroupBoxXP4;
        private WCLPro.ButtonXP buttonXP_StatClear;

        /// <summary>
        /// Stores earlier allow or deny answers, keyed by program file name and by file path.
        /// FileHook_Check looks here before it shows an alert.
        /// </summary>
        private CacheContainer m_cache = null;

        /// <summary>
        /// The one alert thread. While it is alive, FileHook_Check skips pending requests and only
        /// reads the record log, so only one alert is shown at a time.
        /// </summary>
        private Thread m_threadAlert = null;
        /// <summary>
        /// Together with m_recWait, hands the request to the alert thread. ShowAlert sets both
        /// before it starts the thread.
        /// </summary>
        private EN_FILE_FUNCTION m_fileFunc = new EN_FILE_FUNCTION();

        private RECORD_FILE_WAIT m_recWait;

        /// <summary>
        /// Fires every 10 ms. Its SynchronizingObject is this control, so Elapsed runs on the UI
        /// thread.
        /// </summary>
        private System.Timers.Timer timerFileHook;
        private WCLPro.ListViewPro listViewFiles;
        private System.Windows.Forms.ColumnHeader columnHeader10;
        private System.Windows.Forms.ColumnHeader columnHeader11;

        /// <summary>
        /// Wrapper that loads FileHook.dll. The manager gets its Device only after loading
        /// succeeds.
        /// </summary>
        private DriverBase m_drvFile = null;
        private FileDriverManager m_drvManagerFile = null;
        private System.Windows.Forms.ToolTip toolTips;
        private WCLPro.ListViewPro listViewExtensions;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader9;
        private WCLPro.ButtonXP btn_RemoveFiles_Dir;
        private ButtonXP btn_AddFiles_Dir;
        private ButtonXP btn_AddFiles_Ext;
        private ButtonXP btn_RemoveFiles_Ext;
        private ListViewPro listViewDirs;
        private TextBox TB_Extension;
        private FileAlert m_fileAlertForm = null;
        /// <summary>
        /// Drag-out-to-remove state. ItemDrag sets the first flag, DragLeave sets the second, and
        /// QueryContinueDrag clears both when it acts on them.
        /// </summary>
        private bool m_bDirDeleteDrag = false;
        private bool m_bDirDeleteDragLeaved = false;
        /// <summary>
        /// DriveInfo objects in the same order as comboBoxDrives.Items. Index 0 is always the empty
        /// "My Computer" entry, so a combo index can be used on this list directly.
        /// </summary>
        private ArrayList m_availableDrivesList;
        /// <summary>
        /// Stops the timer first so no tick reaches the manager while it is shut down. It then
        /// detaches the image list that Load attached to listViewFiles with a raw message, ends the
        /// alert thread, and unloads the driver. All of this runs only when disposing and
        /// components is non-null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                timerFileHook.Enabled = false;
                if (listViewFiles != null)
                    Win32.SendMessage(listViewFiles.Handle, Win32.LVM_SETIMAGELIST,
                        Win32.LVSIL_SMALL, (IntPtr.Zero));

                GenericSupport.KillThread(ref m_threadAlert);

                UnloadDriver();
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Designer layout. Besides placing controls, it wires every event handler used below and
        /// sets the timer's 10 ms interval and synchronizing object.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrameFiles));
            this.timerFileHook = new System.Timers.Timer();
            this.listViewFiles = new WCLPro.ListViewPro();
            this.columnHeader10 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader09 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader11 = new System.Windows.Forms.ColumnHeader();
            this.toolTips = new System.Windows.Forms.ToolTip(this.components);
            this.buttonXP_LogView = new WCLPro.ButtonXP();
            this.buttonXP_LogClear = new WCLPro.ButtonXP();
            this.btn_RemoveFiles_Dir = new WCLPro.ButtonXP();
            this.btn_AddFiles_Dir = new WCLPro.ButtonXP();
            this.btn_AddFiles_Ext = new WCLPro.ButtonXP();
            this.btn_RemoveFiles_Ext = new WCLPro.ButtonXP();
            this.buttonXP_CachView = new WCLPro.ButtonXP();
            this.listViewDirs = new WCLPro.ListViewPro();
            this.columnHeader9 = new System.Windows.Forms.ColumnHeader();
            this.imageListDrivesSmallProt = new System.Windows.Forms.ImageList(this.components);
            this.listViewExtensions = new WCLPro.ListViewPro();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.imageListFiles = new System.Windows.Forms.ImageList(this.components);
            this.buttonXP_Refresh = new WCLPro.ButtonXP();
            this.comboBoxDrives = new System.Windows.Forms.ComboBox();
            this.TB_Extension = new System.Windows.Forms.TextBox();
            this.logMonitor = new WCLPro.LogMonitor();
            this.buttonXP_StatClear = new WCLPro.ButtonXP();
            this.cbLogToFile = new WCLPro.TransparentCheckBox();
            this.transparentLabel6 = new WCLPro.TransparentLabel();
            this.imageListDrivesSmall = new System.Windows.Forms.ImageList(this.components);
            this.transparentGroupBoxXP1 = new WCLPro.TransparentGroupBoxXP();
            this.tlBlockedRes = new WCLPro.TransparentLabel();
            this.tlAskedRes = new WCLPro.TransparentLabel();
            this.tlDetectedRes = new WCLPro.TransparentLabel();
            this.tlBlocked = new WCLPro.TransparentLabel();
            this.tlAsked = new WCLPro.TransparentLabel();
            this.tlDetected = new WCLPro.TransparentLabel();
            this.transparentGroupBoxXP2 = new WCLPro.TransparentGroupBoxXP();
            this.transparentGroupBoxXP3 = new WCLPro.TransparentGroupBoxXP();
            this.transparentGroupBoxXP4 = new WCLPro.TransparentGroupBoxXP();
            ((System.ComponentModel.ISupportInitialize)(this.timerFileHook)).BeginInit();
            this.SuspendLayout();
            // 
            // timerFileHook
            // 
            this.timerFileHook.Interval = 10;
            this.timerFileHook.SynchronizingObject = this;
            this.timerFileHook.Elapsed += new System.Timers.ElapsedEventHandler(this.timerFileHook_Elapsed);
            // 
            // listViewFiles
            // 
            this.listViewFiles.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.listViewFiles.BackColor = System.Drawing.Color.DarkSlateGray;
            this.listViewFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader10,
            this.columnHeader09,
            this.columnHeader2,
            this.columnHeader11});
            this.listViewFiles.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.listViewFiles.ForeColor = System.Drawing.Color.White;
            this.listViewFiles.FullRowSelect = true;
            this.listViewFiles.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewFiles.Location = new System.Drawing.Point(8, 272);
            this.listViewFiles.MultiSelect = false;
            this.listViewFiles.Name = "listViewFiles";
            this.listViewFiles.Size = new System.Drawing.Size(484, 144);
            this.listViewFiles.TabIndex = 9;
            this.toolTips.SetToolTip(this.listViewFiles, "Log Window");
            this.listViewFiles.UseCompatibleStateImageBehavior = false;
            this.listViewFiles.View = System.Windows.Forms.View.Details;
            this.listViewFiles.DoubleClick += new System.EventHandler(this.listViewFiles_DoubleClick);
            this.listViewFiles.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listViewFiles_MouseUp);
            // 
            // columnHeader10
            // 
            this.columnHeader10.Text = "Program";
            this.columnHeader10.Width = 100;
            // 
            // columnHeader09
            // 
            this.columnHeader09.Text = "Time";
            this.columnHeader09.Width = 50;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Access";
            this.columnHeader2.Width = 50;
            // 
            // columnHeader11
            // 
            this.columnHeader11.Text = "File changed";
            this.columnHeader11.Width = 260;
            // 
            // buttonXP_LogView
            // 
            this.buttonXP_LogView.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.buttonXP_LogView.BackColor = System.Drawing.Color.LightSteelBlue;
            this.buttonXP_LogView.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.buttonXP_LogView.Image = null;
            this.buttonXP_LogView.Location = new System.Drawing.Point(448, 422);
            this.buttonXP_LogView.Name = "buttonXP_LogView";
            this.buttonXP_LogView.Size = new System.Drawing.Size(20, 20);
            this.buttonXP_LogView.TabIndex = 26;
            this.toolTips.SetToolTip(this.buttonXP_LogView, "View Log File");
            this.buttonXP_LogView.UseVisualStyleBackColor = false;
            this.buttonXP_LogView.Click += new System.EventHandler(this.buttonXP_LogView_Click);
            // 
            // buttonXP_LogClear
            // 
            this.buttonXP_LogClear.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.buttonXP_LogClear.BackColor = System.Drawing.Color.LightSteelBlue;
            this.buttonXP_LogClear.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.buttonXP_LogClear.Image = null;
            this.buttonXP_LogClear.Location = new System.Drawing.Point(472, 422);
            this.buttonXP_LogClear.Name = "buttonXP_LogClear";
            this.buttonXP_LogClear.Size = new System.Drawing.Size(20, 20);
            this.buttonXP_LogClear.TabIndex = 25;
            this.toolTips.SetToolTip(this.buttonXP_LogClear, "Clear Log File");
            this.buttonXP_LogClear.UseVisualStyleBackColor = false;
            this.buttonXP_LogClear.Click += new System.EventHandler(this.buttonXP_LogClear_Click);
            // 
            // btn_RemoveFiles_Dir
            // 
            this.btn_RemoveFiles_Dir.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btn_RemoveFiles_Dir.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btn_RemoveFiles_Dir.Image = ((System.Drawing.Image)(resources.GetObject("btn_RemoveFiles_Dir.Image")));
            this.btn_RemoveFiles_Dir.Location = new System.Drawing.Point(204, 128);
            this.btn_RemoveFiles_Dir.Name = "btn_RemoveFiles_Dir";
            this.btn_RemoveFiles_Dir.Size = new System.Drawing.Size(20, 20);
            this.btn_RemoveFiles_Dir.TabIndex = 16;
            this.toolTips.SetToolTip(this.btn_RemoveFiles_Dir, "Delete [Del]");
            this.btn_RemoveFiles_Dir.UseVisualStyleBackColor = false;
            this.btn_RemoveFiles_Dir.Click += new System.EventHandler(this.btn_RemoveFiles_Dir_Click);
            // 
            // btn_AddFiles_Dir
            // 
            this.btn_AddFiles_Dir.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btn_AddFiles_Dir.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btn_AddFiles_Dir.Image = ((System.Drawing.Image)(resources.GetObject("btn_AddFiles_Dir.Image")));
            this.btn_AddFiles_Dir.Location = new System.Drawing.Point(180, 128);
            this.btn_AddFiles_Dir.Name = "btn_AddFiles_Dir";
            this.btn_AddFiles_Dir.Size = new System.Drawing.Size(20, 20);
            this.btn_AddFiles_Dir.TabIndex = 14;
            this.toolTips.SetToolTip(this.btn_AddFiles_Dir, "Add");
            this.btn_AddFiles_Dir.UseVisualStyleBackColor = false;
            this.btn_AddFiles_Dir.Click += new System.EventHandler(this.btn_AddFiles_Dir_Click);
            // 
            // btn_AddFiles_Ext
            // 
            this.btn_AddFiles_Ext.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btn_AddFiles_Ext.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btn_AddFiles_Ext.Image = null;
            this.btn_AddFiles_Ext.Location = new System.Drawing.Point(88, 240);
            this.btn_AddFiles_Ext.Name = "btn_AddFiles_Ext";
            this.btn_AddFiles_Ext.Size = new System.Drawing.Size(20, 20);
            this.btn_AddFiles_Ext.TabIndex = 21;
            this.toolTips.SetToolTip(this.btn_AddFiles_Ext, "Add [Enter]");
            this.btn_AddFiles_Ext.UseVisualStyleBackColor = false;
            this.btn_AddFiles_Ext.Click += new System.EventHandler(this.btn_AddFiles_Ext_Click);
            // 
            // btn_RemoveFiles_Ext
            // 
            this.btn_RemoveFiles_Ext.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btn_RemoveFiles_Ext.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btn_RemoveFiles_Ext.Image = null;
            this.btn_RemoveFiles_Ext.Location = new System.Drawing.Point(112, 240);
            this.btn_RemoveFiles_Ext.Name = "btn_RemoveFiles_Ext";
            this.btn_RemoveFiles_Ext.Size = new System.Drawing.Size(20, 20);
            this.btn_RemoveFiles_Ext.TabIndex = 22;
            this.toolTips.SetToolTip(this.btn_RemoveFiles_Ext, "Delete [Del]");
            this.btn_RemoveFiles_Ext.UseVisualStyleBackColor = false;
            this.btn_RemoveFiles_Ext.Click += new System.EventHandler(this.btn_RemoveFiles_Ext_Click);
            // 
            // buttonXP_CachView
            // 
            this.buttonXP_CachView.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.buttonXP_CachView.BackColor = System.Drawing.Color.LightSteelBlue;
            this.buttonXP_CachView.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.buttonXP_CachView.Image = null;
            this.buttonXP_CachView.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonXP_CachView.Location = new System.Drawing.Point(8, 422);
            this.buttonXP_CachView.Name = "buttonXP_CachView";
            this.buttonXP_CachView.Size = new System.Drawing.Size(64, 20);
            this.buttonXP_CachView.TabIndex = 28;
            this.buttonXP_CachView.Text = "Cache";
            this.buttonXP_CachView.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTips.SetToolTip(this.buttonXP_CachView, "View Cache");
            this.buttonXP_CachView.UseVisualStyleBackColor = false;
            this.buttonXP_CachView.Click += new System.EventHandler(this.buttonXP_CachView_Click);
            // 
            // listViewDirs
            // 
            this.listViewDirs.AllowDrop = true;
            this.listViewDirs.BackColor = System.Drawing.Color.WhiteSmoke;
            this.listViewDirs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader9});
            this.listViewDirs.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.listViewDirs.HideSelection = false;
            this.listViewDirs.Location = new System.Drawing.Point(12, 48);
            this.listViewDirs.MultiSelect = false;
            this.listViewDirs.Name = "listViewDirs";
            this.listViewDirs.Size = new System.Drawing.Size(212, 76);
            this.listViewDirs.SmallImageList = this.imageListDrivesSmallProt;
            this.listViewDirs.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewDirs.TabIndex = 17;
            this.toolTips.SetToolTip(this.listViewDirs, "Logical drives listed here will be protected to prevent changes to files. Drag a" +
        "nd Drop Supported (Drop in to add / Drag out to remove)");
            this.listViewDirs.UseCompatibleStateImageBehavior = false;
            this.listViewDirs.View = System.Windows.Forms.View.SmallIcon;
            this.listViewDirs.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.listViewDirs_QueryContinueDrag);
            this.listViewDirs.DragEnter += new System.Windows.Forms.DragEventHandler(this.listViewDirs_DragEnter);
            this.listViewDirs.DragDrop += new System.Windows.Forms.DragEventHandler(this.listViewDirs_DragDrop);
            this.listViewDirs.DragLeave += new System.EventHandler(this.listViewDirs_DragLeave);
            this.listViewDirs.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewDirs_KeyDown);
            this.listViewDirs.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.listViewDirs_ItemDrag);
            // 
            // columnHeader9
            // 
            this.columnHeader9.Text = "Logical drives";
            this.columnHeader9.Width = 200;
            // 
            // imageListDrivesSmallProt
            // 
            this.imageListDrivesSmallProt.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListDrivesSmallProt.ImageStream")));
            this.imageListDrivesSmallProt.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListDrivesSmallProt.Images.SetKeyName(0, "");
            this.imageListDrivesSmallProt.Images.SetKeyName(1, "");
            this.imageListDrivesSmallProt.Images.SetKeyName(2, "");
            this.imageListDrivesSmallProt.Images.SetKeyName(3, "");
            this.imageListDrivesSmallProt.Images.SetKeyName(4, "");
            this.imageListDrivesSmallProt.Images.SetKeyName(5, "");
            // 
            // listViewExtensions
            // 
            this.listViewExtensions.BackColor = System.Drawing.Color.WhiteSmoke;
            this.listViewExtensions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listViewExtensions.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.listViewExtensions.HideSelection = false;
            this.listViewExtensions.Location = new System.Drawing.Point(12, 176);
            this.listViewExtensions.MultiSelect = false;
            this.listViewExtensions.Name = "listViewExtensions";
            this.listViewExtensions.Size = new System.Drawing.Size(212, 60);
            this.listViewExtensions.SmallImageList = this.imageListFiles;
            this.listViewExtensions.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewExtensions.TabIndex = 19;

            this.toolTips.SetToolTip(this.listViewExtensions, "All files with following extensions in protected drives will be protected");
            this.listViewExtensions.UseCompatibleStateImageBehavior = false;
            this.listViewExtensions.View = System.Windows.Forms.View.List;
            this.listViewExtensions.SelectedIndexChanged += new System.EventHandler(this.listViewExtensions_SelectedIndexChanged);
            this.listViewExtensions.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewExtensions_KeyDown);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Extensions";
            this.columnHeader1.Width = 50;
            // 
            // imageListFiles
            // 
            this.imageListFiles.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListFiles.ImageStream")));
            this.imageListFiles.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListFiles.Images.SetKeyName(0, "");
            this.imageListFiles.Images.SetKeyName(1, "");
            // 
            // buttonXP_Refresh
            // 
            this.buttonXP_Refresh.BackColor = System.Drawing.Color.LightSteelBlue;
            this.buttonXP_Refresh.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.buttonXP_Refresh.Image = null;
            this.buttonXP_Refresh.Location = new System.Drawing.Point(12, 128);
            this.buttonXP_Refresh.Name = "buttonXP_Refresh";
            this.buttonXP_Refresh.Size = new System.Drawing.Size(20, 20);
            this.buttonXP_Refresh.TabIndex = 31;
            this.toolTips.SetToolTip(this.buttonXP_Refresh, "Refresh");
            this.buttonXP_Refresh.UseVisualStyleBackColor = false;
            this.buttonXP_Refresh.Click += new System.EventHandler(this.buttonXP_Refresh_Click);
            // 
            // comboBoxDrives
            // 
            this.comboBoxDrives.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBoxDrives.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDrives.Location = new System.Drawing.Point(36, 128);
            this.comboBoxDrives.Name = "comboBoxDrives";
            this.comboBoxDrives.Size = new System.Drawing.Size(140, 21);
            this.comboBoxDrives.TabIndex = 30;
            this.toolTips.SetToolTip(this.comboBoxDrives, "Logical drives available");
            this.comboBoxDrives.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxDrives_DrawItem);
            // 
            // TB_Extension
            // 
            this.TB_Extension.BackColor = System.Drawing.Color.WhiteSmoke;
            this.TB_Extension.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.TB_Extension.Location = new System.Drawing.Point(12, 240);
            this.TB_Extension.Name = "TB_Extension";
            this.TB_Extension.Size = new System.Drawing.Size(68, 21);
            this.TB_Extension.TabIndex = 20;
            this.toolTips.SetToolTip(this.TB_Extension, "Enter file extension here");
            this.TB_Extension.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TB_Extension_KeyDown);
            // 
            // logMonitor
            // 
            this.logMonitor.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.logMonitor.Location = new System.Drawing.Point(232, 48);
            this.logMonitor.Name = "logMonitor";
            this.logMonitor.Size = new System.Drawing.Size(260, 72);
            this.logMonitor.TabIndex = 35;
            this.toolTips.SetToolTip(this.logMonitor, "File History");
            // 
            // buttonXP_StatClear
            // 
            this.buttonXP_StatClear.BackColor = System.Drawing.Color.LightSteelBlue;
            this.buttonXP_StatClear.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.buttonXP_StatClear.Image = null;
            this.buttonXP_StatClear.Location = new System.Drawing.Point(300, 240);
            this.buttonXP_StatClear.Name = "buttonXP_StatClear";
            this.buttonXP_StatClear.Size = new System.Drawing.Size(64, 20);
            this.buttonXP_StatClear.TabIndex = 51;
            this.buttonXP_StatClear.Text = "Clear";
            this.toolTips.SetToolTip(this.buttonXP_StatClear, "Clear statistic");
            this.buttonXP_StatClear.UseVisualStyleBackColor = false;
            this.buttonXP_StatClear.Click += new System.EventHandler(this.buttonXP_StatClear_Click);
            // 
            // cbLogToFile
            // 
            this.cbLogToFile.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.cbLogToFile.Checked = true;
            this.cbLogToFile.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbLogToFile.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cbLogToFile.Location = new System.Drawing.Point(368, 426);
            this.cbLogToFile.Name = "cbLogToFile";
            this.cbLogToFile.Size = new System.Drawing.Size(72, 16);
            this.cbLogToFile.TabIndex = 27;
            this.cbLogToFile.Text = "Log Files";
            this.cbLogToFile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cbLogToFile.UseVisualStyleBackColor = false;
            this.cbLogToFile.CheckedChanged += new System.EventHandler(this.cbLogToFile_CheckedChanged);
            // 
            // transparentLabel6
            // 
            this.transparentLabel6.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.transparentLabel6.BackColor = System.Drawing.Color.Transparent;
            this.transparentLabel6.Font = new System.Drawing.Font("Tahoma", 8.25F, (System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic), System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.transparentLabel6.Location = new System.Drawing.Point(10, 4);
            this.transparentLabel6.Name = "transparentLabel6";
            this.transparentLabel6.Size = new System.Drawing.Size(480, 16);
            this.transparentLabel6.TabIndex = 29;
            this.transparentLabel6.Text = "File Monitor will protect any drive for you...";
            this.transparentLabel6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.transparentLabel6.TransparentBk = true;
            // 
            // imageListDrivesSmall
            // 
            this.imageListDrivesSmall.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListDrivesSmall.ImageStream")));
            this.imageListDrivesSmall.TransparentColor = System.Drawing.Color.White;
            this.imageListDrivesSmall.Images.SetKeyName(0, "");
            this.imageListDrivesSmall.Images.SetKeyName(1, "");
            this.imageListDrivesSmall.Images.SetKeyName(2, "");
            this.imageListDrivesSmall.Images.SetKeyName(3, "");
            this.imageListDrivesSmall.Images.SetKeyName(4, "");
            this.imageListDrivesSmall.Images.SetKeyName(5, "");
            this.imageListDrivesSmall.Images.SetKeyName(6, "");
            // 
            // transparentGroupBoxXP1
            // 
            this.transparentGroupBoxXP1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.transparentGroupBoxXP1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.transparentGroupBoxXP1.LineColor = System.Drawing.SystemColors.GrayText;
            this.transparentGroupBoxXP1.Location = new System.Drawing.Point(232, 28);
            this.transparentGroupBoxXP1.Name = "transparentGroupBoxXP1";
            this.transparentGroupBoxXP1.Size = new System.Drawing.Size(260, 16);
            this.transparentGroupBoxXP1.TabIndex = 36;
            this.transparentGroupBoxXP1.TabStop = false;
            this.transparentGroupBoxXP1.Text = "File Usage History";
            this.transparentGroupBoxXP1.TextColor = System.Drawing.SystemColors.Highlight;
            // 
            // tlBlockedRes
            // 
            this.tlBlockedRes.BackColor = System.Drawing.Color.Transparent;
            this.tlBlockedRes.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tlBlockedRes.ForeColor = System.Drawing.SystemColors.ControlText;
            this.tlBlockedRes.Location = new System.Drawing.Point(332, 220);
            this.tlBlockedRes.Name = "tlBlockedRes";
            this.tlBlockedRes.Size = new System.Drawing.Size(68, 16);
            this.tlBlockedRes.TabIndex = 48;
            this.tlBlockedRes.Text = "0";
            this.tlBlockedRes.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tlBlockedRes.TransparentBk = true;
            // 
            // tlAskedRes
            // 
            this.tlAskedRes.BackColor = System.Drawing.Color.Transparent;
            this.tlAskedRes.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tlAskedRes.ForeColor = System.Drawing.SystemColors.ControlText;
            this.tlAskedRes.Location = new System.Drawing.Point(332, 200);
            this.tlAskedRes.Name = "tlAskedRes";
            this.tlAskedRes.Size = new System.Drawing.Size(68, 16);
            this.tlAskedRes.TabIndex = 47;
            this.tlAskedRes.Text = "0";
            this.tlAskedRes.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tlAskedRes.TransparentBk = true;
            // 
            // tlDetectedRes
            // 
            this.tlDetectedRes.BackColor = System.Drawing.Color.Transparent;
            this.tlDetectedRes.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tlDetectedRes.ForeColor = System.Drawing.SystemColors.ControlText;
            this.tlDetectedRes.Location = new System.Drawing.Point(332, 180);
            this.tlDetectedRes.Name = "tlDetectedRes";
            this.tlDetectedRes.Size = new System.Drawing.Size(68, 16);
            this.tlDetectedRes.TabIndex = 46;
            this.tlDetectedRes.Text = "0";
            this.tlDetectedRes.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tlDetectedRes.TransparentBk = true;
            // 
            // tlBlocked
            // 
            this.tlBlocked.BackColor = System.Drawing.Color.Transparent;
            this.tlBlocked.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tlBlocked.Location = new System.Drawing.Point(268, 220);
            this.tlBlocked.Name = "tlBlocked";
            this.tlBlocked.Size = new System.Drawing.Size(60, 16);
            this.tlBlocked.TabIndex = 45;
            this.tlBlocked.Text = "Blocked:";
            this.tlBlocked.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.tlBlocked.TransparentBk = true;
            // 
            // tlAsked
            // 
            this.tlAsked.BackColor = System.Drawing.Color.Transparent;
            this.tlAsked.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tlAsked.Location = new System.Drawing.Point(268, 200);
            this.tlAsked.Name = "tlAsked";
            this.tlAsked.Size = new System.Drawing.Size(60, 16);
            this.tlAsked.TabIndex = 44;
            this.tlAsked.Text = "Asked:";
            this.tlAsked.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.tlAsked.TransparentBk = true;
            // 
            // tlDetected
            // 
            this.tlDetected.BackColor = System.Drawing.Color.Transparent;
            this.tlDetected.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tlDetected.Location = new System.Drawing.Point(268, 180);
            this.tlDetected.Name = "tlDetected";
            this.tlDetected.Size = new System.Drawing.Size(60, 16);
            this.tlDetected.TabIndex = 43;
            this.tlDetected.Text = "Detected:";
            this.tlDetected.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.tlDetected.TransparentBk = true;
            // 
            // transparentGroupBoxXP2
            // 
            this.transparentGroupBoxXP2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.transparentGroupBoxXP2.ForeColor = System.Drawing.SystemColors.Control;
            this.transparentGroupBoxXP2.LineColor = System.Drawing.SystemColors.GrayText;
            this.transparentGroupBoxXP2.Location = new System.Drawing.Point(236, 160);
            this.transparentGroupBoxXP2.Name = "transparentGroupBoxXP2";
            this.transparentGroupBoxXP2.Size = new System.Drawing.Size(200, 16);
            this.transparentGroupBoxXP2.TabIndex = 42;
            this.transparentGroupBoxXP2.TabStop = false;
            this.transparentGroupBoxXP2.Text = "File statistic";
            this.transparentGroupBoxXP2.TextColor = System.Drawing.SystemColors.Highlight;
            // 
            // transparentGroupBoxXP3
            // 
            this.transparentGroupBoxXP3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.transparentGroupBoxXP3.ForeColor = System.Drawing.SystemColors.Control;
            this.transparentGroupBoxXP3.LineColor = System.Drawing.SystemColors.GrayText;
            this.transparentGroupBoxXP3.Location = new System.Drawing.Point(12, 160);
            this.transparentGroupBoxXP3.Name = "transparentGroupBoxXP3";
            this.transparentGroupBoxXP3.Size = new System.Drawing.Size(212, 16);
            this.transparentGroupBoxXP3.TabIndex = 49;
            this.transparentGroupBoxXP3.TabStop = false;
            this.transparentGroupBoxXP3.Text = "File extensions";
            this.transparentGroupBoxXP3.TextColor = System.Drawing.SystemColors.Highlight;
            // 
            // transparentGroupBoxXP4
            // 
            this.transparentGroupBoxXP4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.transparentGroupBoxXP4.ForeColor = System.Drawing.SystemColors.Control;
            this.transparentGroupBoxXP4.LineColor = System.Drawing.SystemColors.GrayText;
            this.transparentGroupBoxXP4.Location = new System.Drawing.Point(12, 28);
            this.transparentGroupBoxXP4.Name = "transparentGroupBoxXP4";
            this.transparentGroupBoxXP4.Size = new System.Drawing.Size(212, 16);
            this.transparentGroupBoxXP4.TabIndex = 50;
            this.transparentGroupBoxXP4.TabStop = false;
            this.transparentGroupBoxXP4.Text = "Logical Drives";
            this.transparentGroupBoxXP4.TextColor = System.Drawing.SystemColors.Highlight;
            // 
            // FrameFiles
            // 
            this.Controls.Add(this.buttonXP_StatClear);
            this.Controls.Add(this.transparentGroupBoxXP4);
            this.Controls.Add(this.transparentGroupBoxXP3);
            this.Controls.Add(this.tlBlockedRes);
            this.Controls.Add(this.tlAskedRes);
            this.Controls.Add(this.tlDetectedRes);
            this.Controls.Add(this.tlBlocked);
            this.Controls.Add(this.tlAsked);
            this.Controls.Add(this.tlDetected);
            this.Controls.Add(this.transparentGroupBoxXP2);
            this.Controls.Add(this.transparentGroupBoxXP1);
            this.Controls.Add(this.logMonitor);
            this.Controls.Add(this.buttonXP_Refresh);
            this.Controls.Add(this.comboBoxDrives);
            this.Controls.Add(this.transparentLabel6);
            this.Controls.Add(this.buttonXP_CachView);
            this.Controls.Add(this.cbLogToFile);
            this.Controls.Add(this.buttonXP_LogView);
            this.Controls.Add(this.buttonXP_LogClear);
            this.Controls.Add(this.btn_RemoveFiles_Ext);
            this.Controls.Add(this.btn_AddFiles_Ext);
            this.Controls.Add(this.TB_Extension);
            this.Controls.Add(this.listViewExtensions);
            this.Controls.Add(this.listViewDirs);
            this.Controls.Add(this.btn_RemoveFiles_Dir);
            this.Controls.Add(this.btn_AddFiles_Dir);
            this.Controls.Add(this.listViewFiles);
            this.Name = "FrameFiles";
            this.Size = new System.Drawing.Size(500, 452);
            this.Load += new System.EventHandler(this.FrameFiles_Load);
            this.Resize += new System.EventHandler(this.FrameFiles_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.timerFileHook)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// InitializeComponent must run before InitLogFile, which reads cbLogToFile and the
        /// listViewFiles columns. The designer checks that box, so a log file is always created
        /// here. The driver is not loaded here; Init does that.
        /// </summary>
        public FrameFiles()
        {
            InitializeComponent();
            InitLogFile();

            m_availableDrivesList = new ArrayList();
           
            m_cache = new CacheContainer(Application.StartupPath + @"\Data", @"\FileCache.xml");

            m_drvFile = new DriverBase("FileHook", Application.StartupPath + @"\FileHook.dll");

            m_drvManagerFile = new FileDriverManager();
            // Removed again in UnloadDriver before the manager is unhooked.
            m_drvManagerFile.OnAskedEvent += new FileDriverManager.Handler(OnAsked);
        }

        public CacheContainer Cache
        {
            get { return m_cache; }
        }

        public FileDriverManager FileDriverMan
        {
            get { return m_drvManagerFile; }
        }

        /// <summary>
        /// Builds the HTML log with the same column headers as listViewFiles, so each log row lines
        /// up with the four cells ReadFileLog builds. If the box is unchecked, m_logFile is not
        /// created.
        /// </summary>
        private void InitLogFile()
        {
            if (!cbLogToFile.Checked) return;
            string[] chColumns = new string[listViewFiles.Columns.Count];

            for (int i = 0; i < chColumns.Length; i++)
                chColumns[i] = listViewFiles.Columns[i].Text;

            m_logFile = new LogFile(Application.StartupPath + @"\Logs\", "FileLog.html", "File Log", chColumns);
        }

        /// <summary>
        /// Called from the event handler and from timer code. It uses Invoke when needed, then
        /// writes the three counters as "Files: processed/asked/blocked", for example "Files:
        /// 120/3/1", to the main form's status label and to the three result labels.
        /// </summary>
        private void UpdateStatusBar()
        {
            if (this.InvokeRequired == true) // marshal to GUI, if necessary
            {
                UpdateStatusBarCallback del = new UpdateStatusBarCallback(UpdateStatusBar);
                Invoke(del);
            }
            else
            {
                WinFortress fmMain = (WinFortress)ParentForm;

                ToolStripStatusLabel label = fmMain.tsslFiles;

                label.Text = string.Format("Files: {0}/{1}/{2}", m_iFilesProcessed, m_iFilesAsked, m_iFilesBlocked);

                tlDetectedRes.Text = m_iFilesProcessed.ToString();
                tlAskedRes.Text = m_iFilesAsked.ToString();
                tlBlockedRes.Text = m_iFilesBlocked.ToString();

            }
        }

        /// <summary>
        /// Raised by the driver manager. UpdateStatusBar handles the call on whatever thread the
        /// event arrives.
        /// </summary>
        private void OnAsked()
        {
            m_iFilesAsked++;
            UpdateStatusBar();
        }
        /// <summary>
        /// Handles at most one pending request per tick. IsLocked returns wait records whose list
        /// position is cast to EN_FILE_FUNCTION to name the request. The first record with
        /// undefined access is settled in this order: prison rules, cached answer for the program,
        /// cached answer for the file path, and finally a user alert. Each path ends the loop.
        /// Records that already carry an access value only refresh the status bar. The record log
        /// is read at the end of every tick.
        /// </summary>
        private void FileHook_Check()
        {
            // An alert is still open, so waiting requests are left alone until it closes.
            if (m_threadAlert != null && m_threadAlert.IsAlive == true)
            {
                ReadFileLog();
                return;
            }

            bool bLocked;
            ArrayList alWait;
            m_drvManagerFile.IsLocked(out bLocked, out alWait);
            if (bLocked)
            {
                //Show allert
                for (int i = 0; i < alWait.Count; i++)
                {
                    RECORD_FILE_WAIT recWait = (RECORD_FILE_WAIT)alWait[i];

                    if (recWait.access == EN_ACCESS.AC_UNDEFINED)
                    {
                        EN_ACCESS accessPrison;
                        // Prison-flagged requests are answered here and are never looked up in the
                        // cache.
                        if (CheckFromPrison(recWait, out accessPrison))
                        {
                            m_drvManagerFile.ClearLock((EN_FILE_FUNCTION)i, accessPrison);
                            break;
                        }

                        bool bAllowed;
                        WinFortress fmMain = (WinFortress)ParentForm;
                        WinFortress.CProcessID processId;
                        // If the PID is not known to the main form, the program cache is skipped
                        // and only the path cache is tried.
                        if (fmMain.GetProcessByID(recWait.iPID, out processId))
                        {
                            if (m_cache.FindProgram(processId.m_stFilename, out bAllowed) == true)
                            {
                                // The cache lookup reports whether an entry exists through its
                                // return value; bAllowed then chooses allow or deny for it.
                                EN_ACCESS eAccess = bAllowed ? EN_ACCESS.AC_ALLOW : EN_ACCESS.AC_DENY;
                                m_drvManagerFile.ClearLock((EN_FILE_FUNCTION)i, eAccess);
                                break;
                            }
                        }

                        // Second cache lookup, keyed by the requested file path instead of the
                        // program.
                        if (m_cache.FindValue(recWait.chFilePath, out bAllowed) == true)
                        {
                            EN_ACCESS eAccess = bAllowed ? EN_ACCESS.AC_ALLOW : EN_ACCESS.AC_DENY;
                            m_drvManagerFile.ClearLock((EN_FILE_FUNCTION)i, eAccess);
                            break;

                        }

                        // No rule or cached answer applies, so the user is asked. The break leaves
                        // later waiting records for later ticks.
                        ShowAlert(recWait, (EN_FILE_FUNCTION)i);
                        break;
                    }
                    else
                        UpdateStatusBar();
                }

            }
            ReadFileLog();

        }
        /// <summary>
        /// The fields carry the request to the new thread. No second alert can start before this
        /// one ends, because FileHook_Check returns early while m_threadAlert is alive.
        /// </summary>
        private void ShowAlert(RECORD_FILE_WAIT recWait, EN_FILE_FUNCTION fileFunc)
        {
            m_fileFunc = fileFunc;
            m_recWait = recWait;

            ThreadStart start = new ThreadStart(ShowAlert_Thread);
            m_threadAlert = new Thread(start);
            m_threadAlert.IsBackground = true;
            m_threadAlert.Start();
        }
        /// <summary>
        /// Runs the alert as a modal dialog on its own background thread. The form is disposed
        /// whether it was shown or was already closed by InitLock.
        /// </summary>
        private void ShowAlert_Thread()
        {
            FileAlert alertForm = new FileAlert();
            alertForm.FormMain = ParentForm;
            alertForm.Owner = null;
            alertForm.InitLock(m_recWait, m_fileFunc);
            // InitLock answers and closes the alert itself when the process is gone.
            if (!alertForm.IsDisposed)
                alertForm.ShowDialog();
            alertForm.Dispose();
        }


        /// <summary>
        /// Each tick runs the check while holding this frame's monitor.
        /// </summary>
        private void timerFileHook_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (this)
            {
                FileHook_Check();
            }
        }

        /// <summary>
        /// Copies the text of the first selected item into the text box, or clears the box when
        /// nothing is selected.
        /// </summary>
        private void OnLVNavigate(ListView lv, TextBox tbBox)
        {
            if (lv.SelectedItems.Count <= 0)
            {
                tbBox.Text = string.Empty;
                return;

            }

            int iSelItem = lv.SelectedItems[0].Index;

            tbBox.Text = lv.Items[iSelItem].Text;
        }
        /// <summary>
        /// Removes the selected drive, saves the list, then sends the new filter to the driver.
        /// </summary>
        private void btn_RemoveFiles_Dir_Click(object sender, System.EventArgs e)
        {
            FileFilter_Remove(null, m_cstFilenameDirs, listViewDirs);
            UpdateDrvFilter();

        }



        /// <summary>
        /// Combo index 0 means all drives, after a Yes/No confirmation. The loop also passes the
        /// empty "My Computer" entry, which FileFilter_Add ignores because its text is empty. Any
        /// other index maps to the same position in m_availableDrivesList. Either way the combo
        /// returns to index 0 and the filter is sent again.
        /// </summary>
        private void btn_AddFiles_Dir_Click(object sender, System.EventArgs e)
        {
            int iImageIndex = 0;
            
            if ( comboBoxDrives.SelectedIndex == 0  )
            {
                DialogResult dr = MessageBox.Show("Are you sure that you want to add all your logical drives?", "Add logical drives", 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == DialogResult.No)
                {
                    return;
                }

                for ( int i = 0; i < m_availableDrivesList.Count; i++)
                {
                    DriveInfo driveInfo = m_availableDrivesList[i] as DriveInfo;
                    iImageIndex = DriveInfo.GetIconIndex(driveInfo.Letter) - 1;
                    FileFilter_Add(driveInfo.Letter, m_cstFilenameDirs, listViewDirs, iImageIndex);
                }
                
            }
            else
            {
                DriveInfo driveInfo = m_availableDrivesList[comboBoxDrives.SelectedIndex] as DriveInfo;
                iImageIndex = DriveInfo.GetIconIndex(driveInfo.Letter) - 1;
                FileFilter_Add(driveInfo.Letter, m_cstFilenameDirs, listViewDirs, iImageIndex);
            }

            comboBoxDrives.SelectedIndex = 0;
            UpdateDrvFilter();
        }

        /// <summary>
        /// Reached through Ctrl+Enter in the drive list.
        /// </summary>
        private void btn_UpdateFiles_Dir_Click(object sender, System.EventArgs e)
        {
            FileFilter_Update();
            UpdateDrvFilter();
        }

        /// <summary>
        /// Takes the driver's batch of access records. An empty batch changes nothing. Every record
        /// adds to the processed count, but only records whose PID the main form knows are logged
        /// or shown. Only the last five records of a batch reach the list view: with 12 records, k
        /// runs from 7 to 11. The list is then trimmed and scrolled to the newest row.
        /// </summary>
        private void ReadFileLog()
        {
            ArrayList alFileInfos;
            m_drvManagerFile.GetInfo(out alFileInfos);

            if (alFileInfos.Count <= 0) return;

            m_iFilesProcessed += (uint)alFileInfos.Count;
            m_iFileMonitorItemsCount++;

            for (int k = 0; k < alFileInfos.Count; k++)
            {
                RECORD rec = (RECORD)alFileInfos[k];

                string[] stItems = new string[listViewFiles.Columns.Count];

                // Counted before the process lookup, so denied records from unknown processes
                // still add to the blocked total.
                if (rec.access == EN_ACCESS.AC_DENY) m_iFilesBlocked++;

                WinFortress fmMain = (WinFortress)ParentForm;

                WinFortress.CProcessID processID;
                if (fmMain.GetProcessByID(rec.iPID, out processID))
                {
                    stItems[0] = processID.m_stName;
                    stItems[1] = DateTime.Now.ToLongTimeString();
                    stItems[2] = rec.access == EN_ACCESS.AC_ALLOW ? "allowed" : "denied";
                    stItems[3] = rec.chPath;

                    //Log data if needed
                    if (cbLogToFile.Checked)
                    {
                        ArrayList arrItems = new ArrayList();
                        for (int i = 0; i < stItems.Length; i++)
                        {
                            LogFile.TableCell cell = new LogFile.TableCell(stItems[i], string.Empty);

                            // Only the access cell, column 2, gets a color: green for allow, red
                            // for deny.
                            if (i == 2)
                                cell.m_stParams = rec.access == EN_ACCESS.AC_ALLOW ?
                                    LogFile.Colors.colGreenParam : LogFile.Colors.colRedParam;
                            arrItems.Add(cell);
                        }
                        m_logFile.Append(arrItems);
                    }


                    // k + 5 >= Count picks the last five records of the batch.
                    if (k + 5 >= alFileInfos.Count)
                    {
                        ListViewItem item = new ListViewItem(stItems);
                        item.UseItemStyleForSubItems = false;
                        item.SubItems[2].ForeColor = rec.access == EN_ACCESS.AC_ALLOW ? Color.LightGreen : Color.LightPink;
                        // The PID is stored so MouseUp and DoubleClick can pass it to the process
                        // list frame.
                        item.Tag = rec.iPID;


                        int imageIndex;
                        // SHGFI_SYSICONINDEX | SHGFI_USEFILEATTRIBUTES
                        if (fmMain.GetIcon(processID.m_stFilename, Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_USEFILEATTRIBUTES, out imageIndex))
                            item.ImageIndex = imageIndex;

                        listViewFiles.Items.Add(item);               
                    }

                }
            }
            // Keeps at most 40 rows by removing the extra rows from the top, where the oldest are.
            if (listViewFiles.Items.Count > 40)
                listViewFiles.RemoveItem(0, listViewFiles.Items.Count - 40);

            
            if (listViewFiles.Items.Count > 0)
                listViewFiles.EnsureVisible(listViewFiles.Items.Count - 1);

            alFileInfos = null;

            UpdateStatusBar();

        }

        /// <summary>
        /// Without a selection it returns without saving. Otherwise it removes the first selected
        /// item, clears the source box if one is given, and saves the whole list under stFilename.
        /// </summary>
        private void FileFilter_Remove(TextBox tbSource, string stFilename, ListView lv)
        {
            if (lv.SelectedItems.Count <= 0)
            {
                return;

            }

            int iSelItem = lv.SelectedItems[0].Index;
            lv.Items[iSelItem].Remove();
            lv.SelectedItems.Clear();

            if (tbSource != null)
                tbSource.Text = string.Empty;

            //store
            WinFortress fmMain = (WinFortress)ParentForm;
            fmMain.Filter_Save(stFilename, lv);

        }


        private void FileFilter_Update()
        {
            if (listViewDirs.SelectedItems.Count <= 0)
            {
                return;

            }

            string stPath = string.Empty;

            if (stPath.Length == 0) return;

            int idxScan;
            for (idxScan = 0; idxScan < listViewDirs.Items.Count; idxScan++)
            {
                if (string.Compare(stPath, listViewDirs.Items[idxScan].Text, true) == 0)
                {
                    return;
                }
            }


            int iSelItem = listViewDirs.SelectedItems[0].Index;
            listViewDirs.Items[iSelItem].Text = stPath;

            //store
            WinFortress fmMain = (WinFortress)ParentForm;
            fmMain.Filter_Save(m_cstFilenameDirs, listViewDirs);

        }

        /// <summary>
        /// The text box is cleared after the attempt, even when the text was empty or a duplicate
        /// and nothing was added.
        /// </summary>
        private void FileFilter_AddFromTextBox(TextBox tbSource, string stFilename, ListView lv, int iImageIndex)
        {
            FileFilter_Add(tbSource.Text, stFilename, lv, iImageIndex);

            if (tbSource != null)
                tbSource.Text = string.Empty;
        }


        /// <summary>
        /// Empty text is ignored silently. A case-insensitive match with an existing item shows a
        /// message and saves nothing, so "c:\" counts as a duplicate of "C:\" and "EXE" of "exe".
        /// On success the whole list is saved under stFilename.
        /// </summary>
        private void FileFilter_Add(string stTextToAdd, string stFilename, ListView lv, int iImageIndex)
        {
            if (stTextToAdd.Length == 0) return;

            int idxScan;
            for (idxScan = 0; idxScan < lv.Items.Count; idxScan++)
            {
                if (string.Compare(stTextToAdd, lv.Items[idxScan].Text, true) == 0)
                {
                    MessageBox.Show(string.Format("'{0}' already exist", stTextToAdd), "Information");
                    return;
                }
            }


            ListViewItem item = new ListViewItem(stTextToAdd, iImageIndex);
            lv.Items.Add(item);
            lv.EnsureVisible(lv.Items.Count - 1);

            //store
            WinFortress fmMain = (WinFortress)ParentForm;
            fmMain.Filter_Save(stFilename, lv);
        }

        /// <summary>
        /// The list is cleared before reading, so after a failed read it is empty and the caller
        /// can fill in defaults. Every item gets the same image index.
        /// </summary>
        private bool FileFilter_InitList(string stFilePath, ListView lv, int iImageIndex)
        {
            lv.Items.Clear();

            ArrayList aFilter;

            WinFortress fmMain = (WinFortress)ParentForm;
            if (fmMain.Filter_Read(stFilePath, out aFilter) == false)
                return false;

            for (int i = 0; i < aFilter.Count; i++)
            {
                ListViewItem item = new ListViewItem((string)aFilter[i], iImageIndex);
                lv.Items.Add(item);
            }



            return true;

        }

        /// <summary>
        /// Each saved root gets an icon for its current drive type, shifted by one for the
        /// protected image list.
        /// </summary>
        private bool FileFilterDrives_InitList()
        {
            listViewDirs.Items.Clear();

            ArrayList aFilter;

            WinFortress fmMain = (WinFortress)ParentForm;
            if (fmMain.Filter_Read(m_cstFilenameDirs, out aFilter) == false)
                return false;


            for (int i = 0; i < aFilter.Count; i++)
            {
                int iImageIndex = DriveInfo.GetIconIndex((string)aFilter[i]) - 1;
                ListViewItem item = new ListViewItem((string)aFilter[i], iImageIndex);
                listViewDirs.Items.Add(item);
            }

            return true;
        }
        //
        // try to load from file. If fail and fill data with all logical drives available
        //
        private void InitFileFilter()
        {
            //
            //Disk drives filter
            //	
            if (FileFilterDrives_InitList() == false)
            {
                // Without a saved list, only fixed drives are protected by default, and that
                // choice is saved right away.
                string[] strDrives = Environment.GetLogicalDrives();

                for (int i = 0; i < strDrives.Length; i++)
                {
                    if (DriveInfo.GetDriveType(strDrives[i]) == DriveInfo.DType.Fixed)
                    {
                        int iImageIndex = DriveInfo.GetIconIndex(strDrives[i]) - 1;
                        ListViewItem item = new ListViewItem(strDrives[i], iImageIndex);
                        listViewDirs.Items.Add(item);
                    }
                }
                WinFortress fmMain = (WinFortress)ParentForm;
                fmMain.Filter_Save(m_cstFilenameDirs, listViewDirs);

            }

            //
            //Extensions File filter
            //
            if (FileFilter_InitList(m_cstFilenameExt, listViewExtensions, 1) == false)
            {
                // Default extensions, written without a leading dot, used only when no extension
                // list could be read.
                string[] stFiles = new string[] { "ocx", "exe", "com","dll" };

                //default data
                foreach (string item in stFiles)
                {
                    ListViewItem itemlv = new ListViewItem(item, 1);
                    listViewExtensions.Items.Add(itemlv);
                }
                WinFortress fmMain = (WinFortress)ParentForm;
                fmMain.Filter_Save(m_cstFilenameExt, listViewExtensions);
            }

            // Loading is tried twice; if both attempts fail the manager is not initialised, but
            // the timer below still starts.
            bool bInit = m_drvFile.LoadDeviceDriver();
            if (!bInit)
                bInit = m_drvFile.LoadDeviceDriver();

            if (bInit)
            {
                
                // The manager gets the device before hooking. Logging is turned on and the filter
                // is sent only once the hook is in place.
                m_drvManagerFile.Init(m_drvFile.Device);
                //Init our file manager
                m_drvManagerFile.Hook();
                m_drvManagerFile.EnableLogging(true);
                UpdateDrvFilter();
            }

            timerFileHook.Enabled = true;
        }
        /// <summary>
        /// Loads each button image from an embedded PNG resource. It then attaches small image
        /// lists to the three list views with raw LVM_SETIMAGELIST messages; reading Handle makes
        /// each control create its native window first. listViewFiles gets the main form's shared
        /// list, the other two get this frame's lists.
        /// </summary>
        private void FrameFiles_Load(object sender, System.EventArgs e)
        {
            System.Reflection.Assembly thisExe;
            thisExe = GetType().Assembly;

            // Each button's image reads a stream of its own: Image.FromStream leaves a stream at its
            // end.
            System.IO.Stream fileBtnAdd = thisExe.GetManifestResourceStream("WinFortress.images.plus.png");
            btn_AddFiles_Dir.ImageNormal = Image.FromStream(fileBtnAdd);
            btn_AddFiles_Ext.ImageNormal = Image.FromStream(thisExe.GetManifestResourceStream("WinFortress.images.plus.png"));

            System.IO.Stream fileBtnDel = thisExe.GetManifestResourceStream("WinFortress.images.minus.png");
            btn_RemoveFiles_Dir.ImageNormal = Image.FromStream(fileBtnDel);
            btn_RemoveFiles_Ext.ImageNormal = Image.FromStream(thisExe.GetManifestResourceStream("WinFortress.images.minus.png"));

            System.IO.Stream fileBtnReload = thisExe.GetManifestResourceStream("WinFortress.images.refresh.png");
            buttonXP_Refresh.ImageNormal = Image.FromStream(fileBtnReload);

            System.IO.Stream fileBtnViewLog = thisExe.GetManifestResourceStream("WinFortress.images.ViewDirsLog.png");
            buttonXP_LogView.ImageNormal = Image.FromStream(fileBtnViewLog);

            System.IO.Stream fileBtnClear = thisExe.GetManifestResourceStream("WinFortress.images.clearLog.png");
            buttonXP_LogClear.ImageNormal = Image.FromStream(fileBtnClear);

            System.IO.Stream fileBtnCache = thisExe.GetManifestResourceStream("WinFortress.images.Cache.png");
            buttonXP_CachView.ImageNormal = Image.FromStream(fileBtnCache);

            
                Win32.SendMessage(
                    listViewFiles.Handle,
                    Win32.LVM_SETIMAGELIST,
                    Win32.LVSIL_SMALL,
                    WinFortress.m_ipImageListSmall);

                Win32.SendMessage(
                    listViewDirs.Handle,
                    Win32.LVM_SETIMAGELIST,
                    Win32.LVSIL_SMALL,
                    imageListDrivesSmallProt.Handle);

                Win32.SendMessage(
                    listViewExtensions.Handle,
                    Win32.LVM_SETIMAGELIST,
                    Win32.LVSIL_SMALL,
                    imageListFiles.Handle);
                            
        }

        /// <summary>
        /// Rebuilds the list with the empty "My Computer" entry first and then one entry per
        /// logical drive. Building each entry queries that drive's type and volume label.
        /// </summary>
        public void findLogicalDrives()
        {
            m_availableDrivesList.Clear();

            DriveInfo drivesInfo = new DriveInfo("");

            m_availableDrivesList.Add(drivesInfo);

            foreach (string drive in Directory.GetLogicalDrives())
            {
                drivesInfo = new DriveInfo(drive);
                m_availableDrivesList.Add(drivesInfo);
            }
        }

        /// <summary>
        /// The combo holds only the root strings. DrawItem looks up names and icons in
        /// m_availableDrivesList by index, so the two must be filled in the same order.
        /// </summary>
        private void InitDrivesCombo()
        {
            findLogicalDrives();

            comboBoxDrives.BeginUpdate();
            comboBoxDrives.Items.Clear();

            foreach (DriveInfo driveInfo in m_availableDrivesList)
            {
                comboBoxDrives.Items.Add(driveInfo.Letter);
            }

            comboBoxDrives.SelectedIndex = 0;
            comboBoxDrives.EndUpdate();
        }
        /// <summary>
        /// Public entry point that runs on the UI thread through Invoke when needed. Drives come
        /// first, then filters, driver and timer, then the counters. Setting the check box from the
        /// config fires CheckedChanged only if the value changes; that handler writes the value
        /// back and saves settings.
        /// </summary>
        public void Init()
        {
            if (this.InvokeRequired == true) // marshal to GUI, if necessary
            {
                InitCallback del = new InitCallback(Init);
                Invoke(del);
            }
            else
            {

                InitDrivesCombo();

                InitFileFilter();

                UpdateStatusBar();

                WinFortress fmMain = (WinFortress)ParentForm;
                cbLogToFile.Checked = fmMain.Config.bLogFiles;

            }
        }

        private delegate void InitCallback();

        /// <summary>
        /// Adds the typed extension, saves the list, then sends the filter to the driver.
        /// </summary>
        private void btn_AddFiles_Ext_Click(object sender, System.EventArgs e)
        {
            FileFilter_AddFromTextBox(TB_Extension, m_cstFilenameExt, listViewExtensions, 1);
            UpdateDrvFilter();
        }

        private void btn_RemoveFiles_Ext_Click(object sender, System.EventArgs e)
        {
            FileFilter_Remove(TB_Extension, m_cstFilenameExt, listViewExtensions);
            UpdateDrvFilter();
        }

        private void listViewExtensions_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            OnLVNavigate((ListView)sender, TB_Extension);
        }

        //
        //Convert environment variables to windows values
        //
        public void ConvertDefines(ref ArrayList arrList)
        {
            // Only the first %NAME% pair in each entry is expanded: with SystemDrive set to "C:",
            // "%SystemDrive%\" becomes "C:\" and any text after the closing % stays. If the
            // variable is unset or empty, the entry is left as it was.
            for (int n = 0; n < arrList.Count; n++)
            {
                StringBuilder sbBuffer = new StringBuilder((string)arrList[n]);
                int idxStart = sbBuffer.ToString().IndexOf('%', 0);

                if (idxStart >= 0)
                {
                    int idxFinish = sbBuffer.ToString().IndexOf('%', idxStart + 1);

                    if (idxFinish >= 0)
                    {
                        // Moves past the closing % so the cut-out piece covers both markers.
                        idxFinish++;

                        StringBuilder sbName = new StringBuilder(sbBuffer.ToString(idxStart,
                            idxFinish - idxStart));
                        sbBuffer.Remove(idxStart, idxFinish - idxStart);
                        sbName.Replace("%", "");

                        string chBuff = Environment.GetEnvironmentVariable(sbName.ToString());

                        if (chBuff != null && chBuff.Length > 0)
                        {
                            sbBuffer.Insert(idxStart, chBuff);
                            arrList[n] = sbBuffer.ToString();
                        }

                    }

                }

            }
        }

        /// <summary>
        /// Reads both lists back from their saved files, not from the list views, so callers save
        /// first and call this afterwards. Drive entries have environment variables expanded before
        /// both lists go to the manager.
        /// </summary>
        public void UpdateDrvFilter()
        {
            WinFortress fmMain = (WinFortress)ParentForm;

            ArrayList alDrives;
            fmMain.Filter_Read(m_cstFilenameDirs, out alDrives);
            ConvertDefines(ref alDrives);


            ArrayList alExt;
            fmMain.Filter_Read(m_cstFilenameExt, out alExt);

            m_drvManagerFile.SetFilter(alDrives, alExt);

        }

        /// <summary>
        /// Stores the choice in the main form's config and saves settings at once.
        /// </summary>
        private void cbLogToFile_CheckedChanged(object sender, System.EventArgs e)
        {
            WinFortress fmMain = (WinFortress)ParentForm;
            fmMain.Config.bLogFiles = cbLogToFile.Checked;

            //save
            fmMain.SaveSettingsPost();
        }


        public void ViewLog()
        {
            m_logFile.View();
        }


        private void buttonXP_LogView_Click(object sender, System.EventArgs e)
        {
            ViewLog();
        }

        /// <summary>
        /// Clears both the on-screen rows and the log file.
        /// </summary>
        private void buttonXP_LogClear_Click(object sender, System.EventArgs e)
        {
            listViewFiles.RemoveAll();
            m_logFile.Clear();
        }



        /// <summary>
        /// Shows the cache modally with the main form as owner and disposes the dialog when it
        /// closes.
        /// </summary>
        public void ShowCache()
        {
            FormCache frmChache = new FormCache();
            frmChache.Text = "File Cache";
            frmChache.CCache = m_cache;
            frmChache.Owner = (Form)this.ParentForm;
            frmChache.ShowDialog();
            frmChache.Dispose();
        }

        private void buttonXP_CachView_Click(object sender, EventArgs e)
        {
            ShowCache();
        }
        /// <summary>
        /// Requests without bPrison == 1 return false with undefined access, and FileHook_Check
        /// goes on to the caches. For a prison request, when IsPrisoner reports access, the result
        /// is allow if a rule exists and deny if not. In every other prison case the method returns
        /// true with allow.
        /// </summary>
        private bool CheckFromPrison(RECORD_FILE_WAIT rec, out EN_ACCESS access)
        {
            access = EN_ACCESS.AC_UNDEFINED;

            if (rec.bPrison != 1)
                return false;

            WinFortress fmMain = (WinFortress)ParentForm;

            bool bHaveRule;
            bool bIsAccess = fmMain.m_FramePrison.IsPrisoner(rec.iPID, rec.chFilePath,
                PrisonContainer.EN_SEARCH_TYPE.DIRS, out bHaveRule);

            access = EN_ACCESS.AC_ALLOW;
            if (bIsAccess)
            {
                access = bHaveRule ? EN_ACCESS.AC_ALLOW : EN_ACCESS.AC_DENY;
                return true;
            }


            bool bFound = false;

            for (int j = 0; j < listViewFiles.Items.Count; j++)
            {
                if (string.Compare(rec.chFilePath, 0,
                    listViewFiles.Items[j].Text, 0,
                    listViewFiles.Items[j].Text.Length, true) == 0)
                {
                    bFound = true;
                    break;
                }
            }


            if (!bFound) access = EN_ACCESS.AC_ALLOW;

            if (access != EN_ACCESS.AC_UNDEFINED)
                return true;


            return false;
        }

        /// <summary>
        /// Column widths of both lists are handled by the main form.
        /// </summary>
        private void FrameFiles_Resize(object sender, System.EventArgs e)
        {
            WinFortress fmMain = (WinFortress)ParentForm;
            fmMain.ChangeListViewColumnWidth(listViewDirs);
            fmMain.ChangeListViewColumnWidth(listViewFiles);
        }

        /// <summary>
        /// Enter adds the drive selected in the combo; Ctrl+Enter goes to the update handler.
        /// </summary>
        private void TBDirectory_Path_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return && e.Modifiers == Keys.None)
            {
                btn_AddFiles_Dir_Click(null, null);
            }
            if (e.KeyCode == Keys.Return && e.Modifiers == Keys.Control)
            {
                btn_UpdateFiles_Dir_Click(null, null);
            }
        }

        /// <summary>
        /// Delete removes the selected drive, then the Enter shortcuts are checked as well.
        /// </summary>
        private void listViewDirs_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                btn_RemoveFiles_Dir_Click(null, null);
            }
            TBDirectory_Path_KeyDown(sender, e);
        }

        private void TB_Extension_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return && e.Modifiers == Keys.None)
            {
                btn_AddFiles_Ext_Click(null, null);
            }
        }

        /// <summary>
        /// Delete removes the selected extension; Enter adds what is in the text box.
        /// </summary>
        private void listViewExtensions_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                btn_RemoveFiles_Ext_Click(null, null);
            }
            TB_Extension_KeyDown(sender, e);
        }


        /// <summary>
        /// Dropped files show a copy cursor. Plain strings, which is what ItemDrag sends, show a
        /// link cursor; anything else is refused.
        /// </summary>
        private void OnDragDropEnter(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
                if (e.Data.GetDataPresent("System.String"))
            {
                e.Effect = DragDropEffects.Link;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void listViewDirs_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            OnDragDropEnter(e);

        }

        /// <summary>
        /// Only file drops are handled, and each dropped path is cut down to its root, so
        /// "D:\Docs\a.txt" adds "D:\". Dropping several files from one drive adds it once and shows
        /// "already exist" for the rest. Dropped roots always use image 0, not an icon for their
        /// drive type.
        /// </summary>
        private void listViewDirs_DragDrop(object sender, DragEventArgs e)
        {

            string[] filePaths = null;

            if (!e.Data.GetDataPresent(DataFormats.FileDrop, false))
                return;


            try
            {
                filePaths = (string[])e.Data.GetData(DataFormats.FileDrop);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in DragDrop function: " + ex.Message);
            }

            if (filePaths == null) return;

            bool bChanged = false;
            foreach (string strFile in filePaths)
            {

                string strRoot = System.IO.Path.GetPathRoot(strFile);
                bChanged = true;
                FileFilter_Add(strRoot, m_cstFilenameDirs, listViewDirs, 0);
            }
            if (bChanged)
                UpdateDrvFilter();
        }



        /// <summary>
        /// Notes that an item dragged out of this list has left it.
        /// </summary>
        private void listViewDirs_DragLeave(object sender, EventArgs e)
        {
            if (m_bDirDeleteDrag)
                m_bDirDeleteDragLeaved = true;

        }

        /// <summary>
        /// Once a drag that started in the list has left it, the drag is cancelled and the selected
        /// drive is removed. This is the drag-out-to-remove action. Both flags are reset first.
        /// </summary>
        private void listViewDirs_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (!m_bDirDeleteDrag || !m_bDirDeleteDragLeaved) return;

            e.Action = DragAction.Cancel;
            m_bDirDeleteDrag = false;
            m_bDirDeleteDragLeaved = false;

            btn_RemoveFiles_Dir_Click(null, null);

        }

        /// <summary>
        /// Starts an internal drag that carries the selected item's text with a link effect and
        /// marks it as a possible removal.
        /// </summary>
        private void listViewDirs_ItemDrag(object sender, ItemDragEventArgs e)
        {
            int iSelItem = listViewDirs.SelectedItems[0].Index;
            m_bDirDeleteDrag = true;
            m_bDirDeleteDragLeaved = false;
            listViewDirs.DoDragDrop(listViewDirs.Items[iSelItem].Text, DragDropEffects.Link);
        }
        /// <summary>
        /// The skin colors are stored as integers and converted to ARGB colors. An alert form, if
        /// one is held, gets the same skin.
        /// </summary>
        public void LoadSkin()
        {
            WinFortress fmMain = (WinFortress)ParentForm;

            Color skinBk;
            skinBk = Color.FromArgb((int)fmMain.SkinConfig.iColBk);
            listViewDirs.BackColor = skinBk;
            listViewExtensions.BackColor = skinBk;

            TB_Extension.BackColor = skinBk;
            comboBoxDrives.BackColor = skinBk;

            Color skinButtonBk;
            skinButtonBk = Color.FromArgb((int)fmMain.SkinConfig.iColButtonBk);
            btn_AddFiles_Dir.BackColor = skinButtonBk;
            btn_RemoveFiles_Dir.BackColor = skinButtonBk;
            btn_AddFiles_Ext.BackColor = skinButtonBk;
            btn_RemoveFiles_Ext.BackColor = skinButtonBk;
            buttonXP_Refresh.BackColor = skinButtonBk;

            buttonXP_CachView.BackColor = skinButtonBk;
            buttonXP_LogView.BackColor = skinButtonBk;
            buttonXP_LogClear.BackColor = skinButtonBk;
            buttonXP_StatClear.BackColor = skinButtonBk;

            if (m_fileAlertForm != null)
            {
                m_fileAlertForm.LoadSkin(fmMain);
            }


        }

        /// <summary>
        /// A right click collects the PIDs stored in the selected rows' Tags and opens the process
        /// list frame's context menu for them.
        /// </summary>
        private void listViewFiles_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;

            ArrayList iPids = new ArrayList();

            for (int i = 0; i < listViewFiles.SelectedItems.Count; i++)
            {
                int iPid = (int)listViewFiles.SelectedItems[i].Tag;
                iPids.Add(iPid);
            }

            WinFortress fmMain = (WinFortress)ParentForm;
            fmMain.m_FrameProcList.ShowContextMenu((Control)sender, iPids);

        }

        /// <summary>
        /// Opens process details for the selected rows' PIDs; a double click with nothing selected
        /// does nothing.
        /// </summary>
        private void listViewFiles_DoubleClick(object sender, EventArgs e)
        {
            ArrayList iPids = new ArrayList();

            for (int i = 0; i < listViewFiles.SelectedItems.Count; i++)
            {
                int iPid = (int)listViewFiles.SelectedItems[i].Tag;
                iPids.Add(iPid);
            }

            if (iPids.Count == 0) return;

            WinFortress fmMain = (WinFortress)ParentForm;
            fmMain.m_FrameProcList.ArrPID = iPids;
            fmMain.m_FrameProcList.menuItemDetails_Click(null, null);


        }

        /// <summary>
        /// Owner-draw for the drive combo. Each item is painted into an offscreen bitmap that is
        /// then copied to the item bounds. Drive entries are indented 5 px in the drop-down but not
        /// in the edit box. The text is "Name (Root)", for example "System (C:\)", and the "My
        /// Computer" entry shows its name alone. A 16x16 icon is drawn 3 px in and the text starts
        /// at 20 px, centered vertically.
        /// </summary>
        private void comboBoxDrives_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index == -1) return;

            Bitmap bm;
            Rectangle b = e.Bounds;
            bm = new Bitmap(b.Width, e.Bounds.Height, e.Graphics);
            Graphics g = Graphics.FromImage(bm);

            int prefix = 0;

            if (e.Index == 0)
                prefix = 0;
            else
                prefix = +5;

            if ((e.State & DrawItemState.ComboBoxEdit) != 0)
                prefix = 0;

            string driveletter = ((DriveInfo)m_availableDrivesList[e.Index]).Letter;
            string drivename = ((DriveInfo)m_availableDrivesList[e.Index]).Name;
            string drivevalue;
            if (driveletter.Length > 0)
                drivevalue = string.Format("{0} ({1})", drivename, driveletter);
            else
                drivevalue = drivename;
            int icon_index = ((DriveInfo)m_availableDrivesList[e.Index]).Icon;
            using (SolidBrush brBack = new SolidBrush(e.BackColor))
                g.FillRectangle(brBack, new Rectangle(0, 0, bm.Width, bm.Height));
            using (SolidBrush brText = new SolidBrush(e.ForeColor))
                g.DrawString(drivevalue, e.Font, brText, new Point(20 + prefix, (bm.Height - e.Font.Height) / 2));

            g.DrawImage(imageListDrivesSmall.Images[icon_index], new Rectangle(new Point(3 + prefix, 0), new Size(16, 16)));

            e.Graphics.DrawImage(bm, e.Bounds.X, e.Bounds.Y);

            g.Dispose();
            bm.Dispose();

        }

        //
        // Update HistoryMonitor.
        //
        public void UpdateHistoryMonitor()
        {
            // Adds one point per call: the number of non-empty record batches since the previous
            // call, after which the count starts again.
            logMonitor.AddValue((int)m_iFileMonitorItemsCount);

            m_iFileMonitorItemsCount = 0;

            logMonitor.Invalidate();
        }

        /// <summary>
        /// Builds new DriveInfo objects, so new drives and changed labels show up.
        /// </summary>
        private void buttonXP_Refresh_Click(object sender, EventArgs e)
        {

            InitDrivesCombo();

        }

        /// <summary>
        /// Resets only the three status counters; the history monitor count is left as it is.
        /// </summary>
        private void buttonXP_StatClear_Click(object sender, EventArgs e)
        {
            m_iFilesProcessed = 0;
            m_iFilesAsked = 0;
            m_iFilesBlocked = 0;

            UpdateStatusBar();
        }

        /// <summary>
        /// Any waiting request that still has undefined access is answered with allow, so none is
        /// left pending. After that the event handler is detached, the hook removed and the driver
        /// unloaded.
        /// </summary>
        private void UnloadDriver()
        {
            bool bLocked;
            ArrayList alWait = null;
            m_drvManagerFile.IsLocked(out bLocked, out alWait);
    
            if (bLocked)
            {               
                for (int i = 0; i < alWait.Count; i++)
                {    
                    if (((RECORD_FILE_WAIT)alWait[i]).access == EN_ACCESS.AC_UNDEFINED)
                    {  
                        m_drvManagerFile.ClearLock((EN_FILE_FUNCTION)i, EN_ACCESS.AC_ALLOW);
                    }
                }
            }

            m_drvManagerFile.OnAskedEvent -= new FileDriverManager.Handler(OnAsked);
            m_drvManagerFile.UnHook();
            m_drvFile.UnloadDeviceDriver();
    
        }
               
        private delegate void UpdateStatusBarCallback();
    }
}
