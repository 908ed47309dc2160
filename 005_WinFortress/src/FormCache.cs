/*
 * A Windows Forms dialog for viewing and editing the cached allow/deny rules held by a
 * CacheContainer, shown on two tabs: one for programs and one for other items. The caller assigns
 * the container through CCache and opens the dialog with a WinFortress owner. Load then attaches
 * the owner's small image list, applies the skin and builds one row per cached entry. Each row
 * gets a delete button and an access toggle, and their handlers change the container's lists in
 * memory and set m_bDataChanged. When the form closes, that flag and the DialogResult decide
 * whether the container is saved or reloaded. Row numbers in each list view must stay equal to the
 * indexes in the matching cache list, because every handler uses the clicked row to index the
 * data.
 */
namespace WinFortress
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Collections;
	using System.Net.Sockets;
	using System.Management;
	using System.Security.Cryptography;
	using System.Drawing;
	using System.ServiceProcess;
	using System.Windows.Forms;

	public class FormCache : Form
	{
		/// <summary>
		/// Stays null until CCache is assigned; the Init methods return early while it is null, but
		/// the click and Closing handlers use it without a check.
		/// </summary>
		private CacheContainer m_cache = null;

		private WCLPro.ButtonXP buttonXP_RemoveAll;
		private System.ComponentModel.IContainer components;

		Image m_imgClose;
		Image m_imgAllow;
		private WCLPro.ButtonXP buttonXP_Close;
		private System.Windows.Forms.ToolTip toolTips;
		private System.Windows.Forms.TabControl tabControlCache;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private WCLPro.ListViewPro listViewProCacheProgram;
		private WCLPro.ListViewPro listViewProCacheValues;
		private System.Windows.Forms.TabPage tabPageProgs;
		private System.Windows.Forms.TabPage tabPageValues;
		Image m_imgDeny;
		private WCLPro.TransparentLabel transparentLabel6;
		private WCLPro.TransparentSkin tSkin;
		private WCLPro.ButtonXP buttonXPCancel;
		/// <summary>
		/// Set by every delete, toggle or delete-all action and never cleared, so one edit is
		/// enough to make Closing either save or reload the container.
		/// </summary>
		private bool m_bDataChanged;

		public FormCache()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The three resource names must match the images embedded in this assembly; the close
			// image is shared by every delete button and the two spot images by every access
			// button.
			Assembly asm = this.GetType().Assembly;

			Stream sImage = asm.GetManifestResourceStream("WinFortress.images.Close.png");
			m_imgClose = Image.FromStream(sImage);

			sImage = asm.GetManifestResourceStream("WinFortress.images.SpotGreen.png");
			m_imgAllow = Image.FromStream(sImage);

			sImage = asm.GetManifestResourceStream("WinFortress.images.SpotRed.png");
			m_imgDeny = Image.FromStream(sImage);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Detaches the image list that Load attached, so the list view's own teardown
				// leaves the owner's list alone.
				Win32.SendMessage(listViewProCacheProgram.Handle, Win32.LVM_SETIMAGELIST, Win32.LVSIL_SMALL, IntPtr.Zero);

				UnLoadSkin();
				m_imgClose.Dispose();
				m_imgAllow.Dispose();
				m_imgDeny.Dispose();

				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.toolTips = new System.Windows.Forms.ToolTip(this.components);
			this.listViewProCacheProgram = new WCLPro.ListViewPro();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.listViewProCacheValues = new WCLPro.ListViewPro();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.buttonXP_RemoveAll = new WCLPro.ButtonXP();
			this.buttonXP_Close = new WCLPro.ButtonXP();
			this.buttonXPCancel = new WCLPro.ButtonXP();
			this.tabControlCache = new System.Windows.Forms.TabControl();
			this.tabPageProgs = new System.Windows.Forms.TabPage();
			this.tabPageValues = new System.Windows.Forms.TabPage();
			this.transparentLabel6 = new WCLPro.TransparentLabel();
			this.tSkin = new WCLPro.TransparentSkin();
			this.tabControlCache.SuspendLayout();
			this.tabPageProgs.SuspendLayout();
			this.tabPageValues.SuspendLayout();
			this.SuspendLayout();
			// 
			// listViewProCacheProgram
			// 
			this.listViewProCacheProgram.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listViewProCacheProgram.BackColor = System.Drawing.Color.WhiteSmoke;
			this.listViewProCacheProgram.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.listViewProCacheProgram.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																									   this.columnHeader1,
																									   this.columnHeader2,
																									   this.columnHeader3});
			this.listViewProCacheProgram.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.listViewProCacheProgram.FullRowSelect = true;
			this.listViewProCacheProgram.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewProCacheProgram.HideSelection = false;
			this.listViewProCacheProgram.Location = new System.Drawing.Point(8, 8);
			this.listViewProCacheProgram.MultiSelect = false;
			this.listViewProCacheProgram.Name = "listViewProCacheProgram";
			this.listViewProCacheProgram.Size = new System.Drawing.Size(516, 280);
			this.listViewProCacheProgram.TabIndex = 1;
			this.toolTips.SetToolTip(this.listViewProCacheProgram, "Cached programs");
			this.listViewProCacheProgram.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "";
			this.columnHeader1.Width = 24;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Access";
			this.columnHeader2.Width = 72;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Program";
			this.columnHeader3.Width = 437;
			// 
			// listViewProCacheValues
			// 
			this.listViewProCacheValues.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listViewProCacheValues.BackColor = System.Drawing.Color.WhiteSmoke;
			this.listViewProCacheValues.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.listViewProCacheValues.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																									  this.columnHeader4,
																									  this.columnHeader5,
																									  this.columnHeader6});
			this.listViewProCacheValues.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.listViewProCacheValues.FullRowSelect = true;
			this.listViewProCacheValues.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewProCacheValues.HideSelection = false;
			this.listViewProCacheValues.Location = new System.Drawing.Point(8, 8);
			this.listViewProCacheValues.MultiSelect = false;
			this.listViewProCacheValues.Name = "listViewProCacheValues";
			this.listViewProCacheValues.Size = new System.Drawing.Size(516, 280);
			this.listViewProCacheValues.TabIndex = 6;
			this.toolTips.SetToolTip(this.listViewProCacheValues, "Cached items");
			this.listViewProCacheValues.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "";
			this.columnHeader4.Width = 24;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "Access";
			this.columnHeader5.Width = 72;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Item";
			this.columnHeader6.Width = 437;
			// 
			// buttonXP_RemoveAll
			// 
			this.buttonXP_RemoveAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonXP_RemoveAll.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_RemoveAll.Image = null;
			this.buttonXP_RemoveAll.Location = new System.Drawing.Point(24, 388);
			this.buttonXP_RemoveAll.Name = "buttonXP_RemoveAll";
			this.buttonXP_RemoveAll.Padding = 5;
			this.buttonXP_RemoveAll.Size = new System.Drawing.Size(75, 20);
			this.buttonXP_RemoveAll.TabIndex = 1;
			this.buttonXP_RemoveAll.Text = "Delete All";
			this.toolTips.SetToolTip(this.buttonXP_RemoveAll, "Delete all rules");
			this.buttonXP_RemoveAll.Click += new System.EventHandler(this.buttonXP_RemoveAll_Click);
			// 
			// buttonXP_Close
			// 
			this.buttonXP_Close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonXP_Close.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_Close.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonXP_Close.Image = null;
			this.buttonXP_Close.Location = new System.Drawing.Point(448, 388);
			this.buttonXP_Close.Name = "buttonXP_Close";
			this.buttonXP_Close.Padding = 5;
			this.buttonXP_Close.Size = new System.Drawing.Size(55, 20);
			this.buttonXP_Close.TabIndex = 3;
			this.buttonXP_Close.Text = "Save";
			this.toolTips.SetToolTip(this.buttonXP_Close, "Save and close");
			this.buttonXP_Close.Click += new System.EventHandler(this.buttonXP_Close_Click);
			// 
			// buttonXPCancel
			// 
			this.buttonXPCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonXPCancel.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXPCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonXPCancel.Image = null;
			this.buttonXPCancel.Location = new System.Drawing.Point(508, 388);
			this.buttonXPCancel.Name = "buttonXPCancel";
			this.buttonXPCancel.Padding = 5;
			this.buttonXPCancel.Size = new System.Drawing.Size(55, 20);
			this.buttonXPCancel.TabIndex = 35;
			this.buttonXPCancel.Text = "Cancel";
			this.toolTips.SetToolTip(this.buttonXPCancel, "Cancel");
			this.buttonXPCancel.Click += new System.EventHandler(this.buttonXPCancel_Click);
			// 
			// tabControlCache
			// 
			this.tabControlCache.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControlCache.Controls.Add(this.tabPageProgs);
			this.tabControlCache.Controls.Add(this.tabPageValues);
			this.tabControlCache.Location = new System.Drawing.Point(24, 44);
			this.tabControlCache.Name = "tabControlCache";
			this.tabControlCache.SelectedIndex = 0;
			this.tabControlCache.Size = new System.Drawing.Size(540, 324);
			this.tabControlCache.TabIndex = 4;
			// 
			// tabPageProgs
			// 
			this.tabPageProgs.BackColor = System.Drawing.Color.WhiteSmoke;
			this.tabPageProgs.Controls.Add(this.listViewProCacheProgram);
			this.tabPageProgs.Location = new System.Drawing.Point(4, 22);
			this.tabPageProgs.Name = "tabPageProgs";
			this.tabPageProgs.Size = new System.Drawing.Size(532, 298);
			this.tabPageProgs.TabIndex = 0;
			this.tabPageProgs.Text = "Programs";
			// 
			// tabPageValues
			// 
			this.tabPageValues.BackColor = System.Drawing.Color.WhiteSmoke;
			this.tabPageValues.Controls.Add(this.listViewProCacheValues);
			this.tabPageValues.Location = new System.Drawing.Point(4, 22);
			this.tabPageValues.Name = "tabPageValues";
			this.tabPageValues.Size = new System.Drawing.Size(532, 298);
			this.tabPageValues.TabIndex = 1;
			this.tabPageValues.Text = "Items";
			// 
			// transparentLabel6
			// 
			this.transparentLabel6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.transparentLabel6.BackColor = System.Drawing.Color.Transparent;
			this.transparentLabel6.Font = new System.Drawing.Font("Tahoma", 8.25F, (System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic), System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.transparentLabel6.Location = new System.Drawing.Point(24, 20);
			this.transparentLabel6.Name = "transparentLabel6";
			this.transparentLabel6.Size = new System.Drawing.Size(540, 16);
			this.transparentLabel6.TabIndex = 26;
			this.transparentLabel6.Text = "Rules automatically applied to the activity detected...";
			this.transparentLabel6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.transparentLabel6.TransparentBk = true;
			// 
			// tSkin
			// 
			this.tSkin.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tSkin.BackColor = System.Drawing.Color.Transparent;
			this.tSkin.ImList = null;
			this.tSkin.Location = new System.Drawing.Point(0, 0);
			this.tSkin.Name = "tSkin";
			this.tSkin.Size = new System.Drawing.Size(588, 420);
			this.tSkin.TabIndex = 34;
			this.tSkin.TabStop = false;
			// 
			// FormCache
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonXPCancel;
			this.ClientSize = new System.Drawing.Size(588, 418);
			this.Controls.Add(this.buttonXPCancel);
			this.Controls.Add(this.buttonXP_RemoveAll);
			this.Controls.Add(this.buttonXP_Close);
			this.Controls.Add(this.transparentLabel6);
			this.Controls.Add(this.tabControlCache);
			this.Controls.Add(this.tSkin);
			this.MinimumSize = new System.Drawing.Size(500, 400);
			this.Name = "FormCache";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Cache";
			this.Resize += new System.EventHandler(this.FormCache_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormCache_Closing);
			this.Load += new System.EventHandler(this.FormCache_Load);
			this.tabControlCache.ResumeLayout(false);
			this.tabPageProgs.ResumeLayout(false);
			this.tabPageValues.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void FormCache_Load(object sender, EventArgs e)
		{
			// Attaches the owner's small image list so the icon indexes from GetIcon can be shown
			// in the Program column; this requires Owner to be a WinFortress before the form
			// loads.
			Win32.SendMessage(listViewProCacheProgram.Handle, Win32.LVM_SETIMAGELIST, Win32.LVSIL_SMALL, WinFortress.m_ipImageListSmall);
			
			LoadSkin();
			// Runs after LoadSkin, so rows are built once the skin colours are in place; InitCache
			// is called only here, while both list views are still empty.
			InitCache();
		}

		private void InitCache()
		{
			if (null == m_cache)
				return;

			InitCachePrograms();
			InitCacheValues();
		}

		private void InitCachePrograms()
		{
			listViewProCacheProgram.AllowSubItemImages();

			if (null == m_cache)
				return;

			// An empty program list returns before Owner is cast, so no rows or icons are
			// requested.
			if (m_cache.Data.m_listPrograms.Count <= 0) 
			{
				return;
			}

			WinFortress wf = (WinFortress)Owner;

			// Because the view starts empty, row i is the item just added, which is what the
			// AddControl calls for columns 0 to 2 rely on.
			for (int i = 0; i < m_cache.Data.m_listPrograms.Count; i++) 
			{
				CacheContainer.CacheItem citem = (CacheContainer.CacheItem)m_cache.Data.m_listPrograms[i];

				string[] sitems = new string[listViewProCacheProgram.Columns.Count];
				sitems[0] = string.Empty;
				sitems[1] = string.Empty;
				sitems[2] = string.Empty;
				ListViewItem item = new ListViewItem(sitems);
				listViewProCacheProgram.Items.Add(item);

				WCLPro.ButtonXP btnRem = new WCLPro.ButtonXP();
				btnRem.BackColor = Color.LightSteelBlue;
				btnRem.Text = string.Empty;
				btnRem.Click += new EventHandler(btnRemove_ClickProgram);
				btnRem.ImageNormal = m_imgClose;
				toolTips.SetToolTip(btnRem, "Delete Rule");
				listViewProCacheProgram.AddControl(btnRem, 0, i);

				WCLPro.ButtonXP btnAccess = new WCLPro.ButtonXP();
				btnAccess.BackColor = Color.LightSteelBlue;
				btnAccess.ImageAlign = ContentAlignment.MiddleRight;
				btnAccess.TextAlign = ContentAlignment.MiddleLeft;
				btnAccess.Font = new System.Drawing.Font("Tahoma", 8);
				btnAccess.Click += new EventHandler(btnAccess_ClickProgram);
				SetButtonAccess(btnAccess, citem.m_bAllow);
				listViewProCacheProgram.AddControl(btnAccess, 1, i);

				int iIconIndex;
				// The Shell flag SHGFI_USEFILEATTRIBUTES makes the icon lookup work from the path
				// string alone, so a program file that no longer exists can still get an icon; if
				// the lookup fails, the row simply has no image.
				if (wf.GetIcon(citem.m_stValue, Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_USEFILEATTRIBUTES, out iIconIndex)) 
				{
					listViewProCacheProgram.SetSubitemImage(listViewProCacheProgram.Items.Count - 1, 2, iIconIndex);
				}

				Label label = new Label();
				// Shows only the file name, for example "app.exe" for "C:\Tools\app.exe"; the full
				// path is kept in the tooltip below.
				label.Text = Path.GetFileName(citem.m_stValue);
				label.Font = new System.Drawing.Font("Tahoma", 8);
				label.TextAlign = ContentAlignment.MiddleLeft;
				listViewProCacheProgram.AddControl(label, 2, i, true);
				toolTips.SetToolTip(label, citem.m_stValue);
			}
		}

		private void InitCacheValues()
		{
			if (null == m_cache)
				return;
			if (m_cache.Data.m_listValues.Count <= 0)
			{
				return;
			}

			for (int i = 0; i < m_cache.Data.m_listValues.Count; i++) 
			{
				CacheContainer.CacheItem citem = (CacheContainer.CacheItem)m_cache.Data.m_listValues[i];

				string[] sitems = new string[listViewProCacheValues.Columns.Count];
				sitems[0] = string.Empty;
				sitems[1] = string.Empty;
				sitems[2] = string.Empty;
				ListViewItem item = new ListViewItem(sitems);
				listViewProCacheValues.Items.Add(item);

				WCLPro.ButtonXP btnRem = new WCLPro.ButtonXP();
				btnRem.BackColor = Color.LightSteelBlue;
				btnRem.Text = string.Empty;
				btnRem.Click += new EventHandler(btnRemove_ClickValue);
				btnRem.ImageNormal = m_imgClose;
				toolTips.SetToolTip(btnRem, "Delete Rule");
				listViewProCacheValues.AddControl(btnRem, 0, i);

				WCLPro.ButtonXP btnAccess = new WCLPro.ButtonXP();
				btnAccess.BackColor = Color.LightSteelBlue;
				btnAccess.ImageAlign = ContentAlignment.MiddleRight;
				btnAccess.TextAlign = ContentAlignment.MiddleLeft;
				btnAccess.Font = new System.Drawing.Font("Tahoma", 8);
				btnAccess.Click += new EventHandler(btnAccess_ClickValue);
				SetButtonAccess(btnAccess, citem.m_bAllow);
				listViewProCacheValues.AddControl(btnAccess, 1, i);

				Label label = new Label();
				// Unlike program rows, item rows show the whole stored value and have no icon or
				// tooltip.
				label.Text = citem.m_stValue;
				label.Font = new System.Drawing.Font("Tahoma", 8);
				label.TextAlign = ContentAlignment.MiddleLeft;
				listViewProCacheValues.AddControl(label, 2, i);
			}
		}


		/// <summary>
		/// The tooltip names the opposite of the current state, because a click on the button flips
		/// it.
		/// </summary>
		private void SetButtonAccess(WCLPro.ButtonXP btn, bool bAccess)
		{
			if (null == btn)
				return;

			if (bAccess) 
			{
				btn.Text = "Allowed";
				btn.ImageNormal = m_imgAllow;
				toolTips.SetToolTip(btn, "Click to Deny");
			} 
			else 
			{
				btn.Text = "Denied";
				btn.ImageNormal = m_imgDeny;
				toolTips.SetToolTip(btn, "Click to Allow");
			}
		}

		private void btnRemove_ClickProgram(object sender, EventArgs e)
		{
			int iRow;
			if (!listViewProCacheProgram.GetClickedItem(sender, out iRow))
				return;

			m_bDataChanged = true;
			listViewProCacheProgram.RemoveItem(iRow);
			// Removing the same index from the view and from the cache list keeps the two aligned,
			// so later clicks still index the right entry.
			m_cache.Data.m_listPrograms.RemoveAt(iRow);			
		}

		private void btnRemove_ClickValue(object sender, EventArgs e)
		{
			int iRow;
			if (!listViewProCacheValues.GetClickedItem(sender, out iRow))
				return;

			m_bDataChanged = true;
			listViewProCacheValues.RemoveItem(iRow);
			m_cache.Data.m_listValues.RemoveAt(iRow);			
		}

		private void btnAccess_ClickProgram(object sender, EventArgs e)
		{
			int iRow;
			if (!listViewProCacheProgram.GetClickedItem(sender, out iRow))
				return;

			m_bDataChanged = true;
			// The toggled item is written back into slot iRow of the list, and the button in
			// column 1 of that row is then repainted to match the new state.
			CacheContainer.CacheItem citem = (CacheContainer.CacheItem)m_cache.Data.m_listPrograms[iRow];
			citem.m_bAllow = !citem.m_bAllow;
			m_cache.Data.m_listPrograms[iRow] = citem;

			WCLPro.ButtonXP btn = (WCLPro.ButtonXP)listViewProCacheProgram.GetEmbeddedControl(1, iRow);
			SetButtonAccess(btn, citem.m_bAllow);
		}

		private void btnAccess_ClickValue(object sender, EventArgs e)
		{
			int iRow;
			if (!listViewProCacheValues.GetClickedItem(sender, out iRow))
				return;

			m_bDataChanged = true;
			CacheContainer.CacheItem citem = (CacheContainer.CacheItem)m_cache.Data.m_listValues[iRow];
			citem.m_bAllow = !citem.m_bAllow;
			m_cache.Data.m_listValues[iRow] = citem;

			WCLPro.ButtonXP btn = (WCLPro.ButtonXP)listViewProCacheValues.GetEmbeddedControl(1, iRow);
			SetButtonAccess(btn, citem.m_bAllow);
		}

		/// <summary>
		/// Runs on every resize and uses the owner's column-width logic for both lists, hidden tab
		/// included.
		/// </summary>
		private void FormCache_Resize(object sender, EventArgs e)
		{
			WinFortress wf = (WinFortress)Owner;
			wf.ChangeListViewColumnWidth(listViewProCacheProgram);
			wf.ChangeListViewColumnWidth(listViewProCacheValues);
		}

		private void buttonXP_Save_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		private void buttonXP_RemoveAll_Click(object sender, EventArgs e)
		{
			// Clears only the list on the visible tab; the other tab's rules and rows stay
			// untouched.
			if (tabControlCache.SelectedTab.Equals(tabPageProgs)) 
			{
				m_bDataChanged = true;
				m_cache.Data.m_listPrograms.Clear();
				listViewProCacheProgram.RemoveAll();
			} 
			else if (tabControlCache.SelectedTab.Equals(tabPageValues)) 
			{
				m_bDataChanged = true;
				m_cache.Data.m_listValues.Clear();
				listViewProCacheValues.RemoveAll();
			}
		}

		private void buttonXP_Close_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		private void FormCache_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The cache is written only when a delete or a toggle has set this flag and Save was
			// pressed; Cancel or closing the dialog takes the stored rules back.
			if (m_bDataChanged && DialogResult == DialogResult.OK) 
			{
				// Reached only when Save set DialogResult to OK; Cancel sets it to Cancel through
				// both the button and CancelButton.
				m_cache.Save();
			}
			else if (m_bDataChanged)
			{
				m_cache.Reload();
			}
		}
		/// <summary>
		/// Write-only; it must be set before the form loads, or both tabs stay empty.
		/// </summary>
		public CacheContainer CCache
		{
			set
			{
				m_cache = value;
			}
		}

		private void UnLoadSkin()
		{
			tSkin.UnloadImages();
		}

		private void LoadSkin()
		{
			// Releases any earlier skin images first, so loading the skin again does not stack
			// images.
			UnLoadSkin();

			WinFortress wf = (WinFortress)Owner;

			ArrayList arrImages = new ArrayList();

			// The eight file names are appended straight to stSkinCurrentPath, so that path must
			// end with a separator; a missing file makes Image.FromFile throw, which stops Load.
			arrImages.Add(Image.FromFile(wf.Config.stSkinCurrentPath + "cache1.png"));
			arrImages.Add(Image.FromFile(wf.Config.stSkinCurrentPath + "cache2.png"));
			arrImages.Add(Image.FromFile(wf.Config.stSkinCurrentPath + "cache3.png"));
			arrImages.Add(Image.FromFile(wf.Config.stSkinCurrentPath + "cache4.png"));
			arrImages.Add(Image.FromFile(wf.Config.stSkinCurrentPath + "cache5.png"));
			arrImages.Add(Image.FromFile(wf.Config.stSkinCurrentPath + "cache6.png"));
			arrImages.Add(Image.FromFile(wf.Config.stSkinCurrentPath + "cache7.png"));
			arrImages.Add(Image.FromFile(wf.Config.stSkinCurrentPath + "cache8.png"));

			tSkin.ImList = arrImages;

			// The skin stores colours as packed ARGB integers; the value is cast to int before
			// Color.FromArgb reads it.
			Color cBk = Color.FromArgb((int)wf.SkinConfig.iColBk);
			listViewProCacheProgram.BackColor = cBk;
			listViewProCacheValues.BackColor = cBk;
			tabPageProgs.BackColor = cBk;
			tabPageValues.BackColor = cBk;

			Color cBtnBk = Color.FromArgb((int)wf.SkinConfig.iColButtonBk);
			buttonXP_RemoveAll.BackColor = cBtnBk; 
			buttonXP_Close.BackColor = cBtnBk;
			buttonXPCancel.BackColor = cBtnBk;

			// Reparenting the label onto the skin control makes it draw over the skin image rather
			// than the form.
			transparentLabel6.Parent = tSkin;

			BackgroundImage = wf.BackgroundImage;
			Icon = wf.Icon;
		}

		private void buttonXPCancel_Click(object sender, System.EventArgs e)
		{
			// CancelButton and the button's DialogResult already give Cancel, so Closing sees a
			// non-OK result and does not save.
			Close();
		}
	}
}
