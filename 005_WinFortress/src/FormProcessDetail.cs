/*
 * Shows file version details for the owner window's current process item in a skinned popup, and
 * lets the user step through items, open the file's folder or search the web for it. The owner
 * must be a WinFortress. The form reads the current item from it, moves its position with
 * SetNextItem and SetPrevItem, and hands the shown path to Locate and SearchOnWeb. On load, the
 * labels and text boxes are moved onto a full-size skin picture and the skin, icons and button
 * colours are loaded. The Details setter fills the text fields and decides whether the search
 * buttons are enabled, and the ProcessIcon setter owns the shown image.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using WCLPro;


namespace WinFortress
{
    public class FormProcessDetail : System.Windows.Forms.Form
	{
        private ToolTip TTip;

		/// <summary>
		/// Last version info passed to Details; null means the text fields are blank.
		/// </summary>
		private FileVersionInfo m_fvDetails;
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
		/// Image shown in Pict_Process, owned by this form and disposed when ProcessIcon replaces
		/// it.
		/// </summary>
		public Image m_Image;
		private WCLPro.ButtonXP Btn_Prev;
		private WCLPro.ButtonXP Btn_Next;
		/// <summary>
		/// Executable name of the current item, used for the Name field when the version info has
		/// no internal or product name.
		/// </summary>
		private string m_stName=string.Empty;
		private WCLPro.ButtonXP buttonXP_Google;
		private WCLPro.ButtonXP buttonXP_PCpitStop;
		private WCLPro.ButtonXP buttonXP_Yahoo;
		private WCLPro.ButtonXP buttonXP_Yandex;
		private WCLPro.ButtonXP buttonXP_MSN;
        /// <summary>
        /// Full-size skin picture built outside the designer code; it holds the popup skin image
        /// and becomes the parent of the labels and text boxes.
        /// </summary>
        private TransparentPictureBox tpSkinFull;
        private TransparentLabel L_Description2;
        private TransparentLabel L_Description;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public FormProcessDetail()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // Running after InitializeComponent adds the skin picture after every designer
            // control, so it gets the highest index and sits behind them.
            InitSkinImages();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                // Frees the skin bitmap loaded from file; this only happens on explicit disposal.
                UnLoadSkin();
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
            this.Btn_Prev = new WCLPro.ButtonXP();
            this.Btn_Next = new WCLPro.ButtonXP();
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
            this.TB_Process.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.TB_Process.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TB_Process.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.TB_Process.Location = new System.Drawing.Point(100, 53);
            this.TB_Process.Name = "TB_Process";
            this.TB_Process.ReadOnly = true;
            this.TB_Process.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.TB_Process.Size = new System.Drawing.Size(432, 14);
            this.TB_Process.TabIndex = 4;
            this.TB_Process.Text = "";
            // 
            // L_ProcessName
            // 
            this.L_ProcessName.BackColor = System.Drawing.Color.Transparent;
            this.L_ProcessName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.L_ProcessName.Location = new System.Drawing.Point(8, 51);
            this.L_ProcessName.Name = "L_ProcessName";
            this.L_ProcessName.Size = new System.Drawing.Size(80, 16);
            this.L_ProcessName.TabIndex = 3;
            this.L_ProcessName.Text = "Name:";
            this.L_ProcessName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.L_ProcessName.TransparentBk = true;
            // 
            // L_Description2
            // 
            this.L_Description2.BackColor = System.Drawing.Color.Transparent;
            this.L_Description2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.L_Description2.Location = new System.Drawing.Point(8, 101);
            this.L_Description2.Name = "L_Description2";
            this.L_Description2.Size = new System.Drawing.Size(80, 16);
            this.L_Description2.TabIndex = 7;
            this.L_Description2.Text = "Description:";
            this.L_Description2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.L_Description2.TransparentBk = true;
            // 
            // L_Company
            // 
            this.L_Company.BackColor = System.Drawing.Color.Transparent;
            this.L_Company.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.L_Company.Location = new System.Drawing.Point(8, 151);
            this.L_Company.Name = "L_Company";
            this.L_Company.Size = new System.Drawing.Size(80, 16);
            this.L_Company.TabIndex = 11;
            this.L_Company.Text = "Company:";
            this.L_Company.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.L_Company.TransparentBk = true;
            // 
            // L_Copyright
            // 
            this.L_Copyright.BackColor = System.Drawing.Color.Transparent;
            this.L_Copyright.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.L_Copyright.Location = new System.Drawing.Point(8, 176);
            this.L_Copyright.Name = "L_Copyright";
            this.L_Copyright.Size = new System.Drawing.Size(80, 16);
            this.L_Copyright.TabIndex = 13;
            this.L_Copyright.Text = "Copyright:";
            this.L_Copyright.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.L_Copyright.TransparentBk = true;
            // 
            // TB_Path
            // 
            this.TB_Path.BackAlpha = ((byte)(10));
            this.TB_Path.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.TB_Path.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TB_Path.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.TB_Path.Location = new System.Drawing.Point(100, 76);
            this.TB_Path.Name = "TB_Path";
            this.TB_Path.ReadOnly = true;
            this.TB_Path.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.TB_Path.Size = new System.Drawing.Size(432, 14);
            this.TB_Path.TabIndex = 6;
            this.TB_Path.Text = "";
            // 
            // TB_Description2
            // 
            this.TB_Description2.BackAlpha = ((byte)(10));
            this.TB_Description2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.TB_Description2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TB_Description2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.TB_Description2.Location = new System.Drawing.Point(100, 103);
            this.TB_Description2.Name = "TB_Description2";
            this.TB_Description2.ReadOnly = true;
            this.TB_Description2.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.TB_Description2.Size = new System.Drawing.Size(432, 14);
            this.TB_Description2.TabIndex = 8;
            this.TB_Description2.Text = "";
            // 
            // TB_Company
            // 
            this.TB_Company.BackAlpha = ((byte)(10));
            this.TB_Company.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.TB_Company.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TB_Company.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.TB_Company.Location = new System.Drawing.Point(100, 153);
            this.TB_Company.Name = "TB_Company";
            this.TB_Company.ReadOnly = true;
            this.TB_Company.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.TB_Company.Size = new System.Drawing.Size(432, 14);
            this.TB_Company.TabIndex = 12;
            this.TB_Company.Text = "";
            // 
            // TB_Copyright
            // 
            this.TB_Copyright.BackAlpha = ((byte)(10));
            this.TB_Copyright.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.TB_Copyright.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TB_Copyright.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.TB_Copyright.Location = new System.Drawing.Point(100, 176);
            this.TB_Copyright.Multiline = true;
            this.TB_Copyright.Name = "TB_Copyright";
            this.TB_Copyright.ReadOnly = true;
            this.TB_Copyright.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.TB_Copyright.Size = new System.Drawing.Size(432, 32);
            this.TB_Copyright.TabIndex = 14;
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
            this.B_Close.TabIndex = 20;
            this.B_Close.Text = "Close";
            this.TTip.SetToolTip(this.B_Close, "Close");
            this.B_Close.Click += new System.EventHandler(this.B_Close_Click);
            // 
            // TB_FileVersion
            // 
            this.TB_FileVersion.BackAlpha = ((byte)(10));
            this.TB_FileVersion.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.TB_FileVersion.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TB_FileVersion.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.TB_FileVersion.Location = new System.Drawing.Point(100, 128);
            this.TB_FileVersion.Name = "TB_FileVersion";
            this.TB_FileVersion.ReadOnly = true;
            this.TB_FileVersion.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.TB_FileVersion.Size = new System.Drawing.Size(432, 14);
            this.TB_FileVersion.TabIndex = 10;
            this.TB_FileVersion.Text = "";
            // 
            // L_FileVersion
            // 
            this.L_FileVersion.BackColor = System.Drawing.Color.Transparent;
            this.L_FileVersion.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.L_FileVersion.Location = new System.Drawing.Point(8, 126);
            this.L_FileVersion.Name = "L_FileVersion";
            this.L_FileVersion.Size = new System.Drawing.Size(80, 16);
            this.L_FileVersion.TabIndex = 9;
            this.L_FileVersion.Text = "File Version:";
            this.L_FileVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.L_FileVersion.TransparentBk = true;
            // 
            // Pict_Process
            // 
            this.Pict_Process.BackColor = System.Drawing.Color.Transparent;
            this.Pict_Process.Location = new System.Drawing.Point(505, 12);
            this.Pict_Process.Name = "Pict_Process";
            this.Pict_Process.Size = new System.Drawing.Size(32, 32);
            this.Pict_Process.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.Pict_Process.TabIndex = 16;
            this.Pict_Process.TabStop = false;
            // 
            // But_Locate
            // 
            this.But_Locate.BackColor = System.Drawing.Color.LightSteelBlue;
            this.But_Locate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.But_Locate.Image = null;
            this.But_Locate.Location = new System.Drawing.Point(16, 71);
            this.But_Locate.Name = "But_Locate";
            this.But_Locate.Padding = 5;
            this.But_Locate.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.But_Locate.Size = new System.Drawing.Size(72, 24);
            this.But_Locate.TabIndex = 5;
            this.But_Locate.Text = "File Path:";
            this.But_Locate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.TTip.SetToolTip(this.But_Locate, "Open program folder");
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
            this.TTip.SetToolTip(this.Btn_Prev, "Previous");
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
            this.TTip.SetToolTip(this.Btn_Next, "Next");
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
            this.buttonXP_Google.TabIndex = 16;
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
            this.buttonXP_PCpitStop.TabIndex = 17;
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
            this.buttonXP_Yahoo.TabIndex = 18;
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
            this.buttonXP_Yandex.TabIndex = 15;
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
            this.buttonXP_MSN.TabIndex = 19;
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
            this.L_Description.TabIndex = 22;
            this.L_Description.Text = "Title";
            this.L_Description.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.L_Description.TransparentBk = true;
            // 
            // FormProcessDetail
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.CancelButton = this.B_Close;
            this.ClientSize = new System.Drawing.Size(554, 248);
            this.Controls.Add(this.L_Description);
            this.Controls.Add(this.Btn_Prev);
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
            this.Controls.Add(this.Btn_Next);
            this.Controls.Add(this.buttonXP_Google);
            this.Controls.Add(this.buttonXP_PCpitStop);
            this.Controls.Add(this.buttonXP_Yahoo);
            this.Controls.Add(this.buttonXP_Yandex);
            this.Controls.Add(this.buttonXP_MSN);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FormProcessDetail";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Process Details";
            this.Load += new System.EventHandler(this.FormProcessDetail_Load);
            this.ResumeLayout(false);
        }
        private void InitSkinImages()
        {
            tpSkinFull = new TransparentPictureBox();
            // 
            // tpSkinFull
            // 
            this.tpSkinFull.BackColor = System.Drawing.Color.Transparent;
            this.tpSkinFull.Location = new System.Drawing.Point(-1, -1);
            this.tpSkinFull.Name = "tpSkinFull";
            this.tpSkinFull.Size = new System.Drawing.Size(557, 250);
            // AutoSize resizes the picture to the skin image once LoadSkin sets it, so the 557×250
            // size holds only until then.
            this.tpSkinFull.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.tpSkinFull.TabIndex = 21;
            this.tpSkinFull.TabStop = false;
            this.tpSkinFull.TransparentBk = false;
            this.Controls.Add(tpSkinFull);
        }
		#endregion

		private void FormProcessDetail_Load(object sender, System.EventArgs e)
		{
            // With tpSkinFull as parent, the transparent labels and text boxes paint over the skin
            // image. Their locations become relative to tpSkinFull, which sits at (-1,-1), so each
            // one shifts up and left by one pixel. The buttons stay parented to the form.
            L_Description.Parent = tpSkinFull;
            L_Description2.Parent = tpSkinFull;
            L_ProcessName.Parent = tpSkinFull;
            L_Description.Parent = tpSkinFull;
            L_FileVersion.Parent = tpSkinFull;
            L_Company.Parent = tpSkinFull;
            L_Copyright.Parent = tpSkinFull;
            TB_Copyright.Parent = tpSkinFull;
            Pict_Process.Parent = tpSkinFull;
            TB_Process.Parent = tpSkinFull;
            TB_Path.Parent = tpSkinFull;
            TB_Description2.Parent = tpSkinFull;
            TB_FileVersion.Parent = tpSkinFull;
            TB_Company.Parent = tpSkinFull;
            Pict_Process.Parent = tpSkinFull;

            // LoadSkin reads Owner, so Owner must already be a WinFortress when Load fires.
            LoadSkin();

            Assembly rm = this.GetType().Assembly;
            // A missing owner or one of another type makes this cast fail before any icon loads.
            WinFortress wf = (WinFortress)this.Owner;

            this.Icon = wf.Icon;
            this.BackgroundImage = wf.BackgroundImage;
            // Each resource name must exist in the assembly; a missing one yields a null stream,
            // which Image.FromStream rejects.
            Stream s = rm.GetManifestResourceStream("WinFortress.images.leftarrow.png");
            Btn_Prev.ImageNormal = Image.FromStream(s);
            s = rm.GetManifestResourceStream("WinFortress.images.rightarrow.png");
            Btn_Next.ImageNormal = Image.FromStream(s);

            s = rm.GetManifestResourceStream("WinFortress.images.icons.yandex.png");
            buttonXP_Yandex.ImageNormal = Image.FromStream(s);
            s = rm.GetManifestResourceStream("WinFortress.images.icons.google.png");
            buttonXP_Google.ImageNormal = Image.FromStream(s);
            s = rm.GetManifestResourceStream("WinFortress.images.icons.pspitstop.png");
            buttonXP_PCpitStop.ImageNormal = Image.FromStream(s);
            s = rm.GetManifestResourceStream("WinFortress.images.icons.yahoo.png");
            buttonXP_Yahoo.ImageNormal = Image.FromStream(s);
            s = rm.GetManifestResourceStream("WinFortress.images.icons.msn.png");
            buttonXP_MSN.ImageNormal = Image.FromStream(s);
		}
        /// <summary>
        /// Disposes and clears the skin image, so a second call does nothing; LoadSkin and Dispose
        /// both rely on this.
        /// </summary>
        private void UnLoadSkin()
        {

            if (tpSkinFull.Image != null)
            {
                tpSkinFull.Image.Dispose();
                tpSkinFull.Image = null;
            }
        }
        private void LoadSkin()
        {
            UnLoadSkin();

            WinFortress wf = (WinFortress)this.Owner;

            // The path is joined by plain concatenation, so stSkinCurrentPath must end in a
            // separator, and popup1.png must exist there or FromFile throws.
            tpSkinFull.Image = System.Drawing.Image.FromFile(wf.Config.stSkinCurrentPath + "popup1.png");			
            // FromArgb(int) takes alpha from the top byte: values from 0xFF000000 up give opaque
            // buttons, while one below 0x01000000 has alpha 0.
            Color c = Color.FromArgb(wf.SkinConfig.iColButtonBk);
            But_Locate.BackColor = c;
            Btn_Prev.BackColor = c;
            Btn_Next.BackColor = c;
            buttonXP_Yandex.BackColor = c;
            buttonXP_Google.BackColor = c;
            buttonXP_PCpitStop.BackColor = c;
            buttonXP_Yahoo.BackColor = c;
            buttonXP_MSN.BackColor = c;
            B_Close.BackColor = c;
        }
		private void B_Close_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void But_Locate_Click(object sender, System.EventArgs e)
		{
			WinFortress wf=(WinFortress)this.Owner;
            // Passes whatever TB_Path shows, which is an empty string when no details are loaded.
            wf.Locate(TB_Path.Text);
		}
        /// <summary>
        /// Pulls the owner's current item and shows it. The title and ExeName are set before the
        /// path check, so they keep the item's values even when the file fields are cleared for an
        /// empty path or unreadable version info.
        /// </summary>
        public void ShowCurrentItem()
        {
            WinFortress wf = (WinFortress)this.Owner;
            object obj;
            wf.GetCurrentItemData(out obj);

            if (obj == null)
            {
                this.Details = null;
                this.ProcessIcon = null;
                return;
            }
            ProcessData data = null;
            // A direct cast, so the owner's item data must be a ProcessData.
            data = (ProcessData)obj;

            L_Description.Text = data.Description;
            ExeName = data.Exe;

            string stTemp = data.Path;

            // An empty path leaves no file to read version info or an icon from.
            if (stTemp.Length == 0)
            {
                this.Details = null;
                this.ProcessIcon = null;
                return;
            }

            FileVersionInfo fvi = null;
            try
            {
                fvi = FileVersionInfo.GetVersionInfo(stTemp);
            }
            catch
            {

            }
            // If the version info cannot be read (the file is gone or denied), the file fields and
            // icon are cleared as for an empty path.
            if (fvi == null)
            {
                this.Details = null;
                this.ProcessIcon = null;
                return;
            }

            Icon ico;
            // The icon changes only when GetIcon succeeds; otherwise the previous item's icon
            // stays shown. The bitmap copy goes to ProcessIcon, and the icon itself is disposed
            // here.
            if (wf.GetIcon(stTemp, Win32.SHGFI_ICON, out ico))
            {
                this.ProcessIcon = ico.ToBitmap();
                ico.Dispose();
            }

            // Assigned last because the Details setter can fall back to the ExeName set above.
            this.Details = fvi;
        }
        public void ShowNextItem()
        {
            WinFortress wf = (WinFortress)Owner;

            wf.SetNextItem();
        }
        public void ShowPrevItem()
        {
            WinFortress wf = (WinFortress)Owner;
            wf.SetPrevItem();
        }

        private void Btn_Next_Click(object sender, EventArgs e)
        {
            // The owner's position must move before ShowCurrentItem reads it, or the same item is
            // shown again.
            ShowNextItem();
            ShowCurrentItem();
        }

        private void Btn_Prev_Click(object sender, EventArgs e)
        {
            ShowPrevItem();
            ShowCurrentItem();
        }


        /// <summary>
        /// Write-only: assigning fills or clears every text field and refreshes the search buttons.
        /// </summary>
        public FileVersionInfo Details
		{
			set
			{
				m_fvDetails=value;

                if (m_fvDetails == null)
                {
                    this.TB_Process.Text = string.Empty;
                    this.TB_Description2.Text = string.Empty;
                    this.TB_Path.Text = string.Empty;
                    this.TB_FileVersion.Text = string.Empty;
                    this.TB_Company.Text = string.Empty;
                    this.TB_Copyright.Text = string.Empty;

                    UpdateSearchButtons();
                    
                    return;
                }


                this.TB_Description2.Text = m_fvDetails.FileDescription;

                // The Name field tries InternalName, then ProductName, then ExeName. For example,
                // with an empty InternalName and a ProductName of "Tool", it shows "Tool".
                if ((m_fvDetails.InternalName != null) && (m_fvDetails.InternalName.Length > 0))
                {
                    this.TB_Process.Text = m_fvDetails.InternalName;
                }
                else if ((m_fvDetails.ProductName != null) && (m_fvDetails.ProductName.Length > 0))
                {
                    this.TB_Process.Text = m_fvDetails.ProductName;
                }
                else
                {
                    this.TB_Process.Text = this.ExeName;
                }

                // FileName is the path handed to GetVersionInfo, and the Locate and search buttons
                // all read it back from TB_Path.
                this.TB_Path.Text = m_fvDetails.FileName;
                this.TB_FileVersion.Text = m_fvDetails.FileVersion;
                this.TB_Company.Text = m_fvDetails.CompanyName;
                this.TB_Copyright.Text = m_fvDetails.LegalCopyright;

                // Must follow the TB_Path assignment, since the enable rule reads that text.
                UpdateSearchButtons();

            }
		}


		public Image ProcessIcon
		{
			set
			{
				// The image is kept and shown as given, and null clears the picture; the one shown
				// before is freed.
				Image imgOld = m_Image;
				m_Image=value;
                Pict_Process.Image = m_Image;
				// The check against value keeps an image that is assigned again from being
				// disposed while it is still shown.
				if (imgOld != null && imgOld != value)
					imgOld.Dispose();
			}
		}
		/// <summary>
		/// Must be set before Details for the Name fallback to use it.
		/// </summary>
		public string ExeName
		{
			get{return(m_stName);}
			set{m_stName=value;}
		}

        private void buttonXP_Yandex_Click(object sender, EventArgs e)
        {
            WinFortress wf = (WinFortress)this.Owner;
            // The search buttons are disabled when TB_Path is empty, so these handlers normally
            // pass a non-empty path.
            wf.SearchOnWeb(this.TB_Path.Text, WinFortress.SearchSite.Yandex);            
        }

        private void buttonXP_Google_Click(object sender, EventArgs e)
        {
            WinFortress wf = (WinFortress)this.Owner;
            wf.SearchOnWeb(this.TB_Path.Text, WinFortress.SearchSite.Google);            
        }

        private void buttonXP_PCpitStop_Click(object sender, EventArgs e)
        {
            WinFortress wf = (WinFortress)this.Owner;
            wf.SearchOnWeb(this.TB_Path.Text, WinFortress.SearchSite.PCPitStop);
        }

        private void buttonXP_Yahoo_Click(object sender, EventArgs e)
        {
            WinFortress wf = (WinFortress)this.Owner;
            wf.SearchOnWeb(this.TB_Path.Text, WinFortress.SearchSite.Yahoo);            
        }

        private void buttonXP_MSN_Click(object sender, EventArgs e)
        {
            WinFortress wf = (WinFortress)this.Owner;
            wf.SearchOnWeb(this.TB_Path.Text, WinFortress.SearchSite.MSN);            
        }

        void UpdateSearchButtons()
        {
            // The web search buttons are enabled only while a file path is shown; the Locate
            // button is left as it is.
            bool bEnable = this.TB_Path.Text.Length > 0;

            this.buttonXP_Yandex.Enabled = bEnable;
            this.buttonXP_Google.Enabled = bEnable;
            this.buttonXP_PCpitStop.Enabled = bEnable;
            this.buttonXP_Yahoo.Enabled = bEnable;
            this.buttonXP_MSN.Enabled = bEnable;
        }

	}
}
