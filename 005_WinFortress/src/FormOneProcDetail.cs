using ObveVik;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Management;
using System.Windows.Forms;
using WCLPro;
using System.Reflection;

namespace WinFortress
{
	public class FormOneProcDetail : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ToolTip TTip;
		/// <summary>
		/// The version info last passed to Details; null means the file fields were cleared.
		/// </summary>
		private System.Diagnostics.FileVersionInfo m_fvDetails;

		private WCLPro.TransparentLabel L_ProcessName;
		private WCLPro.TransparentLabel L_Company;
		private WCLPro.TransparentLabel L_Copyright;
		private WCLPro.TransparentTextBox TB_Process;
		private WCLPro.TransparentTextBox TB_Path;
		private WCLPro.TransparentTextBox TB_Description2;
		private WCLPro.TransparentTextBox TB_Company;
		private WCLPro.TransparentTextBox TB_Copyright;
		private WCLPro.ButtonXP B_Close;
		private WCLPro.TransparentTextBox TB_FileVersion;
		private WCLPro.TransparentLabel L_FileVersion;
		private WCLPro.TransparentPictureBox Pict_Process;
		private WCLPro.ButtonXP But_Locate;
		/// <summary>
		/// The bitmap last passed to ProcessIcon, which is also what Pict_Process shows.
		/// </summary>
		public Image m_Image;

		private string m_stFilename = string.Empty;
		/// <summary>
		/// The last fallback name for TB_Process, used when the version info has neither an
		/// internal nor a product name; it stays empty unless a caller sets ExeName.
		/// </summary>
		private string m_stName = string.Empty;
		private WCLPro.ButtonXP buttonXP_Google;
		private WCLPro.ButtonXP buttonXP_PCpitStop;
		private WCLPro.ButtonXP buttonXP_Yahoo;
		private WCLPro.ButtonXP buttonXP_Yandex;
		private WCLPro.ButtonXP buttonXP_MSN;
		private WCLPro.TransparentPictureBox tpSkinFull;
		private WCLPro.TransparentLabel L_Description2;
		private System.ComponentModel.IContainer components;
		private TransparentLabel L_Description;

		public FormOneProcDetail()
		{
			//
			// required for windows form designer support
			//
			InitializeComponent();
			// tpSkinFull must exist before Load, which reparents controls onto it, and before
			// Dispose, which reads its Image.
			InitSkinImages();
		}

