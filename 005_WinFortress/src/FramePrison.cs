/*
 * Backs a panel where the user picks programs to confine and, for each one, the registry keys and
 * folders it may write to. Each program row's Tag holds its PrisonContainer.AppItem, and the
 * registry and folder lists show only the selected program's entries. Edits in those lists are
 * copied into that item's sorted lists, and the container's Save is called after each edit.
 * Whenever the program set changes, UpdatePrison hands the program names to the registry and file
 * driver managers on the parent WinFortress form. IsPrisoner is the query side: it matches a
 * process ID and a value against the container and appends a log row when logging is on.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

namespace WinFortress
{
	public partial class FramePrison : WCLPro.TransparentFrame
	{
		/// <summary>
		/// Lets Init re-run itself on the control's UI thread through Invoke when it is called from
		/// another thread.
		/// </summary>
		private delegate void InitCallback();
		private System.Windows.Forms.ColumnHeader chProgram;
		private WCLPro.ListViewPro listViewProgram;
		private WCLPro.ListViewPro listViewRegistry;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private WCLPro.ButtonXP buttonProgramAdd;
		private WCLPro.ListViewPro listViewDirs;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private WCLPro.ButtonXP buttonProgramRemove;
		private WCLPro.ButtonXP btnRegistryRemoveKey;
		private WCLPro.ButtonXP btnRegistryAddKey;
		private WCLPro.ButtonXP btnRegistryUpdateKey;
		private System.Windows.Forms.TextBox TBRegistryKey;
		private WCLPro.ButtonXP btn_RemoveFiles_Dir;
		private WCLPro.ButtonXP btn_AddFiles_Dir;
		private WCLPro.ButtonXP btn_UpdateFiles_Dir;
		private System.Windows.Forms.TextBox TBDirectory_Path;
		private WCLPro.ButtonXP buttonXP_Browse;
		private System.Windows.Forms.ToolTip toolTips;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Folder under the application's startup path that holds the container's List.xml; it is
		/// also given to every new AppItem.
		/// </summary>
		string m_stConfigDir = String.Empty;
		private System.Windows.Forms.ImageList imageListIcons;
		/// <summary>
		/// Holds every confined program; list-view rows point into it through their Tag, so it and
		/// listViewProgram must change together.
		/// </summary>
		private PrisonContainer m_prisonContainer;
		private WCLPro.TransparentCheckBox cbLogToFileRegistry;
		private WCLPro.TransparentCheckBox cbLogToFileFiles;
		private WCLPro.ButtonXP buttonXP_LogViewRegistry;
		private WCLPro.ButtonXP buttonXP_LogClearRegistry;
		private WCLPro.ButtonXP buttonXP_LogViewFiles;
		private WCLPro.ButtonXP buttonXP_LogClearFiles;
		private WCLPro.ButtonXP buttonXP_Start;
		private WCLPro.TransparentLabel transparentLabel1;
		private System.Windows.Forms.ImageList imageListIconsReg;

		/// <summary>
		/// The container is built here, but the list views stay empty until Init runs.
		/// </summary>
		public FramePrison()
		{
			InitializeComponent();
			m_stConfigDir = Application.StartupPath + "\\Data\\Prison\\";
			m_prisonContainer = new PrisonContainer(m_stConfigDir, "List.xml");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (listViewProgram != null)
				{
					// Detaches the small image list that Load sets from the main form, so
					// destroying this list view leaves that shared list with its owner.
					Win32.SendMessage(listViewProgram.Handle, Win32.LVM_SETIMAGELIST, Win32.LVSIL_SMALL, IntPtr.Zero);
				}
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FramePrison));
            this.listViewProgram = new WCLPro.ListViewPro();
            this.chProgram = new System.Windows.Forms.ColumnHeader();
            this.buttonProgramAdd = new WCLPro.ButtonXP();
            this.listViewRegistry = new WCLPro.ListViewPro();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.imageListIconsReg = new System.Windows.Forms.ImageList(this.components);
            this.imageListIcons = new System.Windows.Forms.ImageList(this.components);
            this.listViewDirs = new WCLPro.ListViewPro();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.buttonProgramRemove = new WCLPro.ButtonXP();
            this.btnRegistryRemoveKey = new WCLPro.ButtonXP();
            this.btnRegistryAddKey = new WCLPro.ButtonXP();
            this.btnRegistryUpdateKey = new WCLPro.ButtonXP();
            this.TBRegistryKey = new System.Windows.Forms.TextBox();
            this.btn_RemoveFiles_Dir = new WCLPro.ButtonXP();
            this.btn_AddFiles_Dir = new WCLPro.ButtonXP();
            this.btn_UpdateFiles_Dir = new WCLPro.ButtonXP();
            this.TBDirectory_Path = new System.Windows.Forms.TextBox();
            this.buttonXP_Browse = new WCLPro.ButtonXP();
            this.toolTips = new System.Windows.Forms.ToolTip(this.components);
            this.buttonXP_LogViewRegistry = new WCLPro.ButtonXP();
            this.buttonXP_LogClearRegistry = new WCLPro.ButtonXP();
            this.buttonXP_LogViewFiles = new WCLPro.ButtonXP();
            this.buttonXP_LogClearFiles = new WCLPro.ButtonXP();
            this.buttonXP_Start = new WCLPro.ButtonXP();
            this.cbLogToFileRegistry = new WCLPro.TransparentCheckBox();
            this.cbLogToFileFiles = new WCLPro.TransparentCheckBox();
            this.transparentLabel1 = new WCLPro.TransparentLabel();
            this.SuspendLayout();
            // 
            // listViewProgram
            // 
            this.listViewProgram.AllowDrop = true;
            this.listViewProgram.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.listViewProgram.BackColor = System.Drawing.Color.WhiteSmoke;
            this.listViewProgram.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chProgram});
            this.listViewProgram.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.listViewProgram.FullRowSelect = true;
            this.listViewProgram.HideSelection = false;
            this.listViewProgram.Location = new System.Drawing.Point(8, 24);
            this.listViewProgram.MultiSelect = false;
            this.listViewProgram.Name = "listViewProgram";
            this.listViewProgram.Size = new System.Drawing.Size(140, 236);
            this.listViewProgram.TabIndex = 0;
            this.toolTips.SetToolTip(this.listViewProgram, "Drag and Drop Supported (Drop in to add / Drag out to remove)");
            this.listViewProgram.View = System.Windows.Forms.View.Details;
            this.listViewProgram.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewProgram_KeyDown);
            this.listViewProgram.DragDrop += new System.Windows.Forms.DragEventHandler(this.listViewProgram_DragDrop);
            this.listViewProgram.SelectedIndexChanged += new System.EventHandler(this.listViewProgram_SelectedIndexChanged);
            this.listViewProgram.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.listViewProgram_QueryContinueDrag);
            this.listViewProgram.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.listViewProgram_ItemDrag);
            this.listViewProgram.DragEnter += new System.Windows.Forms.DragEventHandler(this.listViewProgram_DragEnter);
            this.listViewProgram.DragLeave += new System.EventHandler(this.listViewProgram_DragLeave);
            // 
            // chProgram
            // 
            this.chProgram.Text = "Program Filename";
            this.chProgram.Width = 454;
            // 
            // buttonProgramAdd
            // 
            this.buttonProgramAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonProgramAdd.BackColor = System.Drawing.Color.LightSteelBlue;
            this.buttonProgramAdd.Image = ((System.Drawing.Image)(null));
            this.buttonProgramAdd.Location = new System.Drawing.Point(8, 264);
            this.buttonProgramAdd.Name = "buttonProgramAdd";
            this.buttonProgramAdd.Padding = 5;
            this.buttonProgramAdd.Size = new System.Drawing.Size(20, 20);
            this.buttonProgramAdd.TabIndex = 1;
            this.toolTips.SetToolTip(this.buttonProgramAdd, "Add [Ins]");
            this.buttonProgramAdd.Click += new System.EventHandler(this.buttonProgramAdd_Click);
            // 
            // listViewRegistry
            // 
            this.listViewRegistry.AllowDrop = true;
            this.listViewRegistry.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewRegistry.BackColor = System.Drawing.Color.WhiteSmoke;
            this.listViewRegistry.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listViewRegistry.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.listViewRegistry.FullRowSelect = true;
            this.listViewRegistry.HideSelection = false;
            this.listViewRegistry.Location = new System.Drawing.Point(156, 24);
            this.listViewRegistry.MultiSelect = false;
            this.listViewRegistry.Name = "listViewRegistry";
            this.listViewRegistry.SmallImageList = this.imageListIconsReg;
            this.listViewRegistry.Size = new System.Drawing.Size(336, 132);
            this.listViewRegistry.TabIndex = 10;
            this.toolTips.SetToolTip(this.listViewRegistry, "Drag and Drop Supported (Drag out to remove)");
            this.listViewRegistry.View = System.Windows.Forms.View.Details;
            this.listViewRegistry.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewRegistry_KeyDown);
            this.listViewRegistry.SelectedIndexChanged += new System.EventHandler(this.listViewRegistry_SelectedIndexChanged);
            this.listViewRegistry.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.listViewRegistry_QueryContinueDrag);
            this.listViewRegistry.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.listViewRegistry_ItemDrag);
            this.listViewRegistry.DragLeave += new System.EventHandler(this.listViewRegistry_DragLeave);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Allow write access to following registry keys";
            this.columnHeader1.Width = 452;
            // 
            // imageListIconsReg
            // 
            this.imageListIconsReg.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageListIconsReg.ImageSize = new System.Drawing.Size(16, 16);
            this.imageListIconsReg.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListIconsReg.ImageStream")));
            this.imageListIconsReg.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // imageListIcons
            // 
            this.imageListIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageListIcons.ImageSize = new System.Drawing.Size(16, 16);
            this.imageListIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListIcons.ImageStream")));
            this.imageListIcons.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // listViewDirs
            // 
            this.listViewDirs.AllowDrop = true;
            this.listViewDirs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewDirs.BackColor = System.Drawing.Color.WhiteSmoke;
            this.listViewDirs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2});
            this.listViewDirs.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.listViewDirs.FullRowSelect = true;
            this.listViewDirs.HideSelection = false;
            this.listViewDirs.Location = new System.Drawing.Point(156, 188);
            this.listViewDirs.MultiSelect = false;
            this.listViewDirs.Name = "listViewDirs";
            this.listViewDirs.SmallImageList = this.imageListIcons;
            this.listViewDirs.Size = new System.Drawing.Size(336, 128);
            this.listViewDirs.TabIndex = 15;
            this.toolTips.SetToolTip(this.listViewDirs, "Drag and Drop Supported (Drop in to add / Drag out to remove)");
            this.listViewDirs.View = System.Windows.Forms.View.Details;
            this.listViewDirs.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewDirs_KeyDown);
            this.listViewDirs.DragDrop += new System.Windows.Forms.DragEventHandler(this.listViewDirs_DragDrop);
            this.listViewDirs.SelectedIndexChanged += new System.EventHandler(this.listViewDirs_SelectedIndexChanged);
            this.listViewDirs.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.listViewDirs_QueryContinueDrag);
            this.listViewDirs.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.listViewDirs_ItemDrag);
            this.listViewDirs.DragEnter += new System.Windows.Forms.DragEventHandler(this.listViewDirs_DragEnter);
            this.listViewDirs.DragLeave += new System.EventHandler(this.listViewDirs_DragLeave);
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Allow write access to following folders";
            this.columnHeader2.Width = 455;
            // 
            // buttonProgramRemove
            // 
            this.buttonProgramRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonProgramRemove.BackColor = System.Drawing.Color.LightSteelBlue;
            this.buttonProgramRemove.Image = ((System.Drawing.Image)(null));
            this.buttonProgramRemove.Location = new System.Drawing.Point(32, 264);
            this.buttonProgramRemove.Name = "buttonProgramRemove";
            this.buttonProgramRemove.Padding = 5;
            this.buttonProgramRemove.Size = new System.Drawing.Size(20, 20);
            this.buttonProgramRemove.TabIndex = 2;
            this.toolTips.SetToolTip(this.buttonProgramRemove, "Delete [Del]");
            this.buttonProgramRemove.Click += new System.EventHandler(this.buttonProgramRemove_Click);
            // 
            // btnRegistryRemoveKey
            // 
            this.btnRegistryRemoveKey.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRegistryRemoveKey.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btnRegistryRemoveKey.Image = ((System.Drawing.Image)(null));
            this.btnRegistryRemoveKey.Location = new System.Drawing.Point(472, 160);
            this.btnRegistryRemoveKey.Name = "btnRegistryRemoveKey";
            this.btnRegistryRemoveKey.Padding = 5;
            this.btnRegistryRemoveKey.Size = new System.Drawing.Size(20, 20);
            this.btnRegistryRemoveKey.TabIndex = 14;
            this.toolTips.SetToolTip(this.btnRegistryRemoveKey, "Delete [Del]");
            this.btnRegistryRemoveKey.Click += new System.EventHandler(this.btnRegistryRemoveKey_Click);
            // 
            // btnRegistryAddKey
            // 
            this.btnRegistryAddKey.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRegistryAddKey.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btnRegistryAddKey.Image = ((System.Drawing.Image)(null));
            this.btnRegistryAddKey.Location = new System.Drawing.Point(424, 160);
            this.btnRegistryAddKey.Name = "btnRegistryAddKey";
            this.btnRegistryAddKey.Padding = 5;
            this.btnRegistryAddKey.Size = new System.Drawing.Size(20, 20);
            this.btnRegistryAddKey.TabIndex = 12;
            this.toolTips.SetToolTip(this.btnRegistryAddKey, "Add [Enter]");
            this.btnRegistryAddKey.Click += new System.EventHandler(this.btnRegistryAddKey_Click);
            // 
            // btnRegistryUpdateKey
            // 
            this.btnRegistryUpdateKey.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRegistryUpdateKey.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btnRegistryUpdateKey.Image = ((System.Drawing.Image)(null));
            this.btnRegistryUpdateKey.Location = new System.Drawing.Point(448, 160);
            this.btnRegistryUpdateKey.Name = "btnRegistryUpdateKey";
            this.btnRegistryUpdateKey.Padding = 5;
            this.btnRegistryUpdateKey.Size = new System.Drawing.Size(20, 20);
            this.btnRegistryUpdateKey.TabIndex = 13;
            this.toolTips.SetToolTip(this.btnRegistryUpdateKey, "Change [CTRL+Enter]");
            this.btnRegistryUpdateKey.Click += new System.EventHandler(this.btnRegistryUpdateKey_Click);
            // 
            // TBRegistryKey
            // 
            this.TBRegistryKey.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TBRegistryKey.BackColor = System.Drawing.Color.WhiteSmoke;
            this.TBRegistryKey.Location = new System.Drawing.Point(156, 160);
            this.TBRegistryKey.Name = "TBRegistryKey";
            this.TBRegistryKey.Size = new System.Drawing.Size(260, 20);
            this.TBRegistryKey.TabIndex = 11;
            this.TBRegistryKey.Text = "";
            this.TBRegistryKey.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TBRegistryKey_KeyDown);
            // 
            // btn_RemoveFiles_Dir
            // 
            this.btn_RemoveFiles_Dir.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_RemoveFiles_Dir.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btn_RemoveFiles_Dir.Image = ((System.Drawing.Image)(resources.GetObject("btn_RemoveFiles_Dir.Image")));
            this.btn_RemoveFiles_Dir.Location = new System.Drawing.Point(472, 320);
            this.btn_RemoveFiles_Dir.Name = "btn_RemoveFiles_Dir";
            this.btn_RemoveFiles_Dir.Padding = 5;
            this.btn_RemoveFiles_Dir.Size = new System.Drawing.Size(20, 20);
            this.btn_RemoveFiles_Dir.TabIndex = 20;
            this.toolTips.SetToolTip(this.btn_RemoveFiles_Dir, "Delete [Del]");
            this.btn_RemoveFiles_Dir.Click += new System.EventHandler(this.btn_RemoveFiles_Dir_Click);
            // 
            // btn_AddFiles_Dir
            // 
            this.btn_AddFiles_Dir.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_AddFiles_Dir.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btn_AddFiles_Dir.Image = ((System.Drawing.Image)(resources.GetObject("btn_AddFiles_Dir.Image")));
            this.btn_AddFiles_Dir.Location = new System.Drawing.Point(424, 320);
            this.btn_AddFiles_Dir.Name = "btn_AddFiles_Dir";
            this.btn_AddFiles_Dir.Padding = 5;
            this.btn_AddFiles_Dir.Size = new System.Drawing.Size(20, 20);
            this.btn_AddFiles_Dir.TabIndex = 18;
            this.toolTips.SetToolTip(this.btn_AddFiles_Dir, "Add [Enter]");
            this.btn_AddFiles_Dir.Click += new System.EventHandler(this.btn_AddFiles_Dir_Click);
            // 
            // btn_UpdateFiles_Dir
            // 
            this.btn_UpdateFiles_Dir.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_UpdateFiles_Dir.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btn_UpdateFiles_Dir.Image = ((System.Drawing.Image)(resources.GetObject("btn_UpdateFiles_Dir.Image")));
            this.btn_UpdateFiles_Dir.Location = new System.Drawing.Point(448, 320);
            this.btn_UpdateFiles_Dir.Name = "btn_UpdateFiles_Dir";
            this.btn_UpdateFiles_Dir.Padding = 5;
            this.btn_UpdateFiles_Dir.Size = new System.Drawing.Size(20, 20);
            this.btn_UpdateFiles_Dir.TabIndex = 19;
            this.toolTips.SetToolTip(this.btn_UpdateFiles_Dir, "Change [CTRL+Enter]");
            this.btn_UpdateFiles_Dir.Click += new System.EventHandler(this.btn_UpdateFiles_Dir_Click);
            // 
            // TBDirectory_Path
            // 
            this.TBDirectory_Path.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TBDirectory_Path.BackColor = System.Drawing.Color.WhiteSmoke;
            this.TBDirectory_Path.Location = new System.Drawing.Point(180, 320);
            this.TBDirectory_Path.Name = "TBDirectory_Path";
            this.TBDirectory_Path.Size = new System.Drawing.Size(236, 20);
            this.TBDirectory_Path.TabIndex = 17;
            this.TBDirectory_Path.Text = "";
            this.TBDirectory_Path.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TBDirectory_Path_KeyDown);
            // 
            // buttonXP_Browse
            // 
            this.buttonXP_Browse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonXP_Browse.BackColor = System.Drawing.Color.LightSteelBlue;
            this.buttonXP_Browse.Image = ((System.Drawing.Image)(null));
            this.buttonXP_Browse.Location = new System.Drawing.Point(156, 320);
            this.buttonXP_Browse.Name = "buttonXP_Browse";
            this.buttonXP_Browse.Padding = 5;
            this.buttonXP_Browse.Size = new System.Drawing.Size(20, 20);
            this.buttonXP_Browse.TabIndex = 16;
            this.toolTips.SetToolTip(this.buttonXP_Browse, "Browse [Ins]");
            this.buttonXP_Browse.Click += new System.EventHandler(this.buttonXP_Browse_Click);
            // 
            // buttonXP_LogViewRegistry
            // 
            this.buttonXP_LogViewRegistry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonXP_LogViewRegistry.BackColor = System.Drawing.Color.LightSteelBlue;
            this.buttonXP_LogViewRegistry.Image = ((System.Drawing.Image)(null));
            this.buttonXP_LogViewRegistry.Location = new System.Drawing.Point(104, 296);
            this.buttonXP_LogViewRegistry.Name = "buttonXP_LogViewRegistry";
            this.buttonXP_LogViewRegistry.Padding = 5;
            this.buttonXP_LogViewRegistry.Size = new System.Drawing.Size(20, 20);
            this.buttonXP_LogViewRegistry.TabIndex = 5;
            this.toolTips.SetToolTip(this.buttonXP_LogViewRegistry, "View Log File");
            this.buttonXP_LogViewRegistry.Click += new System.EventHandler(this.buttonXP_LogViewRegistry_Click);
            // 
            // buttonXP_LogClearRegistry
            // 
            this.buttonXP_LogClearRegistry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonXP_LogClearRegistry.BackColor = System.Drawing.Color.LightSteelBlue;
            this.buttonXP_LogClearRegistry.Image = ((System.Drawing.Image)(null));
            this.buttonXP_LogClearRegistry.Location = new System.Drawing.Point(128, 296);
            this.buttonXP_LogClearRegistry.Name = "buttonXP_LogClearRegistry";
            this.buttonXP_LogClearRegistry.Padding = 5;
            this.buttonXP_LogClearRegistry.Size = new System.Drawing.Size(20, 20);
            this.buttonXP_LogClearRegistry.TabIndex = 6;
            this.toolTips.SetToolTip(this.buttonXP_LogClearRegistry, "Clear Log File");
            this.buttonXP_LogClearRegistry.Click += new System.EventHandler(this.buttonXP_LogClearRegistry_Click);
            // 
            // buttonXP_LogViewFiles
            // 
            this.buttonXP_LogViewFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonXP_LogViewFiles.BackColor = System.Drawing.Color.LightSteelBlue;
            this.buttonXP_LogViewFiles.Image = ((System.Drawing.Image)(null));
            this.buttonXP_LogViewFiles.Location = new System.Drawing.Point(104, 320);
            this.buttonXP_LogViewFiles.Name = "buttonXP_LogViewFiles";
            this.buttonXP_LogViewFiles.Padding = 5;
            this.buttonXP_LogViewFiles.Size = new System.Drawing.Size(20, 20);
            this.buttonXP_LogViewFiles.TabIndex = 8;
            this.toolTips.SetToolTip(this.buttonXP_LogViewFiles, "View Log File");
            this.buttonXP_LogViewFiles.Click += new System.EventHandler(this.buttonXP_LogViewFiles_Click);
            // 
            // buttonXP_LogClearFiles
            // 
            this.buttonXP_LogClearFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonXP_LogClearFiles.BackColor = System.Drawing.Color.LightSteelBlue;
            this.buttonXP_LogClearFiles.Image = ((System.Drawing.Image)(null));
            this.buttonXP_LogClearFiles.Location = new System.Drawing.Point(128, 320);
            this.buttonXP_LogClearFiles.Name = "buttonXP_LogClearFiles";
            this.buttonXP_LogClearFiles.Padding = 5;
            this.buttonXP_LogClearFiles.Size = new System.Drawing.Size(20, 20);
            this.buttonXP_LogClearFiles.TabIndex = 9;
            this.toolTips.SetToolTip(this.buttonXP_LogClearFiles, "Clear Log File");
            this.buttonXP_LogClearFiles.Click += new System.EventHandler(this.buttonXP_LogClearFiles_Click);
            // 
            // buttonXP_Start
            // 
            this.buttonXP_Start.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonXP_Start.BackColor = System.Drawing.Color.LightSteelBlue;
            this.buttonXP_Start.Image = ((System.Drawing.Image)(null));
            this.buttonXP_Start.Location = new System.Drawing.Point(104, 264);
            this.buttonXP_Start.Name = "buttonXP_Start";
            this.buttonXP_Start.Padding = 5;
            this.buttonXP_Start.Size = new System.Drawing.Size(44, 20);
            this.buttonXP_Start.TabIndex = 3;
            this.buttonXP_Start.Text = "Start";
            this.buttonXP_Start.Click += new System.EventHandler(this.buttonXP_Start_Click);
            // 
            // cbLogToFileRegistry
            // 
            this.cbLogToFileRegistry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbLogToFileRegistry.Checked = true;
            this.cbLogToFileRegistry.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbLogToFileRegistry.Location = new System.Drawing.Point(8, 296);
            this.cbLogToFileRegistry.Name = "cbLogToFileRegistry";
            this.cbLogToFileRegistry.Size = new System.Drawing.Size(88, 20);
            this.cbLogToFileRegistry.TabIndex = 4;
            this.cbLogToFileRegistry.Text = "Log Registry";
            this.cbLogToFileRegistry.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cbLogToFileRegistry.CheckedChanged += new System.EventHandler(this.cbLogToFileRegistry_CheckedChanged);
            // 
            // cbLogToFileFiles
            // 
            this.cbLogToFileFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbLogToFileFiles.Checked = true;
            this.cbLogToFileFiles.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbLogToFileFiles.Location = new System.Drawing.Point(8, 320);
            this.cbLogToFileFiles.Name = "cbLogToFileFiles";
            this.cbLogToFileFiles.Size = new System.Drawing.Size(88, 20);
            this.cbLogToFileFiles.TabIndex = 7;
            this.cbLogToFileFiles.Text = "Log Files";
            this.cbLogToFileFiles.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cbLogToFileFiles.CheckedChanged += new System.EventHandler(this.cbLogToFileFiles_CheckedChanged);
            // 
            // transparentLabel1
            // 
            this.transparentLabel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.transparentLabel1.BackColor = System.Drawing.Color.Transparent;
            this.transparentLabel1.Font = new System.Drawing.Font("Tahoma", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.transparentLabel1.Location = new System.Drawing.Point(8, 4);
            this.transparentLabel1.Name = "transparentLabel1";
            this.transparentLabel1.Size = new System.Drawing.Size(484, 16);
            this.transparentLabel1.TabIndex = 22;
            this.transparentLabel1.Text = "Sandbox can be used to control specific process...";
            this.transparentLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.transparentLabel1.TransparentBk = true;
            // 
            // FramePrison
            // 
            this.Controls.Add(this.transparentLabel1);
            this.Controls.Add(this.buttonXP_Start);
            this.Controls.Add(this.cbLogToFileFiles);
            this.Controls.Add(this.buttonXP_LogViewFiles);
            this.Controls.Add(this.buttonXP_LogClearFiles);
            this.Controls.Add(this.cbLogToFileRegistry);
            this.Controls.Add(this.buttonXP_LogViewRegistry);
            this.Controls.Add(this.buttonXP_LogClearRegistry);
            this.Controls.Add(this.btn_RemoveFiles_Dir);
            this.Controls.Add(this.btn_AddFiles_Dir);
            this.Controls.Add(this.btn_UpdateFiles_Dir);
            this.Controls.Add(this.TBDirectory_Path);
            this.Controls.Add(this.buttonXP_Browse);
            this.Controls.Add(this.btnRegistryRemoveKey);
            this.Controls.Add(this.btnRegistryAddKey);
            this.Controls.Add(this.btnRegistryUpdateKey);
            this.Controls.Add(this.TBRegistryKey);
            this.Controls.Add(this.buttonProgramRemove);
            this.Controls.Add(this.listViewDirs);
            this.Controls.Add(this.listViewRegistry);
            this.Controls.Add(this.listViewProgram);
            this.Controls.Add(this.buttonProgramAdd);
            this.Name = "FramePrison";
            this.Size = new System.Drawing.Size(500, 350);
            this.Resize += new System.EventHandler(this.FramePrison_Resize);
            this.Load += new System.EventHandler(this.FramePrison_Load);
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// Sets button images from embedded PNG resources, then gives each list view the image list
		/// that its ImageIndex values refer to.
		/// </summary>
		private void FramePrison_Load(object sender, System.EventArgs e)
		{
			System.Reflection.Assembly myAssembly = this.GetType().Assembly;
			// Each image reads a stream of its own: a decoded stream is left at its end.
			Stream iconStream = myAssembly.GetManifestResourceStream("WinFortress.images.plus.png");
			buttonProgramAdd.ImageNormal = Image.FromStream(iconStream);
			btnRegistryAddKey.ImageNormal = Image.FromStream(myAssembly.GetManifestResourceStream("WinFortress.images.plus.png"));
			btn_AddFiles_Dir.ImageNormal = Image.FromStream(myAssembly.GetManifestResourceStream("WinFortress.images.plus.png"));

			iconStream = myAssembly.GetManifestResourceStream("WinFortress.images.minus.png");
			buttonProgramRemove.ImageNormal = Image.FromStream(iconStream);
			btnRegistryRemoveKey.ImageNormal = Image.FromStream(myAssembly.GetManifestResourceStream("WinFortress.images.minus.png"));
			btn_RemoveFiles_Dir.ImageNormal = Image.FromStream(myAssembly.GetManifestResourceStream("WinFortress.images.minus.png"));

			iconStream = myAssembly.GetManifestResourceStream("WinFortress.images.change.png");
			btnRegistryUpdateKey.ImageNormal = Image.FromStream(iconStream);
			btn_UpdateFiles_Dir.ImageNormal = Image.FromStream(myAssembly.GetManifestResourceStream("WinFortress.images.change.png"));

			iconStream = myAssembly.GetManifestResourceStream("WinFortress.images.Browse.png");
			buttonXP_Browse.ImageNormal = Image.FromStream(iconStream);

			iconStream = myAssembly.GetManifestResourceStream("WinFortress.images.ViewRegLog.png");
			buttonXP_LogViewRegistry.ImageNormal = Image.FromStream(iconStream);

			iconStream = myAssembly.GetManifestResourceStream("WinFortress.images.clearLog.png");
			buttonXP_LogClearRegistry.ImageNormal = Image.FromStream(iconStream);

			iconStream = myAssembly.GetManifestResourceStream("WinFortress.images.ViewDirsLog.png");
			buttonXP_LogViewFiles.ImageNormal = Image.FromStream(iconStream);

			iconStream = myAssembly.GetManifestResourceStream("WinFortress.images.clearLog.png");
			buttonXP_LogClearFiles.ImageNormal = Image.FromStream(iconStream);

			// The program list takes the main form's small image list because InitApplications and
			// AddFileToPrison store indices from GetIcon called with SHGFI_SYSICONINDEX.
			Win32.SendMessage(listViewProgram.Handle, Win32.LVM_SETIMAGELIST, Win32.LVSIL_SMALL,  WinFortress.m_ipImageListSmall);
			// In the registry list image 0 is the key icon, and in the folder list image 1 is the
			// folder icon; ShowCurrentItem and Filter_Add rely on these indices.
			Win32.SendMessage(listViewRegistry.Handle, Win32.LVM_SETIMAGELIST, Win32.LVSIL_SMALL,  imageListIconsReg.Handle);
			Win32.SendMessage(listViewDirs.Handle, Win32.LVM_SETIMAGELIST, Win32.LVSIL_SMALL,  imageListIcons.Handle);
		}

		

		/// <summary>
		/// Fills the program list from the container, selects the first program, and pushes the
		/// program set to the drivers.
		/// </summary>
		public void Init()
		{
            if (InvokeRequired)
            {
                // When called off the UI thread, Invoke runs this same method on the UI thread and
                // blocks until it finishes.
                InitCallback d = new InitCallback(Init);
                Invoke(d);
            }
            else
            {
                InitApplications();
                listViewProgram.SelectedItems.Clear();
                if (listViewProgram.Items.Count > 0)
                    listViewProgram.Items[0].Selected = true;
                // Called directly because the selection may not change, for example when the list
                // is empty; this still clears and enables or disables the right-hand panes.
                listViewProgram_SelectedIndexChanged(null, null);
                UpdatePrison();
            }
		}

		/// <summary>
		/// Builds the name list in container order (for example "foo" and "bar" for foo.exe and
		/// bar.exe), gives the same list to both driver managers, then calls Save on the container.
		/// </summary>
		private void UpdatePrison()
		{
			WinFortress fmMain = (WinFortress)ParentForm;
			ArrayList arrAppNames = new ArrayList();
			for (int i = 0; i < m_prisonContainer.List.Count; i++)
			{
				PrisonContainer.AppItem item = (PrisonContainer.AppItem)m_prisonContainer.List[i];
				arrAppNames.Add(item.m_stAppName);
			}
			fmMain.m_FrameRegistry.RegDriverMan.PrisonSet(arrAppNames);
			fmMain.m_FrameFiles.FileDriverMan.PrisonSet(arrAppNames);
			m_prisonContainer.Save();
		}

		/// <summary>
		/// Adds one row per stored AppItem and tags it with that item; the row keeps the default
		/// icon when GetIcon fails.
		/// </summary>
		private void InitApplications()
		{
			for (int i = 0; i < m_prisonContainer.List.Count; i++)
			{
				WinFortress fmMain = (WinFortress)ParentForm;
				PrisonContainer.AppItem app = (PrisonContainer.AppItem)m_prisonContainer.List[i];
				ListViewItem lvi = new ListViewItem(app.m_stAppName);
				lvi.Tag = app;
				int iIconIndex = 0;
				if (fmMain.GetIcon(app.m_stAppPath, Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_USEFILEATTRIBUTES, out iIconIndex))
					lvi.ImageIndex = iIconIndex;
				listViewProgram.Items.Add(lvi);

			}
			DeleteNotUsedDirs();
		}


		/// <summary>
		/// Adds a program from a file path, or from a shortcut that is resolved first, and seeds it
		/// with default writable registry keys and folders.
		/// </summary>
		private void AddFileToPrison(string stFilename)
		{
			WinFortress m_parent = (WinFortress)ParentForm;
			string stFile = Path.GetFileName(stFilename);
			// A path with no file name part, such as one ending in a backslash, adds nothing.
			if (stFile.Length == 0)
				return;
			//resolve shortcut, path etc.
			string stName = String.Empty;

			// The extension test ignores case, so both ".LNK" and ".lnk" are resolved; the target
			// is read into a 1024-character buffer and replaces the path.
			if (String.Compare(Path.GetExtension(stFilename), ".lnk", true) == 0)
			{
				StringBuilder sb = new StringBuilder(1024);
				ShortCuts.ResolveShortcut(stFilename, sb, 1024);
				stFilename = sb.ToString();
			}
			// The display and app name drop folder and extension: "C:\Tools\foo.exe" becomes
			// "foo".
			stName = Path.GetFileNameWithoutExtension(stFilename);
			ListViewItem newItem = new ListViewItem(stName);
			int iIconIndex = 0;
			if (m_parent.GetIcon(stFilename, Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_USEFILEATTRIBUTES, out iIconIndex))
				newItem.ImageIndex = iIconIndex;

			PrisonContainer.AppItem app = new PrisonContainer.AppItem(stFilename, stName, m_stConfigDir);
			//add program to list, tag to list item
			newItem.Tag = app;
			listViewProgram.Items.Add(newItem);
			listViewProgram.SelectedItems.Clear();
			// Selecting the new row runs the program selection handler, which clears both
			// right-hand lists; the defaults below are added after that, into the empty lists.
			newItem.Selected = true;
			// Default registry keys, all drawn with the key icon at index 0.
			listViewRegistry.Items.Add("HKEY_CURRENT_USER\\Software\\", 0);
			listViewRegistry.Items.Add("HKEY_LOCAL_MACHINE\\SYSTEM\\", 0);
			listViewRegistry.Items.Add("HKEY_LOCAL_MACHINE\\Software\\", 0);
			string stPath;
			if (m_parent.RetrieveExeFolder(stFilename, out stPath))
			{
				listViewDirs.Items.Add(stPath, 1);
			}
			// Environment variables that are not set are skipped; each folder that is found is
			// drawn with the folder icon at index 1.
			if (IsVariableExist("TEMP", out stPath))
			{
				listViewDirs.Items.Add(stPath, 1);
			}
			if (IsVariableExist("APPDATA", out stPath))
			{
				listViewDirs.Items.Add(stPath, 1);
			}
			if (IsVariableExist("ProgramFiles", out stPath))
			{
				listViewDirs.Items.Add(stPath, 1);
			}
			//save current entry
			AddToPrisonCurrentItem();
		}

		/// <summary>
		/// Shows a file dialog filtered to .exe and .com first. UpdatePrison runs even when the
		/// dialog is cancelled.
		/// </summary>
		private void buttonProgramAdd_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog myDialog = new OpenFileDialog();
			myDialog.Filter = "Executable files (*.exe;*.com)|*.exe;*.com|All files (*.*)|*.*";
            myDialog.FilterIndex = 1 ;
            myDialog.RestoreDirectory = true ;
			if (myDialog.ShowDialog() == DialogResult.OK)
			{
				AddFileToPrison(myDialog.FileName);	
			}
			myDialog.Dispose();
			UpdatePrison();
		}

		/// <summary>
		/// Returns false only when the variable is not set, which GetEnvironmentVariable reports as
		/// null.
		/// </summary>
		bool IsVariableExist(string stVar, out string stPath)
		{
			stPath = String.Empty;
			try
			{
				stPath = Environment.GetEnvironmentVariable(stVar);
			}
			catch{}
			if (stPath == null)
				return false;
			return true;
		}

		private void buttonProgramRemove_Click(object sender, System.EventArgs e)
		{
			DeleteCurrentProgram();
		}

		/// <summary>
		/// Removes the selected program from both the container and the list view, then re-pushes
		/// the program set. It does nothing when no program is selected.
		/// </summary>
		void DeleteCurrentProgram()
		{
			PrisonContainer.AppItem item;
			if (!GetCurrentAppItem(out item))
				return;
			// The row index is read before the container removal, while the selection still
			// exists.
			int index = listViewProgram.SelectedItems[0].Index;
			//remove from program list
			m_prisonContainer.Remove(item);
			//remove from listview
			listViewProgram.Items[index].Remove();
			UpdatePrison();
		}

		/// <summary>
		/// Copies the list views' current contents into the selected item's sorted lists, then adds
		/// that item to the container and re-sorts the container by AppItemComparer. Called only
		/// once, for a newly added item.
		/// </summary>
		void AddToPrisonCurrentItem()
		{
			PrisonContainer.AppItem item;
			if (!GetCurrentAppItem(out item))
			    return;
			//process registry items
			item.m_listRegistry.Clear();
			for (int i = 0; i < listViewRegistry.Items.Count; i++)
			{
				item.m_listRegistry.Add(listViewRegistry.Items[i].Text);
			}
			item.m_listRegistry.Sort();

			//process folder items
			item.m_listDirs.Clear();
			for (int i = 0; i < listViewDirs.Items.Count; i++)
			{
				item.m_listDirs.Add(listViewDirs.Items[i].Text);
			}
			item.m_listDirs.Sort();
			//add to m_prison container
			m_prisonContainer.List.Add(item);
			m_prisonContainer.List.Sort(new PrisonContainer.AppItemComparer());
		}

		/// <summary>
		/// Rebuilds both right-hand lists from the selected item and sets the two log checkboxes
		/// from its flags; it does nothing when no program is selected.
		/// </summary>
		void ShowCurrentItem()
		{
			PrisonContainer.AppItem item;
			if (!GetCurrentAppItem(out item))
			    return;
            listViewRegistry.Items.Clear();
			for (int i = 0; i < item.m_listRegistry.Count; i++)
			{
				ListViewItem newItem = new ListViewItem((string)item.m_listRegistry[i], 0);
				listViewRegistry.Items.Add(newItem);
			}
			listViewDirs.Items.Clear();
			for (int i = 0; i < item.m_listDirs.Count; i++)
			{
				ListViewItem newItem = new ListViewItem((string)item.m_listDirs[i], 1);
				listViewDirs.Items.Add(newItem);
			}
			cbLogToFileRegistry.Checked = item.m_bLogRegistry;
			cbLogToFileFiles.Checked = item.m_bLogFiles;
		}

		/// <summary>
		/// Clears both lists first so that no stale entries remain when nothing is selected, then
		/// shows the selected item and enables the editing controls only while a program is
		/// selected.
		/// </summary>
		private void listViewProgram_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			bool bEnable = listViewProgram.SelectedItems.Count > 0;
			listViewRegistry.Items.Clear();
			listViewDirs.Items.Clear();
			ShowCurrentItem();
			TBRegistryKey.Text = String.Empty;
			TBDirectory_Path.Text = String.Empty;
			listViewRegistry.Enabled = bEnable;
			TBRegistryKey.Enabled = bEnable;
			btnRegistryAddKey.Enabled = bEnable;
			btnRegistryUpdateKey.Enabled = bEnable;
			btnRegistryRemoveKey.Enabled = bEnable;
			listViewDirs.Enabled = bEnable;
			buttonXP_Browse.Enabled = bEnable;
			TBDirectory_Path.Enabled = bEnable;
			btn_AddFiles_Dir.Enabled = bEnable;
			btn_UpdateFiles_Dir.Enabled = bEnable;
			btn_RemoveFiles_Dir.Enabled = bEnable;
			cbLogToFileRegistry.Enabled = bEnable;
			buttonXP_LogClearRegistry.Enabled = bEnable;
			buttonXP_LogViewRegistry.Enabled = bEnable;
			cbLogToFileFiles.Enabled = bEnable;
			buttonXP_LogClearFiles.Enabled = bEnable;
			buttonXP_LogViewFiles.Enabled = bEnable;
			buttonXP_Start.Enabled = bEnable;
		}

		/// <summary>
		/// Copies the selected row's text into the edit box so it can be changed; when nothing is
		/// selected, the box is emptied.
		/// </summary>
		void SelectedIndexChanged(ListView lv, TextBox tb)
		{
			if (lv.SelectedItems.Count <= 0)
			{
				tb.Text = String.Empty;
				return;
			}

			int index = lv.SelectedItems[0].Index;
			tb.Text = lv.Items[index].Text;
		}

		private void listViewRegistry_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			SelectedIndexChanged((ListView)sender, TBRegistryKey);
		}

		private void listViewDirs_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			SelectedIndexChanged((ListView)sender, TBDirectory_Path);
		}

		/// <summary>
		/// Only fills the path box; the folder is added by the Add button or Enter.
		/// </summary>
		private void buttonXP_Browse_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog myDlg = new FolderBrowserDialog();
			myDlg.Description = "Please select folder for monitor";
			myDlg.ShowNewFolderButton = false;
			if ( myDlg.ShowDialog() != DialogResult.OK)
				return ;
			TBDirectory_Path.Text = myDlg.SelectedPath;
		}

		/// <summary>
		/// Empties the text box afterwards, even when nothing was added because the text was empty
		/// or already listed.
		/// </summary>
		void Filter_Add(ArrayList appArrList, TextBox tbSource, ListView lv, int iImageIndex)
		{
			Filter_Add(appArrList, tbSource.Text, lv, iImageIndex);
			tbSource.Text = String.Empty;
		}
		/// <summary>
		/// Adds the text to the list view and to the item's list, keeping the list sorted. Empty
		/// text and text that exactly matches an existing row are ignored.
		/// </summary>
		void Filter_Add(ArrayList appArrList, string stTextToAdd, ListView lv, int iImageIndex)
		{
			if (stTextToAdd.Length == 0)
				return;
			for (int i = 0; i < lv.Items.Count; i++)
			{
				if (stTextToAdd.CompareTo(lv.Items[i].Text) == 0)
					return;
			}
			ListViewItem lvi = new ListViewItem(stTextToAdd, iImageIndex);
			lv.Items.Add(lvi);
			appArrList.Add(stTextToAdd);
			appArrList.Sort();
			// Scrolls to the new row, which is appended at the end of the view even though the
			// backing list is sorted.
			lv.EnsureVisible(lv.Items.Count - 1);
			m_prisonContainer.Save();
		}
		/// <summary>
		/// Replaces the selected row's text and then rebuilds the item's list from every row, so
		/// the list and the view hold the same entries, sorted.
		/// </summary>
		void Filter_Change(ArrayList appArrList, TextBox tbSource, ListView lv)
		{
			string stName = tbSource.Text;
			if (stName.Length == 0)
				return;
			if (lv.SelectedItems.Count == 0)
				return;
			int i = lv.SelectedItems[0].Index;
			ListViewItem lvi = lv.Items[i];
			lvi.Text = tbSource.Text;
			appArrList.Clear();
			for (int j = 0; j < lv.Items.Count; j++)
			{
				ListViewItem item = lv.Items[j];
				appArrList.Add(item.Text);
			}
			appArrList.Sort();
			tbSource.Text = string.Empty;
			m_prisonContainer.Save();
		}

		/// <summary>
		/// Removes the selected row, selects its neighbour, and rebuilds the item's sorted list
		/// from the rows that remain.
		/// </summary>
		void Filter_Delete(ArrayList appArrList, TextBox tbSource, ListView lv)
		{
			if (lv.SelectedItems.Count == 0)
				return;
			int i = lv.SelectedItems[0].Index;
			lv.Items[i].Remove();
			//after deleting we need to change seleted item
			if (lv.Items.Count > 0)
			{
				// With 3 rows, deleting index 2 leaves 2 rows; i = 2 is past the end, so index 1
				// becomes selected.
				if (i >= lv.Items.Count)
					i = lv.Items.Count - 1;
				lv.SelectedItems.Clear();
				lv.Items[i].Selected = true;
			}
			appArrList.Clear();
			for (int j = 0; j < lv.Items.Count; j++)
			{
				ListViewItem item = lv.Items[j];
				appArrList.Add(item.Text);
			}
			// PrisonContainer.Find searches the list by halves, so it must stay sorted.
			appArrList.Sort();
			tbSource.Text = String.Empty;
			m_prisonContainer.Save();
		}

		

		/// <summary>
		/// The add, change and delete handlers for registry keys and folders pass the selected
		/// item's matching list, so edits go straight into that AppItem.
		/// </summary>
		private void btn_AddFiles_Dir_Click(object sender, System.EventArgs e)
		{
			PrisonContainer.AppItem item;
			if (!GetCurrentAppItem(out item))
			    return;
			Filter_Add(item.m_listDirs, TBDirectory_Path, listViewDirs, 1);			
		}

		private void btnRegistryAddKey_Click(object sender, System.EventArgs e)
		{
			PrisonContainer.AppItem item;
			if (!GetCurrentAppItem(out item))
			    return;
			Filter_Add(item.m_listRegistry, TBRegistryKey, listViewRegistry, 0);	
		}

		private void btn_RemoveFiles_Dir_Click(object sender, System.EventArgs e)
		{
			PrisonContainer.AppItem item;
			if (!GetCurrentAppItem(out item))
			    return;
			Filter_Delete(item.m_listDirs, TBDirectory_Path, listViewDirs);
		}

		private void btn_UpdateFiles_Dir_Click(object sender, System.EventArgs e)
		{
			PrisonContainer.AppItem item;
			if (!GetCurrentAppItem(out item))
			    return;
			Filter_Change(item.m_listDirs, TBDirectory_Path, listViewDirs);
		}

		/// <summary>
		/// The out value must be assigned, so a new AppItem is created even when the result is
		/// false; callers ignore it then. MultiSelect is off, so there is at most one selected row.
		/// </summary>
		bool GetCurrentAppItem(out PrisonContainer.AppItem item)
		{
			item = new PrisonContainer.AppItem();
			if (listViewProgram.SelectedItems.Count == 0)
				return false;
			int index = listViewProgram.SelectedItems[0].Index;
			item = (PrisonContainer.AppItem)listViewProgram.Items[index].Tag;
			return true;
		}

		private void btnRegistryUpdateKey_Click(object sender, System.EventArgs e)
		{
			PrisonContainer.AppItem item;
			if (!GetCurrentAppItem(out item))
			    return;
			Filter_Change(item.m_listRegistry, TBRegistryKey, listViewRegistry);
		}

		private void btnRegistryRemoveKey_Click(object sender, System.EventArgs e)
		{
			PrisonContainer.AppItem item;
			if (!GetCurrentAppItem(out item))
			    return;
			Filter_Delete(item.m_listRegistry, TBRegistryKey, listViewRegistry);
		}

		/// <summary>
		/// Maps the process ID to its file name, then asks the container whether that program is
		/// confined and whether stValue is allowed. bAccess carries the answer, and the return
		/// value tells whether a match was found.
		/// </summary>
		public bool IsPrisoner(int iPid, string stValue, PrisonContainer.EN_SEARCH_TYPE stype, out bool bAccess)
		{
			bAccess = false;
			WinFortress fmMain = (WinFortress)ParentForm;
			WinFortress.CProcessID itemPId;
			// An unknown process ID is reported as not confined, with bAccess false.
			if (!fmMain.GetProcessByID(iPid, out itemPId))
				return false;
			PrisonContainer.AppItem foundItem = null;
			bool bResult = m_prisonContainer.Find(itemPId.m_stFilename, stValue, stype, out bAccess, out foundItem);
			if (bResult)
			{
				// A row is logged only when the matching item has logging on for this search type,
				// registry or folders.
				if ((foundItem.m_bLogRegistry && stype == PrisonContainer.EN_SEARCH_TYPE.REGISTRY) ||
					(foundItem.m_bLogFiles && PrisonContainer.EN_SEARCH_TYPE.DIRS == stype))
				{
					//log entry to file
					ArrayList rowEntry = new ArrayList();
					// The row has four cells: time, process file name, status, and the value
					// checked. "allowed" is drawn green and "denied" red.
					LogFile.TableCell time = new LogFile.TableCell(DateTime.Now.ToLongTimeString(), string.Empty);
					rowEntry.Add(time);
					LogFile.TableCell filename = new LogFile.TableCell(itemPId.m_stFilename, string.Empty);
					rowEntry.Add(filename);
					LogFile.TableCell status = new LogFile.TableCell(bAccess ? "allowed" : "denied", bAccess ? LogFile.Colors.colGreenParam : LogFile.Colors.colRedParam);
					rowEntry.Add(status);
					LogFile.TableCell param = new LogFile.TableCell(stValue, string.Empty);
					rowEntry.Add(param);

					switch (stype)
					{
						case PrisonContainer.EN_SEARCH_TYPE.REGISTRY:
							if (foundItem.m_bLogRegistry) 
								foundItem.m_logRegistry.Append(rowEntry);
							break;
						case PrisonContainer.EN_SEARCH_TYPE.DIRS:
							if (foundItem.m_bLogFiles)
								foundItem.m_logFile.Append(rowEntry);
							break;
					}	
                }
			}
			return bResult;											   
		}

		/// <summary>
		/// The two log checkboxes store their state on the selected item and call Save; with
		/// nothing selected, the change is not stored.
		/// </summary>
		private void cbLogToFileRegistry_CheckedChanged(object sender, System.EventArgs e)
		{
			PrisonContainer.AppItem item;
			if (!GetCurrentAppItem(out item))
				return;
			item.m_bLogRegistry = cbLogToFileRegistry.Checked;
			m_prisonContainer.Save();
		}

		private void cbLogToFileFiles_CheckedChanged(object sender, System.EventArgs e)
		{
			PrisonContainer.AppItem item;
			if(!GetCurrentAppItem(out item))
				return;
			item.m_bLogFiles = cbLogToFileFiles.Checked;
			m_prisonContainer.Save();
		}

		/// <summary>
		/// The log view and clear buttons act only on the selected program's own registry or folder
		/// log.
		/// </summary>
		private void buttonXP_LogViewRegistry_Click(object sender, System.EventArgs e)
		{
			PrisonContainer.AppItem item;
			if (!GetCurrentAppItem(out item))
				return;
			item.m_logRegistry.View();
		}

		private void buttonXP_LogViewFiles_Click(object sender, System.EventArgs e)
		{
			PrisonContainer.AppItem item;
			if (!GetCurrentAppItem(out item))
				return;
			item.m_logFile.View();
		}

		private void buttonXP_LogClearRegistry_Click(object sender, System.EventArgs e)
		{
			PrisonContainer.AppItem item;
			if (!GetCurrentAppItem(out item))
				return;			
			item.m_logRegistry.Clear();		
		}

		private void buttonXP_LogClearFiles_Click(object sender, System.EventArgs e)
		{
			PrisonContainer.AppItem item;
			if (!GetCurrentAppItem(out item))
				return;			
			item.m_logFile.Clear();		
		}

		/// <summary>
		/// Launches the stored path of the selected program.
		/// </summary>
		private void buttonXP_Start_Click(object sender, System.EventArgs e)
		{
			PrisonContainer.AppItem item;
			if (!GetCurrentAppItem(out item))
				return;
			Process.Start(item.m_stAppPath);
		}

		private void FramePrison_Resize(object sender, System.EventArgs e)
		{
			WinFortress fmMain = (WinFortress)ParentForm;
			fmMain.ChangeListViewColumnWidth(listViewRegistry);
			fmMain.ChangeListViewColumnWidth(listViewDirs);
		}

		/// <summary>
		/// Drag-out-to-delete state for the program list: set when dragging one of its rows, and
		/// marked once the cursor leaves the list during that drag.
		/// </summary>
		bool m_bProgramDeleteDrag = false;
		bool m_bProgramDeleteDragLeaved = false;
		private void listViewProgram_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Dropping a row back onto its own list reaches this handler, so the flags are reset
			// here and the row is not deleted.
			m_bProgramDeleteDrag = false;
			m_bProgramDeleteDragLeaved = false;
			string[] fileNames = null;
			if(!e.Data.GetDataPresent(DataFormats.FileDrop, false))
				return;
			try
			{
				fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
			}
			catch (System.Exception ex)
			{
				Trace.WriteLine("Error in DragDrop function: " + ex.Message);
			}
			if (fileNames == null)
				return;
			bool bChanged = false;
			foreach(string fileName in (string[])fileNames)
			{
				// Skips dropped names that have no extension or no file name part.
				if (Path.GetExtension(fileName).Length == 0)
					continue;
				if (Path.GetFileName(fileName).Length == 0)
					continue;
				bChanged = true;
				AddFileToPrison(fileName);
			}
			// The drivers are updated once after all dropped files are added, not once per file.
			if (bChanged)
				UpdatePrison();
		}

		private void listViewProgram_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			OnDragDropEnter(e);
		}

		private void listViewProgram_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			int index = listViewProgram.SelectedItems[0].Index;
			m_bProgramDeleteDrag = true;
			m_bProgramDeleteDragLeaved = false;
			// The row text is dragged as a Link, which OnDragDropEnter accepts on string data.
			listViewProgram.DoDragDrop(listViewProgram.Items[index].Text, DragDropEffects.Link);
		}

		private void listViewProgram_DragLeave(object sender, System.EventArgs e)
		{
			if (m_bProgramDeleteDrag)
			{
				m_bProgramDeleteDragLeaved = true;
			}
		}

		/// <summary>
		/// Once the drag has left the list, it is cancelled and the selected program is deleted;
		/// dragging a row out of the list removes it.
		/// </summary>
		private void listViewProgram_QueryContinueDrag(object sender, System.Windows.Forms.QueryContinueDragEventArgs e)
		{
			if (m_bProgramDeleteDrag)
			{
				if (m_bProgramDeleteDragLeaved)
				{
					e.Action = DragAction.Cancel;
					m_bProgramDeleteDrag = false;
					m_bProgramDeleteDragLeaved = false;
					DeleteCurrentProgram();
				}
			}
		}

		/// <summary>
		/// Del removes the key, and Enter and Ctrl+Enter are passed on to the text box handler so
		/// they also work from the list.
		/// </summary>
		private void listViewRegistry_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				btnRegistryRemoveKey_Click(null, null);
			}
			TBRegistryKey_KeyDown(sender, e);
		}

		private void TBRegistryKey_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Ctrl+Enter changes the selected key; Enter with no modifier adds the typed key.
			if ((e.KeyCode == Keys.Return) && (e.Modifiers == Keys.Control))
			{
				btnRegistryUpdateKey_Click(null, null);
			}
			if ((e.KeyCode == Keys.Return) && (e.Modifiers == 0))
			{
				btnRegistryAddKey_Click(null, null);
			}
		}

		/// <summary>
		/// Del deletes the selected program; Ins with no modifier opens the add dialog.
		/// </summary>
		private void listViewProgram_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				DeleteCurrentProgram();
			}
			if ((e.KeyCode == Keys.Insert) && (e.Modifiers == 0))
			{
				buttonProgramAdd_Click(null, null);
			}	
		}

		/// <summary>
		/// Ins opens the folder browser, Ctrl+Enter changes the selected folder, and plain Enter
		/// adds the typed path.
		/// </summary>
		private void TBDirectory_Path_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if ((e.KeyCode == Keys.Insert) && (e.Modifiers == 0))
			{
				buttonXP_Browse_Click(null, null);
			}
			if ((e.KeyCode == Keys.Return) && (e.Modifiers == Keys.Control))
			{
				btn_UpdateFiles_Dir_Click(null, null);
			}
			if ((e.KeyCode == Keys.Return) && (e.Modifiers == 0))
			{
				btn_AddFiles_Dir_Click(null, null);
			}	
		}

		private void listViewDirs_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				btn_RemoveFiles_Dir_Click(null, null);
			}			
			TBDirectory_Path_KeyDown(sender, e);
		}
		/// <summary>
		/// Only names that exist as folders are added, each through Filter_Add, so duplicates are
		/// skipped; nothing is added when no program is selected.
		/// </summary>
		private void listViewDirs_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			string[] fileNames = null;
			if(!e.Data.GetDataPresent(DataFormats.FileDrop, false))
				return;
			try
			{
				fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
			}
			catch (System.Exception ex)
			{
				Trace.WriteLine("Error in DragDrop function: " + ex.Message);
			}
			if (fileNames == null)
				return;
			PrisonContainer.AppItem item;
			if (!GetCurrentAppItem(out item))
				return;

			foreach(string fileName in (string[])fileNames)
			{
				if (Directory.Exists(fileName))
				{
					Filter_Add(item.m_listDirs, fileName, listViewDirs, 1);	
				}
			}
		}

		/// <summary>
		/// Shared by the program and folder lists: dropped files show Copy, plain text shows Link,
		/// and anything else is refused.
		/// </summary>
		private void OnDragDropEnter(System.Windows.Forms.DragEventArgs e)
        {
            if(e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
            else if(e.Data.GetDataPresent(DataFormats.StringFormat))
                e.Effect = DragDropEffects.Link;
			else
				e.Effect = DragDropEffects.None;
		}

		private void listViewDirs_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
		    OnDragDropEnter(e);
		}

		/// <summary>
		/// Same drag-out-to-delete pair as the program list, used here for folder rows.
		/// </summary>
		bool m_bDirDeleteDrag = false;
		bool m_bDirDeleteDragLeaved = false;
		private void listViewDirs_DragLeave(object sender, System.EventArgs e)
		{
			if (m_bDirDeleteDrag)
			{
				m_bDirDeleteDragLeaved = true;
			}
		}

		private void listViewDirs_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			int index = listViewDirs.SelectedItems[0].Index;
			m_bDirDeleteDrag = true;
			m_bDirDeleteDragLeaved = false;
			listViewDirs.DoDragDrop(listViewDirs.Items[index].Text, DragDropEffects.Link);
		}

		/// <summary>
		/// Leaving the list while dragging a folder row cancels the drag and deletes that row.
		/// </summary>
		private void listViewDirs_QueryContinueDrag(object sender, System.Windows.Forms.QueryContinueDragEventArgs e)
		{
			if (m_bDirDeleteDrag)
			{
				if (m_bDirDeleteDragLeaved)
				{
					e.Action = DragAction.Cancel;
					m_bDirDeleteDrag = false;
					m_bDirDeleteDragLeaved = false;
					btn_RemoveFiles_Dir_Click(null, null);
				}
			}
		}

		/// <summary>
		/// Drag-out-to-delete flag for registry rows. This list has no drop handler, so a drag can
		/// only remove a row.
		/// </summary>
		bool m_bRegDeleteDrag = false;
		private void listViewRegistry_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			int index = listViewRegistry.SelectedItems[0].Index;
			m_bRegDeleteDrag = true;
			m_bRegDeleteDragLeaved = false;
			listViewRegistry.DoDragDrop(listViewRegistry.Items[index].Text, DragDropEffects.Link);
		}

		bool m_bRegDeleteDragLeaved = false;
		private void listViewRegistry_QueryContinueDrag(object sender, System.Windows.Forms.QueryContinueDragEventArgs e)
		{
			if (m_bRegDeleteDrag)
			{
				if (m_bRegDeleteDragLeaved)
				{
					e.Action = DragAction.Cancel;
					m_bRegDeleteDrag = false;
					m_bRegDeleteDragLeaved = false;
					btnRegistryRemoveKey_Click(null, null);
				}
			}
		}

		private void listViewRegistry_DragLeave(object sender, System.EventArgs e)
		{
			if (m_bRegDeleteDrag)
			{
				m_bRegDeleteDragLeaved = true;
			}
		}

        /// <summary>
        /// Applies the skin's background colour to the lists and text boxes and its button colour
        /// to every button. Each value is cast to int and read as 32-bit ARGB, so 0xFFF5F5F5 is
        /// opaque with RGB 245, 245, 245.
        /// </summary>
        public void LoadSkin()    
        {
            WinFortress frame = (WinFortress)ParentForm;
            Color bgColor = Color.FromArgb((int)frame.SkinConfig.iColBk);
            listViewProgram.BackColor = bgColor;
            listViewRegistry.BackColor = bgColor;
			TBRegistryKey.BackColor = bgColor;
            listViewDirs.BackColor = bgColor;
            TBDirectory_Path.BackColor = bgColor;
            Color btnColor = Color.FromArgb((int)frame.SkinConfig.iColButtonBk);
            buttonProgramAdd.BackColor = btnColor;
            buttonProgramRemove.BackColor = btnColor;
            buttonXP_Start.BackColor = btnColor;
			buttonXP_LogViewRegistry.BackColor = btnColor;
			buttonXP_LogClearRegistry.BackColor = btnColor;
			buttonXP_LogViewFiles.BackColor = btnColor;
			buttonXP_LogClearFiles.BackColor = btnColor;
			btnRegistryAddKey.BackColor = btnColor;
			btnRegistryUpdateKey.BackColor = btnColor;
			btnRegistryRemoveKey.BackColor = btnColor;
			btn_AddFiles_Dir.BackColor = btnColor;
			btn_UpdateFiles_Dir.BackColor = btnColor;
			btn_RemoveFiles_Dir.BackColor = btnColor;
			buttonXP_Browse.BackColor = btnColor;
        }
		}
}
