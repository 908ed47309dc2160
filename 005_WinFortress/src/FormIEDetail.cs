namespace WinFortress
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing.Imaging;
	using System.Reflection;
	using System.Diagnostics;
	using System.Diagnostics.Eventing;

	using WCLPro;

	public class FormIEDetail : System.Windows.Forms.Form
	{
		/// <summary>
		/// Version info last passed to Details; null when the current item has no readable file.
		/// </summary>
		private FileVersionInfo m_fvDetails;
		private TransparentLabel L_Company;
		private TransparentLabel L_Copyright;
		private TransparentTextBox TB_Company;
		private TransparentTextBox TB_Copyright;
		private ButtonXP B_Close;
		private TransparentTextBox TB_FileVersion;
		private TransparentLabel L_FileVersion;
		private TransparentPictureBox Pict_Process;
		private ButtonXP But_Locate;
		/// <summary>
		/// Image shown in Pict_Process. The form owns it, and ProcessIcon disposes it when it is
		/// replaced.
		/// </summary>
		public System.Drawing.Image m_Image;
		private System.Windows.Forms.ToolTip ToolTips;
		private ButtonXP Btn_Prev;
		private ButtonXP Btn_Next;
		private TransparentTextBox TB_KeyPath;
		private TransparentTextBox TB_FilePath;
		private TransparentLabel L_KeyPath;
		private TransparentLabel L_Type;
		private TransparentTextBox TB_Type;
		private ButtonXP buttonXP_Google;
		private ButtonXP buttonXP_PCpitStop;
		private ButtonXP buttonXP_Yahoo;
		private ButtonXP buttonXP_Yandex;
		private ButtonXP buttonXP_MSN;
		private TransparentLabel L_Description;
		/// <summary>
		/// Created in InitSkinImages rather than by the designer. On Load it becomes the parent of
		/// the labels and text boxes, so their transparent backgrounds draw over the skin image.
		/// </summary>
		private TransparentPictureBox tpSkinFull;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Init
		public FormIEDetail()
		{
			InitializeComponent();
			// Runs after InitializeComponent, so the skin picture box is added after all designer
			// controls.
			InitSkinImages();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The skin image was loaded from a file in LoadSkin, so it is disposed here with
				// the form.
				UnLoadSkin();
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormIEDetail));
			this.ToolTips = new System.Windows.Forms.ToolTip(this.components);
			this.But_Locate = new WCLPro.ButtonXP();
			this.Btn_Prev = new WCLPro.ButtonXP();
			this.Btn_Next = new WCLPro.ButtonXP();
			this.buttonXP_Google = new WCLPro.ButtonXP();
			this.buttonXP_PCpitStop = new WCLPro.ButtonXP();
			this.buttonXP_Yahoo = new WCLPro.ButtonXP();
			this.buttonXP_Yandex = new WCLPro.ButtonXP();
			this.buttonXP_MSN = new WCLPro.ButtonXP();
			this.TB_KeyPath = new WCLPro.TransparentTextBox();
			this.L_Type = new WCLPro.TransparentLabel();
			this.L_Company = new WCLPro.TransparentLabel();
			this.L_Copyright = new WCLPro.TransparentLabel();
			this.TB_FilePath = new WCLPro.TransparentTextBox();
			this.TB_Type = new WCLPro.TransparentTextBox();
			this.TB_Company = new WCLPro.TransparentTextBox();
			this.TB_Copyright = new WCLPro.TransparentTextBox();
			this.B_Close = new WCLPro.ButtonXP();
			this.TB_FileVersion = new WCLPro.TransparentTextBox();
			this.L_FileVersion = new WCLPro.TransparentLabel();
			this.Pict_Process = new WCLPro.TransparentPictureBox();
			this.L_KeyPath = new WCLPro.TransparentLabel();
			this.L_Description = new WCLPro.TransparentLabel();
			this.SuspendLayout();
			// 
			// But_Locate
			// 
			this.But_Locate.BackColor = System.Drawing.Color.LightSteelBlue;
			this.But_Locate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.But_Locate.Image = null;
			this.But_Locate.Location = new System.Drawing.Point(16, 71);
			this.But_Locate.Name = "But_Locate";
			this.But_Locate.Padding = 5;
			this.But_Locate.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.But_Locate.Size = new System.Drawing.Size(72, 24);
			this.But_Locate.TabIndex = 6;
			this.But_Locate.Text = "File Path:";
			this.But_Locate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.ToolTips.SetToolTip(this.But_Locate, "Open program folder");
			this.But_Locate.Click += new System.EventHandler(this.But_Locate_Click);
			// 
			// Btn_Prev
			// 
			this.Btn_Prev.BackColor = System.Drawing.Color.LightSteelBlue;
			this.Btn_Prev.Image = null;
			this.Btn_Prev.Location = new System.Drawing.Point(8, 216);
			this.Btn_Prev.Name = "Btn_Prev";
			this.Btn_Prev.Padding = 5;
			this.Btn_Prev.Size = new System.Drawing.Size(24, 24);
			this.Btn_Prev.TabIndex = 0;
			this.ToolTips.SetToolTip(this.Btn_Prev, "Previous");
			this.Btn_Prev.Click += new System.EventHandler(this.Btn_Prev_Click);
			// 
			// Btn_Next
			// 
			this.Btn_Next.BackColor = System.Drawing.Color.LightSteelBlue;
			this.Btn_Next.Image = null;
			this.Btn_Next.Location = new System.Drawing.Point(40, 216);
			this.Btn_Next.Name = "Btn_Next";
			this.Btn_Next.Padding = 5;
			this.Btn_Next.Size = new System.Drawing.Size(24, 24);
			this.Btn_Next.TabIndex = 1;
			this.ToolTips.SetToolTip(this.Btn_Next, "Next");
			this.Btn_Next.Click += new System.EventHandler(this.Btn_Next_Click);
			// 
			// buttonXP_Google
			// 
			this.buttonXP_Google.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_Google.Image = null;
			this.buttonXP_Google.Location = new System.Drawing.Point(233, 216);
			this.buttonXP_Google.Name = "buttonXP_Google";
			this.buttonXP_Google.Padding = 5;
			this.buttonXP_Google.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_Google.TabIndex = 21;
			this.ToolTips.SetToolTip(this.buttonXP_Google, "Detect on Google");
			this.buttonXP_Google.Click += new System.EventHandler(this.buttonXP_Google_Click);
			// 
			// buttonXP_PCpitStop
			// 
			this.buttonXP_PCpitStop.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_PCpitStop.Image = null;
			this.buttonXP_PCpitStop.Location = new System.Drawing.Point(265, 216);
			this.buttonXP_PCpitStop.Name = "buttonXP_PCpitStop";
			this.buttonXP_PCpitStop.Padding = 5;
			this.buttonXP_PCpitStop.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_PCpitStop.TabIndex = 22;
			this.ToolTips.SetToolTip(this.buttonXP_PCpitStop, "Detect on PCPitStop");
			this.buttonXP_PCpitStop.Click += new System.EventHandler(this.buttonXP_PCpitStop_Click);
			// 
			// buttonXP_Yahoo
			// 
			this.buttonXP_Yahoo.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_Yahoo.Image = null;
			this.buttonXP_Yahoo.Location = new System.Drawing.Point(297, 216);
			this.buttonXP_Yahoo.Name = "buttonXP_Yahoo";
			this.buttonXP_Yahoo.Padding = 5;
			this.buttonXP_Yahoo.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_Yahoo.TabIndex = 23;
			this.ToolTips.SetToolTip(this.buttonXP_Yahoo, "Detect on Yahoo!");
			this.buttonXP_Yahoo.Click += new System.EventHandler(this.buttonXP_Yahoo_Click);
			// 
			// buttonXP_Yandex
			// 
			this.buttonXP_Yandex.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_Yandex.Image = null;
			this.buttonXP_Yandex.Location = new System.Drawing.Point(201, 216);
			this.buttonXP_Yandex.Name = "buttonXP_Yandex";
			this.buttonXP_Yandex.Padding = 5;
			this.buttonXP_Yandex.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_Yandex.TabIndex = 20;
			this.ToolTips.SetToolTip(this.buttonXP_Yandex, "Detect on Yandex");
			this.buttonXP_Yandex.Click += new System.EventHandler(this.buttonXP_Yandex_Click);
			// 
			// buttonXP_MSN
			// 
			this.buttonXP_MSN.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_MSN.Image = null;
			this.buttonXP_MSN.Location = new System.Drawing.Point(329, 216);
			this.buttonXP_MSN.Name = "buttonXP_MSN";
			this.buttonXP_MSN.Padding = 5;
			this.buttonXP_MSN.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_MSN.TabIndex = 24;
			this.ToolTips.SetToolTip(this.buttonXP_MSN, "Detect on MSN");
			this.buttonXP_MSN.Click += new System.EventHandler(this.buttonXP_MSN_Click);
			// 
			// TB_KeyPath
			// 
			this.TB_KeyPath.BackAlpha = 10;
			this.TB_KeyPath.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_KeyPath.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_KeyPath.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_KeyPath.Location = new System.Drawing.Point(100, 53);
			this.TB_KeyPath.Name = "TB_KeyPath";
			this.TB_KeyPath.ReadOnly = true;
			this.TB_KeyPath.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.TB_KeyPath.Size = new System.Drawing.Size(432, 14);
			this.TB_KeyPath.TabIndex = 5;
			this.TB_KeyPath.Text = "";
			// 
			// L_Type
			// 
			this.L_Type.BackColor = System.Drawing.Color.Transparent;
			this.L_Type.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.L_Type.Location = new System.Drawing.Point(8, 101);
			this.L_Type.Name = "L_Type";
			this.L_Type.Size = new System.Drawing.Size(80, 16);
			this.L_Type.TabIndex = 8;
			this.L_Type.Text = "Type:";
			this.L_Type.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.L_Type.TransparentBk = true;
			// 
			// L_Company
			// 
			this.L_Company.BackColor = System.Drawing.Color.Transparent;
			this.L_Company.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.L_Company.Location = new System.Drawing.Point(8, 151);
			this.L_Company.Name = "L_Company";
			this.L_Company.Size = new System.Drawing.Size(80, 16);
			this.L_Company.TabIndex = 12;
			this.L_Company.Text = "Company:";
			this.L_Company.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.L_Company.TransparentBk = true;
			// 
			// L_Copyright
			// 
			this.L_Copyright.BackColor = System.Drawing.Color.Transparent;
			this.L_Copyright.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.L_Copyright.Location = new System.Drawing.Point(8, 176);
			this.L_Copyright.Name = "L_Copyright";
			this.L_Copyright.Size = new System.Drawing.Size(80, 16);
			this.L_Copyright.TabIndex = 14;
			this.L_Copyright.Text = "Copyright:";
			this.L_Copyright.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.L_Copyright.TransparentBk = true;
			// 
			// TB_FilePath
			// 
			this.TB_FilePath.BackAlpha = 10;
			this.TB_FilePath.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_FilePath.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_FilePath.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_FilePath.Location = new System.Drawing.Point(100, 80);
			this.TB_FilePath.Name = "TB_FilePath";
			this.TB_FilePath.ReadOnly = true;
			this.TB_FilePath.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.TB_FilePath.Size = new System.Drawing.Size(432, 14);
			this.TB_FilePath.TabIndex = 7;
			this.TB_FilePath.Text = "";
			// 
			// TB_Type
			// 
			this.TB_Type.BackAlpha = 10;
			this.TB_Type.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_Type.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_Type.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_Type.Location = new System.Drawing.Point(100, 103);
			this.TB_Type.Name = "TB_Type";
			this.TB_Type.ReadOnly = true;
			this.TB_Type.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.TB_Type.Size = new System.Drawing.Size(432, 14);
			this.TB_Type.TabIndex = 9;
			this.TB_Type.Text = "";
			// 
			// TB_Company
			// 
			this.TB_Company.BackAlpha = 10;
			this.TB_Company.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_Company.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_Company.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_Company.Location = new System.Drawing.Point(100, 153);
			this.TB_Company.Name = "TB_Company";
			this.TB_Company.ReadOnly = true;
			this.TB_Company.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.TB_Company.Size = new System.Drawing.Size(432, 14);
			this.TB_Company.TabIndex = 13;
			this.TB_Company.Text = "";
			// 
			// TB_Copyright
			// 
			this.TB_Copyright.BackAlpha = 10;
			this.TB_Copyright.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_Copyright.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_Copyright.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_Copyright.Location = new System.Drawing.Point(100, 176);
			this.TB_Copyright.Multiline = true;
			this.TB_Copyright.Name = "TB_Copyright";
			this.TB_Copyright.ReadOnly = true;
			this.TB_Copyright.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.TB_Copyright.Size = new System.Drawing.Size(432, 32);
			this.TB_Copyright.TabIndex = 15;
			this.TB_Copyright.Text = "";
			// 
			// B_Close
			// 
			this.B_Close.BackColor = System.Drawing.Color.LightSteelBlue;
			this.B_Close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.B_Close.Image = null;
			this.B_Close.Location = new System.Drawing.Point(496, 216);
			this.B_Close.Name = "B_Close";
			this.B_Close.Padding = 5;
			this.B_Close.Size = new System.Drawing.Size(48, 23);
			this.B_Close.TabIndex = 2;
			this.B_Close.Text = "Close";
			this.B_Close.Click += new System.EventHandler(this.B_Close_Click);
			// 
			// TB_FileVersion
			// 
			this.TB_FileVersion.BackAlpha = 10;
			this.TB_FileVersion.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_FileVersion.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_FileVersion.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_FileVersion.Location = new System.Drawing.Point(100, 128);
			this.TB_FileVersion.Name = "TB_FileVersion";
			this.TB_FileVersion.ReadOnly = true;
			this.TB_FileVersion.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.TB_FileVersion.Size = new System.Drawing.Size(432, 14);
			this.TB_FileVersion.TabIndex = 11;
			this.TB_FileVersion.Text = "";
			// 
			// L_FileVersion
			// 
			this.L_FileVersion.BackColor = System.Drawing.Color.Transparent;
			this.L_FileVersion.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.L_FileVersion.Location = new System.Drawing.Point(8, 126);
			this.L_FileVersion.Name = "L_FileVersion";
			this.L_FileVersion.Size = new System.Drawing.Size(80, 16);
			this.L_FileVersion.TabIndex = 10;
			this.L_FileVersion.Text = "File Version:";
			this.L_FileVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.L_FileVersion.TransparentBk = true;
			// 
			// Pict_Process
			// 
			this.Pict_Process.BackColor = System.Drawing.Color.Transparent;
			this.Pict_Process.Location = new System.Drawing.Point(500, 12);
			this.Pict_Process.Name = "Pict_Process";
			this.Pict_Process.Size = new System.Drawing.Size(32, 32);
			this.Pict_Process.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.Pict_Process.TabIndex = 16;
			this.Pict_Process.TabStop = false;
			// 
			// L_KeyPath
			// 
			this.L_KeyPath.BackColor = System.Drawing.Color.Transparent;
			this.L_KeyPath.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.L_KeyPath.Location = new System.Drawing.Point(8, 53);
			this.L_KeyPath.Name = "L_KeyPath";
			this.L_KeyPath.Size = new System.Drawing.Size(80, 16);
			this.L_KeyPath.TabIndex = 4;
			this.L_KeyPath.Text = "Key Path:";
			this.L_KeyPath.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.L_KeyPath.TransparentBk = true;
			// 
			// L_Description
			// 
			this.L_Description.BackColor = System.Drawing.Color.Transparent;
			this.L_Description.Font = new System.Drawing.Font("Tahoma", 15.75F, System.Drawing.FontStyle.Bold);
			this.L_Description.Location = new System.Drawing.Point(12, 20);
			this.L_Description.Name = "L_Description";
			this.L_Description.Size = new System.Drawing.Size(476, 24);
			this.L_Description.TabIndex = 25;
			this.L_Description.Text = "Title";
			this.L_Description.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L_Description.TransparentBk = true;
			// 
			// FormIEDetail
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.B_Close;
			this.ClientSize = new System.Drawing.Size(554, 248);
			this.Controls.Add(this.L_Description);
			this.Controls.Add(this.buttonXP_Google);
			this.Controls.Add(this.buttonXP_PCpitStop);
			this.Controls.Add(this.buttonXP_Yahoo);
			this.Controls.Add(this.buttonXP_Yandex);
			this.Controls.Add(this.buttonXP_MSN);
			this.Controls.Add(this.L_KeyPath);
			this.Controls.Add(this.Btn_Prev);
			this.Controls.Add(this.Pict_Process);
			this.Controls.Add(this.B_Close);
			this.Controls.Add(this.TB_KeyPath);
			this.Controls.Add(this.TB_FilePath);
			this.Controls.Add(this.TB_Type);
			this.Controls.Add(this.TB_Company);
			this.Controls.Add(this.TB_Copyright);
			this.Controls.Add(this.TB_FileVersion);
			this.Controls.Add(this.L_Type);
			this.Controls.Add(this.L_Company);
			this.Controls.Add(this.L_Copyright);
			this.Controls.Add(this.L_FileVersion);
			this.Controls.Add(this.But_Locate);
			this.Controls.Add(this.Btn_Next);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "FormIEDetail";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Internet Explorer Plugin Details";
			this.Load += new System.EventHandler(this.FormIEDetail_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void InitSkinImages() {
			this.tpSkinFull = new WCLPro.TransparentPictureBox();
			this.tpSkinFull.BackColor = System.Drawing.Color.Transparent;
			this.tpSkinFull.Location = new System.Drawing.Point(-1, -1);
			this.tpSkinFull.Name = "tpSkinFull";
			this.tpSkinFull.Size = new System.Drawing.Size(557, 250);
			// AutoSize resizes the box to the skin image once LoadSkin sets it, so the 557x250
			// size only holds until then.
			this.tpSkinFull.SizeMode = PictureBoxSizeMode.AutoSize;
			this.tpSkinFull.TabIndex = 26;
			this.tpSkinFull.TabStop = false;
			this.tpSkinFull.TransparentBk = false;

			this.Controls.Add (this.tpSkinFull);
		}
		#endregion

		private void B_Close_Click(object sender, System.EventArgs e)
		{
			this.Close ();
		}

		private void But_Locate_Click(object sender, System.EventArgs e)
		{
			// A null Owner, or an owner of another type, makes this cast or the next call throw.
			WinFortress m = (WinFortress)Owner;
			m.Locate (TB_FilePath.Text);
		}
		

		/// <summary>
		/// If the owner reports no current item, all fields and the icon are cleared. Any item that
		/// is not an IEData makes the cast below throw.
		/// </summary>
		public void ShowCurrentItem () {
			WinFortress m = (WinFortress)Owner;
			object obj;

			m.GetCurrentItemData (out obj);

			if (obj == null) {
				this.Details = null;
				this.ProcessIcon = null;
				return;
			}

			IEData ieData = null;
			ieData = (IEData) obj;
			String path = ieData.stFilePath;

			if (ieData.RegKeyRoot != null) {
				// Joins the root key's Name and the full subkey with a backslash; a root named R
				// and subkey S\T give R\S\T.
				this.TB_KeyPath.Text = ieData.RegKeyRoot.Name + "\\" + ieData.stRegSubKeyFull;
			} else {
				this.TB_KeyPath.Text = string.Empty;
			}

			FileVersionInfo pDetails = null;
			// The icon is cleared first, so an empty path or a failed lookup leaves no icon from
			// the previous item.
			this.ProcessIcon = null;
			if ((path != null) && (path.Length>0))
			{
				System.Drawing.Icon icon;
				if (m.GetIcon (path, Win32.SHGFI_ICON, out icon)) {
					// ToBitmap makes a bitmap that the form owns, so the icon can be disposed at
					// once.
					this.ProcessIcon = icon.ToBitmap ();
					icon.Dispose ();
				}

				// Any failure to read version info is ignored and pDetails stays null. Details
				// then clears the file path box too, because that path comes from the version
				// info, and this also disables the search buttons.
				try {
					pDetails = FileVersionInfo.GetVersionInfo (path);
				} catch  {
				}
			}

			this.TB_Type.Text = ieData.enIEType.ToString ();
			this.L_Description.Text = ieData.Description;
			// Set last, so that UpdateSearchButtons sees the path for this item.
			this.Details = pDetails;
		}

		/// <summary>
		/// Only moves the owner's current item; the caller must then call ShowCurrentItem to
		/// refresh the form, as the button handlers do.
		/// </summary>
		public void ShowNextItem () {
			WinFortress m = (WinFortress)Owner;
			m.SetNextItem ();			
		}

		public void ShowPrevItem () {
			WinFortress m = (WinFortress)Owner;
			m.SetPrevItem ();			
		}

		private void Btn_Next_Click(object sender, System.EventArgs e)
		{
			ShowNextItem ();
			ShowCurrentItem ();
		}

		private void Btn_Prev_Click(object sender, System.EventArgs e)
		{
			ShowPrevItem ();
			ShowCurrentItem ();
		}

		/// <summary>
		/// Needs Owner set before the form is shown. The buttons stay parented to the form itself.
		/// </summary>
		private void FormIEDetail_Load(object sender, System.EventArgs e) {
			this.L_Description.Parent = this.tpSkinFull;
			this.L_KeyPath.Parent = this.tpSkinFull;
			this.L_Type.Parent = this.tpSkinFull;
			this.TB_Type.Parent = this.tpSkinFull;
			this.L_Description.Parent = this.tpSkinFull;
			this.L_FileVersion.Parent = this.tpSkinFull;
			this.L_Company.Parent = this.tpSkinFull;
			this.L_Copyright.Parent = this.tpSkinFull;
			this.TB_Copyright.Parent = this.tpSkinFull;
			this.Pict_Process.Parent = this.tpSkinFull;
			this.TB_KeyPath.Parent = this.tpSkinFull;
			this.TB_FilePath.Parent = this.tpSkinFull;
			this.TB_FileVersion.Parent = this.tpSkinFull;
			this.TB_Company.Parent = this.tpSkinFull;
			this.Pict_Process.Parent = this.tpSkinFull;
			
			// Runs after the reparenting and reads the skin path and button colour from the owner.
			LoadSkin ();
			
			Assembly myAssembly = this.GetType().Assembly;

			WinFortress m = (WinFortress)Owner;

			this.Icon = m.Icon;
			this.BackgroundImage = m.BackgroundImage;

			// If a resource name does not match an embedded resource, the stream is null and
			// Image.FromStream throws, which ends Load early.
			System.IO.Stream myStream = myAssembly.GetManifestResourceStream ("WinFortress.images.leftarrow.png");
			this.Btn_Prev.ImageNormal = System.Drawing.Image.FromStream (myStream);
			
			myStream = myAssembly.GetManifestResourceStream ("WinFortress.images.rightarrow.png");
			this.Btn_Next.ImageNormal = System.Drawing.Image.FromStream (myStream);
			
			myStream = myAssembly.GetManifestResourceStream ("WinFortress.images.icons.yandex.png");
			this.buttonXP_Yandex.ImageNormal = System.Drawing.Image.FromStream (myStream);

			myStream = myAssembly.GetManifestResourceStream ("WinFortress.images.icons.google.png");
			this.buttonXP_Google.ImageNormal = System.Drawing.Image.FromStream (myStream);
			
			myStream = myAssembly.GetManifestResourceStream ("WinFortress.images.icons.pspitstop.png");
			this.buttonXP_PCpitStop.ImageNormal = System.Drawing.Image.FromStream (myStream);
			
			myStream = myAssembly.GetManifestResourceStream ("WinFortress.images.icons.yahoo.png");
			this.buttonXP_Yahoo.ImageNormal = System.Drawing.Image.FromStream (myStream);

			myStream = myAssembly.GetManifestResourceStream ("WinFortress.images.icons.msn.png");
			this.buttonXP_MSN.ImageNormal = System.Drawing.Image.FromStream (myStream);
		}

		/// <summary>
		/// Setting Image to null after disposing it means later calls, such as Dispose after
		/// LoadSkin, skip the image already released.
		/// </summary>
		private void UnLoadSkin() {
			if (this.tpSkinFull.Image != null) {
				this.tpSkinFull.Image.Dispose ();
				this.tpSkinFull.Image = null;
			}
		}

		private void LoadSkin() {
			UnLoadSkin ();

			WinFortress m = (WinFortress)Owner;

			// The file name is appended directly, so stSkinCurrentPath must end with a separator.
			// A missing file throws here.
			this.tpSkinFull.Image = Image.FromFile (m.Config.stSkinCurrentPath + "popup1.png");

			// The value is read as ARGB; for example, 0xFFB0C4DE gives an opaque colour with
			// R=176, G=196 and B=222.
			System.Drawing.Color c = Color.FromArgb ((int)m.SkinConfig.iColButtonBk);

			this.But_Locate.BackColor = c;
			this.Btn_Prev.BackColor = c;
			this.Btn_Next.BackColor = c;
			this.buttonXP_Yandex.BackColor = c;
			this.buttonXP_Google.BackColor = c;
			this.buttonXP_PCpitStop.BackColor = c;
			this.buttonXP_Yahoo.BackColor = c;
			this.buttonXP_MSN.BackColor = c;
			this.B_Close.BackColor = c;

		}

		/// <summary>
		/// Write-only. A null value empties all four file fields.
		/// </summary>
		public FileVersionInfo Details {
			set {
				m_fvDetails = value;
				if (m_fvDetails != null) {
					TB_FilePath.Text = m_fvDetails.FileName;
					TB_FileVersion.Text = m_fvDetails.FileVersion;
					TB_Company.Text = m_fvDetails.CompanyName;
					TB_Copyright.Text = m_fvDetails.LegalCopyright;
					// Both branches refresh the search buttons, because their enabled state
					// depends on TB_FilePath.
					UpdateSearchButtons ();
				} else {
					TB_FilePath.Text = string.Empty;
					TB_FileVersion.Text = string.Empty;
					TB_Company.Text = string.Empty;
					TB_Copyright.Text = string.Empty;
					UpdateSearchButtons ();
				}
			}
		}

		/// <summary>
		/// Takes ownership of the new image. The old one is disposed only after the picture box
		/// shows the new one, and it is skipped when it is the same instance.
		/// </summary>
		public System.Drawing.Image ProcessIcon {
			set {
				System.Drawing.Image imgOld = m_Image;
				m_Image = value;
				this.Pict_Process.Image = m_Image;
				if (imgOld != null && imgOld != value) {
					imgOld.Dispose ();
				}
			}
		}

		private void UpdateSearchButtons() {
			// The search buttons are enabled only when a file path is shown.
			bool bEnable = this.TB_FilePath.Text.Length > 0;

			this.buttonXP_Yandex.Enabled = bEnable;
			this.buttonXP_Google.Enabled = bEnable;
			this.buttonXP_PCpitStop.Enabled = bEnable;
			this.buttonXP_Yahoo.Enabled = bEnable;
			this.buttonXP_MSN.Enabled = bEnable;
		}

		/// <summary>
		/// Each search handler passes the shown file path and one SearchSite value to the owner's
		/// SearchOnWeb.
		/// </summary>
		private void buttonXP_Yandex_Click(object sender, System.EventArgs e) {
			WinFortress m = (WinFortress)Owner;

			m.SearchOnWeb (TB_FilePath.Text, WinFortress.SearchSite.Yandex);
		}

		private void buttonXP_Google_Click(object sender, System.EventArgs e) {
			WinFortress m = (WinFortress)Owner;

			m.SearchOnWeb (TB_FilePath.Text, WinFortress.SearchSite.Google);
		}

		private void buttonXP_PCpitStop_Click(object sender, System.EventArgs e) {
			WinFortress m = (WinFortress)Owner;

			m.SearchOnWeb (TB_FilePath.Text, WinFortress.SearchSite.PCPitStop);
		}

		private void buttonXP_Yahoo_Click(object sender, System.EventArgs e) {
			WinFortress m = (WinFortress)Owner;

			m.SearchOnWeb (TB_FilePath.Text, WinFortress.SearchSite.Yahoo);
		}

		private void buttonXP_MSN_Click(object sender, System.EventArgs e) {
			WinFortress m = (WinFortress)Owner;

			m.SearchOnWeb (TB_FilePath.Text, WinFortress.SearchSite.MSN);
		}
	}
}