		public string Filename
		{
			get
			{
				return(m_stFilename);
			}
			set
			{
				m_stFilename = value;
			}
		}
		/// 
		/// clean up any resources being used.
		/// 
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				// The skin image comes from Image.FromFile, which holds the file open until the
				// image is disposed.
				UnLoadSkin();

				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// 
		/// required method for designer support - do not modify
		/// the contents of this method with the code editor.
		/// 
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.TB_Process = new WCLPro.TransparentTextBox();
			this.L_ProcessName = new WCLPro.TransparentLabel();
			this.L_Description2 = new WCLPro.TransparentLabel();
			this.L_Company = new WCLPro.TransparentLabel();
			this.L_Copyright = new WCLPro.TransparentLabel();
			this.TB_Path = new WCLPro.TransparentTextBox();
			this.TB_Description2 = new WCLPro.TransparentTextBox();
			this.TB_Company = new WCLPro.TransparentTextBox();
			this.TB_Copyright = new WCLPro.TransparentTextBox();
			this.B_Close = new WCLPro.ButtonXP();
			this.TB_FileVersion = new WCLPro.TransparentTextBox();
			this.L_FileVersion = new WCLPro.TransparentLabel();
			this.Pict_Process = new WCLPro.TransparentPictureBox();
			this.But_Locate = new WCLPro.ButtonXP();
			this.TTip = new System.Windows.Forms.ToolTip(this.components);
			this.buttonXP_Google = new WCLPro.ButtonXP();
			this.buttonXP_PCpitStop = new WCLPro.ButtonXP();
			this.buttonXP_Yahoo = new WCLPro.ButtonXP();
			this.buttonXP_Yandex = new WCLPro.ButtonXP();
			this.buttonXP_MSN = new WCLPro.ButtonXP();
			this.L_Description = new WCLPro.TransparentLabel();
			this.SuspendLayout();
            // 
            // TB_Process
            // 
            this.TB_Process.BackAlpha = ((byte)(10));
            this.TB_Process.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
            this.TB_Process.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TB_Process.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.TB_Process.Location = new System.Drawing.Point(100, 53);
            this.TB_Process.Name = "TB_Process";
            this.TB_Process.ReadOnly = true;
            this.TB_Process.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.TB_Process.Size = new System.Drawing.Size(432, 14);
            this.TB_Process.TabIndex = 2;
            this.TB_Process.Text = "";
            // 
            // L_ProcessName
            // 
            this.L_ProcessName.BackColor = System.Drawing.Color.Transparent;
            this.L_ProcessName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.L_ProcessName.Location = new System.Drawing.Point(8, 51);
            this.L_ProcessName.Name = "L_ProcessName";
            this.L_ProcessName.Size = new System.Drawing.Size(80, 16);
            this.L_ProcessName.TabIndex = 14;
            this.L_ProcessName.Text = "Name:";
            this.L_ProcessName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.L_ProcessName.TransparentBk = true;
            // 
            // L_Description2
            // 
            this.L_Description2.BackColor = System.Drawing.Color.Transparent;
            this.L_Description2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.L_Description2.Location = new System.Drawing.Point(8, 101);
            this.L_Description2.Name = "L_Description2";
            this.L_Description2.Size = new System.Drawing.Size(80, 16);
            this.L_Description2.TabIndex = 15;
            this.L_Description2.Text = "Description:";
            this.L_Description2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.L_Description2.TransparentBk = true;
            // 
            // L_Company
            // 
            this.L_Company.BackColor = System.Drawing.Color.Transparent;
            this.L_Company.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.L_Company.Location = new System.Drawing.Point(8, 151);
            this.L_Company.Name = "L_Company";
            this.L_Company.Size = new System.Drawing.Size(80, 16);
            this.L_Company.TabIndex = 17;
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
            this.L_Copyright.TabIndex = 18;
            this.L_Copyright.Text = "Copyright:";
            this.L_Copyright.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.L_Copyright.TransparentBk = true;
            // 
            // TB_Path
            // 
            this.TB_Path.BackAlpha = ((byte)(10));
            this.TB_Path.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
            this.TB_Path.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TB_Path.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.TB_Path.Location = new System.Drawing.Point(100, 76);
            this.TB_Path.Name = "TB_Path";
            this.TB_Path.ReadOnly = true;
            this.TB_Path.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.TB_Path.Size = new System.Drawing.Size(432, 14);
            this.TB_Path.TabIndex = 3;
            this.TB_Path.Text = "";
            // 
            // TB_Description2
            // 
            this.TB_Description2.BackAlpha = ((byte)(10));
            this.TB_Description2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
            this.TB_Description2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TB_Description2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.TB_Description2.Location = new System.Drawing.Point(100, 103);
            this.TB_Description2.Name = "TB_Description2";
            this.TB_Description2.ReadOnly = true;
            this.TB_Description2.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.TB_Description2.Size = new System.Drawing.Size(432, 14);
            this.TB_Description2.TabIndex = 4;
            this.TB_Description2.Text = "";
            // 
            // TB_Company
            // 
            this.TB_Company.BackAlpha = ((byte)(10));
            this.TB_Company.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
            this.TB_Company.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TB_Company.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.TB_Company.Location = new System.Drawing.Point(100, 153);
            this.TB_Company.Name = "TB_Company";
            this.TB_Company.ReadOnly = true;
            this.TB_Company.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.TB_Company.Size = new System.Drawing.Size(432, 14);
            this.TB_Company.TabIndex = 6;
            this.TB_Company.Text = "";
            // 
            // TB_Copyright
            // 
            this.TB_Copyright.BackAlpha = ((byte)(10));
            this.TB_Copyright.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
            this.TB_Copyright.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TB_Copyright.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.TB_Copyright.Location = new System.Drawing.Point(100, 176);
            this.TB_Copyright.Multiline = true;
            this.TB_Copyright.Name = "TB_Copyright";
            this.TB_Copyright.ReadOnly = true;
            this.TB_Copyright.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.TB_Copyright.Size = new System.Drawing.Size(432, 32);
            this.TB_Copyright.TabIndex = 7;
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
            this.B_Close.TabIndex = 13;
            this.B_Close.Text = "Close";
            this.TTip.SetToolTip(this.B_Close, "Close");
            this.B_Close.Click += new System.EventHandler(this.B_Close_Click);
            // 
            // TB_FileVersion
            // 
            this.TB_FileVersion.BackAlpha = ((byte)(10));
            this.TB_FileVersion.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
            this.TB_FileVersion.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TB_FileVersion.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.TB_FileVersion.Location = new System.Drawing.Point(100, 128);
            this.TB_FileVersion.Name = "TB_FileVersion";
            this.TB_FileVersion.ReadOnly = true;
            this.TB_FileVersion.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.TB_FileVersion.Size = new System.Drawing.Size(432, 14);
            this.TB_FileVersion.TabIndex = 5;
            this.TB_FileVersion.Text = "";
            // 
            // L_FileVersion
            // 
            this.L_FileVersion.BackColor = System.Drawing.Color.Transparent;
            this.L_FileVersion.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.L_FileVersion.Location = new System.Drawing.Point(8, 126);
            this.L_FileVersion.Name = "L_FileVersion";
            this.L_FileVersion.Size = new System.Drawing.Size(80, 16);
            this.L_FileVersion.TabIndex = 16;
            this.L_FileVersion.Text = "File Version:";
            this.L_FileVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.L_FileVersion.TransparentBk = true;
            // 
            // Pict_Process
            // 
            this.Pict_Process.BackColor = System.Drawing.Color.Transparent;
            this.Pict_Process.Location = new System.Drawing.Point(504, 12);
            this.Pict_Process.Name = "Pict_Process";
            this.Pict_Process.Size = new System.Drawing.Size(32, 32);
            this.Pict_Process.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.Pict_Process.TabIndex = 16;
            this.Pict_Process.TabStop = false;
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
            this.But_Locate.TabIndex = 0;
            this.But_Locate.Text = "File Path:";
            this.But_Locate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.TTip.SetToolTip(this.But_Locate, "Open program folder");
            this.But_Locate.Click += new System.EventHandler(this.But_Locate_Click);
            // 
            // buttonXP_Google
            // 
            this.buttonXP_Google.BackColor = System.Drawing.Color.LightSteelBlue;
            this.buttonXP_Google.Image = null;
            this.buttonXP_Google.Location = new System.Drawing.Point(233, 216);
            this.buttonXP_Google.Name = "buttonXP_Google";
            this.buttonXP_Google.Padding = 5;
            this.buttonXP_Google.Size = new System.Drawing.Size(24, 24);
            this.buttonXP_Google.TabIndex = 9;
            this.TTip.SetToolTip(this.buttonXP_Google, "Detect on Google");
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
            this.buttonXP_PCpitStop.TabIndex = 10;
            this.TTip.SetToolTip(this.buttonXP_PCpitStop, "Detect on PCPitStop");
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
            this.buttonXP_Yahoo.TabIndex = 11;
            this.TTip.SetToolTip(this.buttonXP_Yahoo, "Detect on Yahoo!");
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
            this.buttonXP_Yandex.TabIndex = 8;
            this.TTip.SetToolTip(this.buttonXP_Yandex, "Detect on Yandex");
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
            this.buttonXP_MSN.TabIndex = 12;
            this.TTip.SetToolTip(this.buttonXP_MSN, "Detect on MSN");
            this.buttonXP_MSN.Click += new System.EventHandler(this.buttonXP_MSN_Click);
            // 
            // L_Description
            // 
            this.L_Description.BackColor = System.Drawing.Color.Transparent;
            this.L_Description.Font = new System.Drawing.Font("Tahoma", 15.75F, System.Drawing.FontStyle.Bold);
            this.L_Description.Location = new System.Drawing.Point(12, 20);
            this.L_Description.Name = "L_Description";
            this.L_Description.Size = new System.Drawing.Size(476, 24);
            this.L_Description.TabIndex = 23;
            this.L_Description.Text = "Title";
            this.L_Description.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.L_Description.TransparentBk = true;
            // 
            // FormOneProcDetail
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.CancelButton = this.B_Close;
            this.ClientSize = new System.Drawing.Size(554, 248);
            this.Controls.Add(this.L_Description);
            this.Controls.Add(this.Pict_Process);
            this.Controls.Add(this.B_Close);
            this.Controls.Add(this.L_ProcessName);
            this.Controls.Add(this.TB_Process);
            this.Controls.Add(this.TB_Path);
            this.Controls.Add(this.TB_Description2);
            this.Controls.Add(this.TB_Company);
            this.Controls.Add(this.TB_Copyright);
            this.Controls.Add(this.TB_FileVersion);
            this.Controls.Add(this.L_Description2);
            this.Controls.Add(this.L_Company);
            this.Controls.Add(this.L_Copyright);
            this.Controls.Add(this.L_FileVersion);
            this.Controls.Add(this.But_Locate);
            this.Controls.Add(this.buttonXP_Google);
            this.Controls.Add(this.buttonXP_PCpitStop);
            this.Controls.Add(this.buttonXP_Yahoo);
            this.Controls.Add(this.buttonXP_Yandex);
            this.Controls.Add(this.buttonXP_MSN);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FormOneProcDetail";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Process Details";
            this.Load += new System.EventHandler(this.FormOneProcDetail_Load);
            this.ResumeLayout(false);
		}

        /// <summary>
        /// Creates the picture box that carries the skin image; AutoSize lets it take the size of
        /// whatever image LoadSkin assigns.
        /// </summary>
        private void InitSkinImages()
		{
			tpSkinFull							= new WCLPro.TransparentPictureBox();

			//
			// tpSkinFull
			//
			this.tpSkinFull.BackColor			= System.Drawing.Color.Transparent;
			this.tpSkinFull.Location			= new System.Drawing.Point(0, 0);
			this.tpSkinFull.Name				= "tpSkinFull";
			this.tpSkinFull.Size				= new System.Drawing.Size(557, 250);
			this.tpSkinFull.SizeMode			= PictureBoxSizeMode.AutoSize;
			this.tpSkinFull.TabIndex			= 22;
			this.tpSkinFull.TabStop				= false;
            this.Controls.Add(this.tpSkinFull);
		}


		private void FormOneProcDetail_Load(object sender, System.EventArgs e)
		{
			// Children of tpSkinFull, so their transparent backgrounds show the skin image beneath
			// them; the buttons stay on the form itself.
			this.L_Description.Parent			= this.tpSkinFull;
			this.L_Description2.Parent			= this.tpSkinFull;
			this.L_ProcessName.Parent			= this.tpSkinFull;
			this.L_FileVersion.Parent			= this.tpSkinFull;
			this.L_Company.Parent				= this.tpSkinFull;
			this.L_Copyright.Parent				= this.tpSkinFull;
			this.TB_Copyright.Parent			= this.tpSkinFull;
			this.Pict_Process.Parent			= this.tpSkinFull;
			this.TB_Process.Parent				= this.tpSkinFull;
			this.TB_Path.Parent					= this.tpSkinFull;
			this.TB_Description2.Parent			= this.tpSkinFull;
			this.TB_FileVersion.Parent			= this.tpSkinFull;
			this.TB_Company.Parent				= this.tpSkinFull;
			this.Pict_Process.Parent			= this.tpSkinFull;

			// LoadSkin casts Owner to WinFortress, so the dialog has to be shown with such an
			// owner or Load throws here.
			LoadSkin();

			Assembly myAssembly					= this.GetType().Assembly;
			WinFortress frmMain					= (WinFortress)Owner;

			this.Icon							= frmMain.Icon;
			BackgroundImage						= frmMain.BackgroundImage;

			// A resource name that does not match an embedded file makes GetManifestResourceStream
			// return null, and Image.FromStream then throws.
			Stream stream						= myAssembly.GetManifestResourceStream("WinFortress.images.icons.yandex.png");
			buttonXP_Yandex.ImageNormal			= Image.FromStream(stream);
			stream								= myAssembly.GetManifestResourceStream("WinFortress.images.icons.google.png");
			buttonXP_Google.ImageNormal			= Image.FromStream(stream);
			stream								= myAssembly.GetManifestResourceStream("WinFortress.images.icons.pspitstop.png");
			buttonXP_PCpitStop.ImageNormal		= Image.FromStream(stream);
			stream								= myAssembly.GetManifestResourceStream("WinFortress.images.icons.yahoo.png");
			buttonXP_Yahoo.ImageNormal			= Image.FromStream(stream);
			stream								= myAssembly.GetManifestResourceStream("WinFortress.images.icons.msn.png");
			buttonXP_MSN.ImageNormal			= Image.FromStream(stream);

			// Runs last because it needs Owner for the icon lookup and fills the controls that
			// were just reparented.
			ShowCurrentItem();
		}
		private void UnLoadSkin()
		{
			if(this.tpSkinFull.Image != null)
			{
				this.tpSkinFull.Image.Dispose();
				this.tpSkinFull.Image = null;
			}
		}
		private void LoadSkin()
		{
			UnLoadSkin();

			WinFortress frmMain					= (WinFortress)Owner;
			// The folder path is joined to the file name by plain concatenation, so
			// stSkinCurrentPath must end with a separator; a missing file makes FromFile throw.
			this.tpSkinFull.Image				= Image.FromFile(frmMain.Config.stSkinCurrentPath + "popup1.png");
			// The setting is read as a packed ARGB value; for example 0xFF000080 gives an opaque
			// colour with alpha 255 and blue 128.
			Color current						= Color.FromArgb((int)frmMain.SkinConfig.iColButtonBk);
			this.But_Locate.BackColor			= current;
			buttonXP_Yandex.BackColor			= current;
			buttonXP_Google.BackColor			= current;
			buttonXP_PCpitStop.BackColor		= current;
			buttonXP_Yahoo.BackColor			= current;
			buttonXP_MSN.BackColor				= current;
			B_Close.BackColor					= current;
		}

		private void B_Close_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void But_Locate_Click(object sender, System.EventArgs e)
		{
			WinFortress frmMain					= (WinFortress)Owner;
			// Receives whatever path is shown, which is empty when no version info could be read.
			frmMain.Locate(TB_Path.Text);
		}

		/// <summary>
		/// Filename must be set before the dialog is shown. If the version info cannot be read,
		/// the file fields are cleared and the search buttons disabled.
		/// </summary>
		public void ShowCurrentItem()
		{
			// GetVersionInfo throws for a missing file or a bad name; the empty catch leaves
			// fviCurrent null, so such failures clear the fields instead of escaping.
			FileVersionInfo fviCurrent			= null;
			try 
			{
				fviCurrent						= FileVersionInfo.GetVersionInfo(Filename);
			}
			catch
			{}

			if(fviCurrent == null)
			{
				Details							= null;
				return;
			}
			//try and get a yummy big icon
			WinFortress frmMain					= (WinFortress)Owner;
			Icon icoCurrent;
			// When GetIcon fails, Pict_Process keeps whatever image it already had; on success the
			// icon is copied to a bitmap so the icon itself can be disposed.
			if(frmMain.GetIcon(Filename, Win32.SHGFI_ICON, out icoCurrent))
			{
				ProcessIcon						= icoCurrent.ToBitmap();
				icoCurrent.Dispose();
			}

			Details								= fviCurrent; 
		}


		/// <summary>
		/// Write-only; a null value clears five text boxes and disables the search buttons, but
		/// leaves TB_Process, the title and the icon unchanged.
		/// </summary>
		private FileVersionInfo Details
		{
			set 
			{  
				m_fvDetails						= value; 
				if(m_fvDetails == null)
				{
					TB_Description2.Text			= string.Empty; 
					TB_Path.Text					= string.Empty; 
					TB_FileVersion.Text				= string.Empty; 
					TB_Company.Text					= string.Empty; 
					TB_Copyright.Text				= string.Empty;
					UpdateSearchButtons();
					return;
				}
				TB_Description2.Text				= m_fvDetails.FileDescription;
				
				// The title label repeats the description.
				L_Description.Text					= TB_Description2.Text; //use it instead of the old label

				// Name fallback order: InternalName, then ProductName, then ExeName; for example
				// an empty InternalName with ProductName "Foo" shows "Foo".
				if((m_fvDetails.InternalName != null)
				&& (m_fvDetails.InternalName.Length > 0))
				{
					TB_Process.Text					= m_fvDetails.InternalName;
				}								
				else if((m_fvDetails.ProductName != null) 
					 && (m_fvDetails.ProductName.Length > 0)) 
				{
					TB_Process.Text					= m_fvDetails.ProductName;
				}
				else
				{
					TB_Process.Text					= ExeName;
				}

				// This text is what Locate and every search button act on.
				TB_Path.Text						= m_fvDetails.FileName; 
				TB_FileVersion.Text					= m_fvDetails.FileVersion; 
				TB_Company.Text						= m_fvDetails.CompanyName; 
				TB_Copyright.Text					= m_fvDetails.LegalCopyright;
				UpdateSearchButtons();
			}
		}
		/// <summary>
		/// Stores the image and displays it at once; the previous image is simply replaced.
		/// </summary>
		public Image ProcessIcon
		{
			set
			{
				m_Image								= value;
				Pict_Process.Image					= m_Image;
			}
		}

		public string ExeName
		{
			get
			{
				return(m_stName);
			}
			set
			{
				m_stName							= value;
			}
		}


		private void buttonXP_Yandex_Click(object sender, System.EventArgs e)
		{
			WinFortress frmMain					= (WinFortress)Owner;
			// The five search handlers differ only in the SearchSite value they pass with the
			// shown path.
			frmMain.SearchOnWeb(TB_Path.Text, WinFortress.SearchSite.Yandex);
		}

		private void buttonXP_Google_Click(object sender, System.EventArgs e)
		{
			WinFortress frmMain					= (WinFortress)Owner;
			frmMain.SearchOnWeb(TB_Path.Text, WinFortress.SearchSite.Google);
		}

		private void buttonXP_PCpitStop_Click(object sender, System.EventArgs e)
		{
			WinFortress frmMain					= (WinFortress)Owner;
			frmMain.SearchOnWeb(TB_Path.Text, WinFortress.SearchSite.PCPitStop);
		}

		private void buttonXP_Yahoo_Click(object sender, System.EventArgs e)
		{
			WinFortress frmMain					= (WinFortress)Owner;
			frmMain.SearchOnWeb(TB_Path.Text, WinFortress.SearchSite.Yahoo);
		}

		private void buttonXP_MSN_Click(object sender, System.EventArgs e)
		{
			WinFortress frmMain					= (WinFortress)Owner;
			frmMain.SearchOnWeb(TB_Path.Text, WinFortress.SearchSite.MSN);
		}

		private void UpdateSearchButtons()
		{
			// The search buttons are enabled only when a path is shown, so they go off after a
			// failed read or an empty FileName.
			bool bPathExists					= !(TB_Path.Text.Length == 0);
			
			buttonXP_Yandex.Enabled				= bPathExists;
			buttonXP_Google.Enabled				= bPathExists;
			buttonXP_PCpitStop.Enabled			= bPathExists;
			buttonXP_Yahoo.Enabled				= bPathExists;
			buttonXP_MSN.Enabled				= bPathExists;
		}
	}
}
