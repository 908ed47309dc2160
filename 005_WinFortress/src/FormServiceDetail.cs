/*
 * Shows one Windows service at a time and lets the user act on it. The service comes from the
 * owning window as a WMI service object, and the form adds the version data and icon of the
 * service's program file. The user can start, stop, pause or resume the service, change its start
 * mode, open its folder or search the web for its path. The owner must be the WinFortress window,
 * because every handler casts Owner to it. Next and Prev only move the owner's cursor, and
 * ShowCurrentItem then reloads every field from it. Each action sets UpdateRequred so that whoever
 * shows the form can tell that something changed.
 */
namespace WinFortress
{
	public class FormServiceDetail : System.Windows.Forms.Form
	{
		private WCLPro.TransparentLabel L_Description2;
		private WCLPro.TransparentLabel L_Company;
		private WCLPro.TransparentLabel L_Copyright;
		private WCLPro.TransparentTextBox TB_Path;
		private WCLPro.TransparentTextBox TB_Description2;
		private WCLPro.TransparentTextBox TB_Company;
		private WCLPro.TransparentTextBox TB_Copyright;
		private WCLPro.ButtonXP B_Close;
		private WCLPro.ButtonXP btn_Start;
		private WCLPro.ButtonXP btn_Stop;
		private WCLPro.ButtonXP btn_Pause;
		private WCLPro.ButtonXP btn_Resume;
		private WCLPro.TransparentTextBox TB_FileVersion;
		private WCLPro.TransparentLabel L_FileVersion;
		private System.Windows.Forms.ToolTip TTip;
		private WCLPro.TransparentPictureBox Pict_Process;
		private WCLPro.ButtonXP But_Locate;
		/// <summary>
		/// Bitmap currently shown in Pict_Process. This form owns it, and the ProcessIcon setter
		/// replaces and disposes it.
		/// </summary>
		private System.Drawing.Image m_Image;
		private WCLPro.ButtonXP Btn_Prev;
		private WCLPro.ButtonXP Btn_Next;
		private WCLPro.TransparentLabel L_ServiceName;
		private WCLPro.TransparentTextBox TB_Service;
		private WCLPro.TransparentTextBox TB_Comments;
		private WCLPro.TransparentLabel L_Startup;
		private System.Windows.Forms.ComboBox CB_Startup;
		private System.Windows.Forms.GroupBox groupBox1;
		private WCLPro.ButtonXP btn_Apply;
		private System.Diagnostics.FileVersionInfo m_fvDetails;
		/// <summary>
		/// WMI object of the shown service, refilled by each ShowCurrentItem call. Apply calls
		/// ChangeStartMode on it, so ShowCurrentItem must have run first.
		/// </summary>
		private System.Management.ManagementObject m_serviceObject;
		private WCLPro.TransparentLabel L_Status;
		private WCLPro.TransparentTextBox TB_Status;
		/// <summary>
		/// Controller for the shown service, built from its Name. ShowCurrentItem disposes it and
		/// builds a new one on every refresh.
		/// </summary>
		private System.ServiceProcess.ServiceController m_controller;
		/// <summary>
		/// Backing field for UpdateRequred.
		/// </summary>
		private bool m_Update;
		private WCLPro.ButtonXP buttonXP_Google;
		private WCLPro.ButtonXP buttonXP_PCpitStop;
		private WCLPro.ButtonXP buttonXP_Yahoo;
		private WCLPro.ButtonXP buttonXP_Yandex;
		private WCLPro.ButtonXP buttonXP_MSN;
		private WCLPro.TransparentLabel L_Description;
		private System.ComponentModel.IContainer components;
		public FormServiceDetail()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Runs after the designer code, so the skin picture box is added last and sits at the
			// back of the z-order, behind every designer control.
			InitSkinImages();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				// Releases the skin image only on an explicit dispose, not from a finalizer.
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
			this.TB_Service = new WCLPro.TransparentTextBox();
			this.L_ServiceName = new WCLPro.TransparentLabel();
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
			this.TB_Comments = new WCLPro.TransparentTextBox();
			this.L_Startup = new WCLPro.TransparentLabel();
			this.CB_Startup = new System.Windows.Forms.ComboBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btn_Apply = new WCLPro.ButtonXP();
			this.L_Status = new WCLPro.TransparentLabel();
			this.TB_Status = new WCLPro.TransparentTextBox();
			this.btn_Start = new WCLPro.ButtonXP();
			this.btn_Stop = new WCLPro.ButtonXP();
			this.btn_Pause = new WCLPro.ButtonXP();
			this.btn_Resume = new WCLPro.ButtonXP();
			this.L_Description = new WCLPro.TransparentLabel();
			this.SuspendLayout();
			// 
			// TB_Service
			// 
			this.TB_Service.BackAlpha = 10;
			this.TB_Service.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_Service.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_Service.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_Service.Location = new System.Drawing.Point(100, 53);
			this.TB_Service.Name = "TB_Service";
			this.TB_Service.ReadOnly = true;
			this.TB_Service.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.TB_Service.Size = new System.Drawing.Size(440, 14);
			this.TB_Service.TabIndex = 4;
			this.TB_Service.Text = "";
			// 
			// L_ServiceName
			// 
			this.L_ServiceName.BackColor = System.Drawing.Color.Transparent;
			this.L_ServiceName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.L_ServiceName.Location = new System.Drawing.Point(8, 51);
			this.L_ServiceName.Name = "L_ServiceName";
			this.L_ServiceName.Size = new System.Drawing.Size(80, 16);
			this.L_ServiceName.TabIndex = 3;
			this.L_ServiceName.Text = "Service:";
			this.L_ServiceName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.L_ServiceName.TransparentBk = true;
			// 
			// L_Description2
			// 
			this.L_Description2.BackColor = System.Drawing.Color.Transparent;
			this.L_Description2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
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
			this.L_Company.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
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
			this.L_Copyright.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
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
			this.TB_Path.BackAlpha = 10;
			this.TB_Path.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_Path.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_Path.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_Path.Location = new System.Drawing.Point(100, 76);
			this.TB_Path.Name = "TB_Path";
			this.TB_Path.ReadOnly = true;
			this.TB_Path.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.TB_Path.Size = new System.Drawing.Size(440, 14);
			this.TB_Path.TabIndex = 6;
			this.TB_Path.Text = "";
			// 
			// TB_Description2
			// 
			this.TB_Description2.BackAlpha = 10;
			this.TB_Description2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_Description2.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_Description2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_Description2.Location = new System.Drawing.Point(100, 103);
			this.TB_Description2.Name = "TB_Description2";
			this.TB_Description2.ReadOnly = true;
			this.TB_Description2.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.TB_Description2.Size = new System.Drawing.Size(440, 14);
			this.TB_Description2.TabIndex = 8;
			this.TB_Description2.Text = "";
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
			this.TB_Company.Size = new System.Drawing.Size(440, 14);
			this.TB_Company.TabIndex = 12;
			this.TB_Company.Text = "";
			// 
			// TB_Copyright
			// 
			this.TB_Copyright.BackAlpha = 10;
			this.TB_Copyright.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_Copyright.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_Copyright.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_Copyright.Location = new System.Drawing.Point(100, 176);
			this.TB_Copyright.Name = "TB_Copyright";
			this.TB_Copyright.ReadOnly = true;
			this.TB_Copyright.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.TB_Copyright.Size = new System.Drawing.Size(440, 14);
			this.TB_Copyright.TabIndex = 14;
			this.TB_Copyright.Text = "";
			// 
			// B_Close
			// 
			this.B_Close.BackColor = System.Drawing.Color.LightSteelBlue;
			this.B_Close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.B_Close.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.B_Close.Image = null;
			this.B_Close.Location = new System.Drawing.Point(496, 368);
			this.B_Close.Name = "B_Close";
			this.B_Close.Padding = 5;
			this.B_Close.Size = new System.Drawing.Size(48, 23);
			this.B_Close.TabIndex = 31;
			this.B_Close.Text = "Close";
			this.TTip.SetToolTip(this.B_Close, "Close");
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
			this.TB_FileVersion.Size = new System.Drawing.Size(440, 14);
			this.TB_FileVersion.TabIndex = 10;
			this.TB_FileVersion.Text = "";
			// 
			// L_FileVersion
			// 
			this.L_FileVersion.BackColor = System.Drawing.Color.Transparent;
			this.L_FileVersion.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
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
			this.Btn_Prev.Location = new System.Drawing.Point(8, 368);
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
			this.Btn_Next.Location = new System.Drawing.Point(40, 368);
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
			this.buttonXP_Google.Location = new System.Drawing.Point(233, 368);
			this.buttonXP_Google.Name = "buttonXP_Google";
			this.buttonXP_Google.Padding = 5;
			this.buttonXP_Google.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_Google.TabIndex = 27;
			this.TTip.SetToolTip(this.buttonXP_Google, "Detect on Google");
			this.buttonXP_Google.Click += new System.EventHandler(this.buttonXP_Google_Click);
			// 
			// buttonXP_PCpitStop
			// 
			this.buttonXP_PCpitStop.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_PCpitStop.Image = null;
			this.buttonXP_PCpitStop.Location = new System.Drawing.Point(265, 368);
			this.buttonXP_PCpitStop.Name = "buttonXP_PCpitStop";
			this.buttonXP_PCpitStop.Padding = 5;
			this.buttonXP_PCpitStop.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_PCpitStop.TabIndex = 28;
			this.TTip.SetToolTip(this.buttonXP_PCpitStop, "Detect on PCPitStop");
			this.buttonXP_PCpitStop.Click += new System.EventHandler(this.buttonXP_PCpitStop_Click);
			// 
			// buttonXP_Yahoo
			// 
			this.buttonXP_Yahoo.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_Yahoo.Image = null;
			this.buttonXP_Yahoo.Location = new System.Drawing.Point(297, 368);
			this.buttonXP_Yahoo.Name = "buttonXP_Yahoo";
			this.buttonXP_Yahoo.Padding = 5;
			this.buttonXP_Yahoo.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_Yahoo.TabIndex = 29;
			this.TTip.SetToolTip(this.buttonXP_Yahoo, "Detect on Yahoo!");
			this.buttonXP_Yahoo.Click += new System.EventHandler(this.buttonXP_Yahoo_Click);
			// 
			// buttonXP_Yandex
			// 
			this.buttonXP_Yandex.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_Yandex.Image = null;
			this.buttonXP_Yandex.Location = new System.Drawing.Point(201, 368);
			this.buttonXP_Yandex.Name = "buttonXP_Yandex";
			this.buttonXP_Yandex.Padding = 5;
			this.buttonXP_Yandex.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_Yandex.TabIndex = 26;
			this.TTip.SetToolTip(this.buttonXP_Yandex, "Detect on Yandex");
			this.buttonXP_Yandex.Click += new System.EventHandler(this.buttonXP_Yandex_Click);
			// 
			// buttonXP_MSN
			// 
			this.buttonXP_MSN.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_MSN.Image = null;
			this.buttonXP_MSN.Location = new System.Drawing.Point(329, 368);
			this.buttonXP_MSN.Name = "buttonXP_MSN";
			this.buttonXP_MSN.Padding = 5;
			this.buttonXP_MSN.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_MSN.TabIndex = 30;
			this.TTip.SetToolTip(this.buttonXP_MSN, "Detect on MSN");
			this.buttonXP_MSN.Click += new System.EventHandler(this.buttonXP_MSN_Click);
			// 
			// TB_Comments
			// 
			this.TB_Comments.BackAlpha = 10;
			this.TB_Comments.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_Comments.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_Comments.Location = new System.Drawing.Point(16, 292);
			this.TB_Comments.Multiline = true;
			this.TB_Comments.Name = "TB_Comments";
			this.TB_Comments.ReadOnly = true;
			this.TB_Comments.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.TB_Comments.Size = new System.Drawing.Size(520, 64);
			this.TB_Comments.TabIndex = 25;
			this.TB_Comments.Text = "";
			// 
			// L_Startup
			// 
			this.L_Startup.BackColor = System.Drawing.Color.Transparent;
			this.L_Startup.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.L_Startup.Location = new System.Drawing.Point(8, 200);
			this.L_Startup.Name = "L_Startup";
			this.L_Startup.Size = new System.Drawing.Size(80, 16);
			this.L_Startup.TabIndex = 15;
			this.L_Startup.Text = "Startup type:";
			this.L_Startup.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.L_Startup.TransparentBk = true;
			// 
			// CB_Startup
			// 
			this.CB_Startup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.CB_Startup.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.CB_Startup.Items.AddRange(new object[] {
															"Automatic",
															"Manual",
															"Disabled"});
			this.CB_Startup.Location = new System.Drawing.Point(100, 198);
			this.CB_Startup.Name = "CB_Startup";
			this.CB_Startup.Size = new System.Drawing.Size(188, 21);
			this.CB_Startup.TabIndex = 16;
			// 
			// groupBox1
			// 
			this.groupBox1.BackColor = System.Drawing.Color.Transparent;
			this.groupBox1.Location = new System.Drawing.Point(24, 224);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(508, 8);
			this.groupBox1.TabIndex = 18;
			this.groupBox1.TabStop = false;
			// 
			// btn_Apply
			// 
			this.btn_Apply.BackColor = System.Drawing.Color.LightSteelBlue;
			this.btn_Apply.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.btn_Apply.Image = null;
			this.btn_Apply.Location = new System.Drawing.Point(296, 198);
			this.btn_Apply.Name = "btn_Apply";
			this.btn_Apply.Padding = 5;
			this.btn_Apply.Size = new System.Drawing.Size(64, 23);
			this.btn_Apply.TabIndex = 17;
			this.btn_Apply.Text = "Apply";
			this.btn_Apply.Click += new System.EventHandler(this.btn_Apply_Click);
			// 
			// L_Status
			// 
			this.L_Status.BackColor = System.Drawing.Color.Transparent;
			this.L_Status.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.L_Status.Location = new System.Drawing.Point(24, 236);
			this.L_Status.Name = "L_Status";
			this.L_Status.Size = new System.Drawing.Size(64, 16);
			this.L_Status.TabIndex = 19;
			this.L_Status.Text = "Status:";
			this.L_Status.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.L_Status.TransparentBk = true;
			// 
			// TB_Status
			// 
			this.TB_Status.BackAlpha = 10;
			this.TB_Status.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_Status.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_Status.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_Status.Location = new System.Drawing.Point(104, 236);
			this.TB_Status.Name = "TB_Status";
			this.TB_Status.ReadOnly = true;
			this.TB_Status.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.TB_Status.Size = new System.Drawing.Size(178, 14);
			this.TB_Status.TabIndex = 20;
			this.TB_Status.Text = "";
			// 
			// btn_Start
			// 
			this.btn_Start.BackColor = System.Drawing.Color.LightSteelBlue;
			this.btn_Start.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.btn_Start.Image = null;
			this.btn_Start.Location = new System.Drawing.Point(18, 260);
			this.btn_Start.Name = "btn_Start";
			this.btn_Start.Padding = 5;
			this.btn_Start.Size = new System.Drawing.Size(120, 23);
			this.btn_Start.TabIndex = 21;
			this.btn_Start.Text = "Start";
			this.btn_Start.Click += new System.EventHandler(this.btn_Start_Click);
			// 
			// btn_Stop
			// 
			this.btn_Stop.BackColor = System.Drawing.Color.LightSteelBlue;
			this.btn_Stop.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.btn_Stop.Image = null;
			this.btn_Stop.Location = new System.Drawing.Point(151, 260);
			this.btn_Stop.Name = "btn_Stop";
			this.btn_Stop.Padding = 5;
			this.btn_Stop.Size = new System.Drawing.Size(120, 23);
			this.btn_Stop.TabIndex = 22;
			this.btn_Stop.Text = "Stop";
			this.btn_Stop.Click += new System.EventHandler(this.btn_Stop_Click);
			// 
			// btn_Pause
			// 
			this.btn_Pause.BackColor = System.Drawing.Color.LightSteelBlue;
			this.btn_Pause.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.btn_Pause.Image = null;
			this.btn_Pause.Location = new System.Drawing.Point(284, 260);
			this.btn_Pause.Name = "btn_Pause";
			this.btn_Pause.Padding = 5;
			this.btn_Pause.Size = new System.Drawing.Size(120, 23);
			this.btn_Pause.TabIndex = 23;
			this.btn_Pause.Text = "Pause";
			this.btn_Pause.Click += new System.EventHandler(this.btn_Pause_Click);
			// 
			// btn_Resume
			// 
			this.btn_Resume.BackColor = System.Drawing.Color.LightSteelBlue;
			this.btn_Resume.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.btn_Resume.Image = null;
			this.btn_Resume.Location = new System.Drawing.Point(417, 260);
			this.btn_Resume.Name = "btn_Resume";
			this.btn_Resume.Padding = 5;
			this.btn_Resume.Size = new System.Drawing.Size(120, 23);
			this.btn_Resume.TabIndex = 24;
			this.btn_Resume.Text = "Resume";
			this.btn_Resume.Click += new System.EventHandler(this.btn_Resume_Click);
			// 
			// L_Description
			// 
			this.L_Description.BackColor = System.Drawing.Color.Transparent;
			this.L_Description.Font = new System.Drawing.Font("Tahoma", 15.75F, System.Drawing.FontStyle.Bold);
			this.L_Description.Location = new System.Drawing.Point(12, 20);
			this.L_Description.Name = "L_Description";
			this.L_Description.Size = new System.Drawing.Size(476, 24);
			this.L_Description.TabIndex = 32;
			this.L_Description.Text = "Title";
			this.L_Description.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L_Description.TransparentBk = true;
			// 
			// FormServiceDetail
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.CancelButton = this.B_Close;
			this.ClientSize = new System.Drawing.Size(554, 400);
			this.Controls.Add(this.L_Description);
			this.Controls.Add(this.buttonXP_Google);
			this.Controls.Add(this.buttonXP_PCpitStop);
			this.Controls.Add(this.buttonXP_Yahoo);
			this.Controls.Add(this.buttonXP_Yandex);
			this.Controls.Add(this.buttonXP_MSN);
			this.Controls.Add(this.btn_Start);
			this.Controls.Add(this.btn_Apply);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.CB_Startup);
			this.Controls.Add(this.L_Startup);
			this.Controls.Add(this.TB_Comments);
			this.Controls.Add(this.TB_Service);
			this.Controls.Add(this.TB_Path);
			this.Controls.Add(this.TB_Description2);
			this.Controls.Add(this.TB_Company);
			this.Controls.Add(this.TB_Copyright);
			this.Controls.Add(this.TB_FileVersion);
			this.Controls.Add(this.TB_Status);
			this.Controls.Add(this.Btn_Prev);
			this.Controls.Add(this.Pict_Process);
			this.Controls.Add(this.B_Close);
			this.Controls.Add(this.L_ServiceName);
			this.Controls.Add(this.L_Description2);
			this.Controls.Add(this.L_Company);
			this.Controls.Add(this.L_Copyright);
			this.Controls.Add(this.L_FileVersion);
			this.Controls.Add(this.But_Locate);
			this.Controls.Add(this.Btn_Next);
			this.Controls.Add(this.L_Status);
			this.Controls.Add(this.btn_Stop);
			this.Controls.Add(this.btn_Pause);
			this.Controls.Add(this.btn_Resume);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "FormServiceDetail";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Service Details";
			this.Load += new System.EventHandler(this.FormServiceDetail_Load);
			this.ResumeLayout(false);

		}
		
		private WCLPro.TransparentPictureBox tpSkinFull;
		/// <summary>
		/// Creates the full-size picture box that carries the skin image. Load later makes most
		/// labels and text boxes its children.
		/// </summary>
		private void InitSkinImages()
		{
			this.tpSkinFull = new WCLPro.TransparentPictureBox();
			// 
			// tpSkinFull
			// 
			this.tpSkinFull.BackColor = System.Drawing.Color.Transparent;
			this.tpSkinFull.Location = new System.Drawing.Point(0, 0);
			this.tpSkinFull.Name = "tpSkinFull";
			this.tpSkinFull.Size = new System.Drawing.Size(555, 400);
			// AutoSize lets the box take the size of the skin image, so the 555x400 size holds
			// only until LoadSkin assigns an image.
			this.tpSkinFull.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.tpSkinFull.TabIndex = 33;
			this.tpSkinFull.TabStop = false;
			this.tpSkinFull.TransparentBk = false;
			this.Controls.Add(this.tpSkinFull);

		}
		#endregion

		private void B_Close_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void But_Locate_Click(object sender, System.EventArgs e)
		{
			// Owner must be a WinFortress instance; with no owner, the call on wf fails.
			WinFortress wf = (WinFortress)this.Owner;
			wf.Locate(this.TB_Path.Text);
		}

		/// <summary>
		/// Refreshes every field from the owner's current service. Description may be null and
		/// shows as empty, while Name, Caption, State and StartMode are turned into text directly.
		/// </summary>
		public void ShowCurrentItem()
		{
			WinFortress wf = (WinFortress)this.Owner;

			string strFilePath;
            string strFileName;

			// The owner returns the path text for display, the file name used for version lookup,
			// and the service's WMI object.
			wf.GetCurrentService_Path(out strFilePath,out strFileName, out m_serviceObject);
			this.TB_Service.Text = m_serviceObject.Properties["Name"].Value.ToString();
			this.L_Description.Text = m_serviceObject.Properties["Caption"].Value.ToString();
			if (m_serviceObject.Properties["Description"].Value != null)
			{
				this.TB_Comments.Text = m_serviceObject.Properties["Description"].Value.ToString();
			}
			else
			{
				this.TB_Comments.Text = string.Empty;
			}
			this.TB_Status.Text = m_serviceObject.Properties["State"].Value.ToString();
			this.TB_Path.Text = strFilePath;
			// Called after TB_Path is filled, because the search buttons follow the path box.
			this.UpdateSearchButtons();

			//find startup mode
			int i = CB_Startup.FindString(m_serviceObject.Properties["StartMode"].Value.ToString());
			// FindString matches a case-insensitive prefix against Automatic, Manual and Disabled.
			// "Auto" selects Automatic; a mode like "Boot" finds nothing, gives -1 and leaves the
			// box unselected.
			CB_Startup.SelectedIndex = i;

			if (m_controller != null)
			{
				m_controller.Dispose();
			}
			// Status below comes from this controller, not from the WMI State read above.
			m_controller = new System.ServiceProcess.ServiceController(TB_Service.Text);
			// Start is offered only when the service is stopped and not disabled; Stop whenever it
			// is neither stopped nor stopping, so a paused or starting service can be stopped.
			this.btn_Start.Enabled = (m_controller.Status == System.ServiceProcess.ServiceControllerStatus.Stopped) && (m_serviceObject.Properties["StartMode"].Value.ToString() != "Disabled");
			this.btn_Stop.Enabled = !((m_controller.Status == System.ServiceProcess.ServiceControllerStatus.Stopped) || (m_controller.Status == System.ServiceProcess.ServiceControllerStatus.StopPending));

			if (m_controller.CanPauseAndContinue)
			{
				// When pausing is supported, exactly one of Pause and Resume is enabled: Resume
				// only for Paused, and Pause for any other status.
				this.btn_Pause.Enabled = ((m_controller.Status == System.ServiceProcess.ServiceControllerStatus.Paused) ? false : true);
				this.btn_Resume.Enabled = !(this.btn_Pause.Enabled);
			}
			else
			{
				this.btn_Pause.Enabled = false;
				this.btn_Resume.Enabled = false;
			}

			// With no file name, the version fields and icon are cleared and no lookup is tried.
			if (strFileName.Length == 0)
			{
				Details = null;
				this.ProcessIcon = null;
			}
			else
			{
				System.Diagnostics.FileVersionInfo vi = null;
				// A file that cannot be read for version data leaves the fields and icon empty,
				// not showing the previous service's.
				try
				{
                    vi = System.Diagnostics.FileVersionInfo.GetVersionInfo(strFileName);
				}
				catch{};
				// Cleared first, so a file without an icon shows none.
				this.ProcessIcon = null;
				if (vi != null)
				{
                    System.Drawing.Icon icon;
                    // The icon is shown only when the owner returns one.
                    if (wf.GetIcon(strFileName, Win32.SHGFI_ICON, out icon))
					{
						// ToBitmap makes a separate image, so the Icon can be disposed at once,
						// and the setter disposes the previous bitmap.
						this.ProcessIcon = icon.ToBitmap();
						icon.Dispose();
					}
				}
				// Also set when vi is null, which empties the version fields.
				this.Details = vi;
			}
		}
		/// <summary>
		/// Only moves the owner's current item, so the caller must call ShowCurrentItem afterwards,
		/// as the Next and Prev handlers do.
		/// </summary>
		public void ShowNextItem()
		{
			WinFortress wf = (WinFortress)this.Owner;
			wf.SetNextItem();
		}
		public void ShowPrevItem()
		{
			WinFortress wf = (WinFortress)this.Owner;
			wf.SetPrevItem();
		}
		private void Btn_Next_Click(object sender, System.EventArgs e)
		{
			this.ShowNextItem();
			this.ShowCurrentItem();
		}
		private void Btn_Prev_Click(object sender, System.EventArgs e)
		{
			this.ShowPrevItem();
			this.ShowCurrentItem();
		}
		private void FormServiceDetail_Load(object sender, System.EventArgs e)
		{
			// Makes the skin picture the parent of these labels, boxes and the icon, so they draw
			// over the skin image rather than over the form.
			this.L_Description.Parent = this.tpSkinFull;
			this.L_Description2.Parent = this.tpSkinFull;
			this.TB_Service.Parent = this.tpSkinFull;
			this.L_ServiceName.Parent = this.tpSkinFull;
			this.L_Description.Parent = this.tpSkinFull;
			this.L_FileVersion.Parent = this.tpSkinFull;
			this.L_Company.Parent = this.tpSkinFull;
			this.L_Startup.Parent = this.tpSkinFull;
			this.groupBox1.Parent = this.tpSkinFull;
			this.L_Copyright.Parent = this.tpSkinFull;
			this.TB_Copyright.Parent = this.tpSkinFull;
			this.TB_Status.Parent = this.tpSkinFull;
			this.L_Status.Parent = this.tpSkinFull;
			this.Pict_Process.Parent = this.tpSkinFull;
			this.TB_Path.Parent = this.tpSkinFull;
			this.TB_Description2.Parent = this.tpSkinFull;
			this.TB_FileVersion.Parent = this.tpSkinFull;
			this.TB_Company.Parent = this.tpSkinFull;
			this.Pict_Process.Parent = this.tpSkinFull;
			// Runs here and not in the constructor, because LoadSkin reads the owner's config, and
			// Owner is only known once the form is shown.
			LoadSkin();
			//set icons
			System.Reflection.Assembly thisExe;
			thisExe = this.GetType().Assembly;

			WinFortress wf = (WinFortress)Owner;
			this.Icon = wf.Icon;
			this.BackgroundImage = wf.BackgroundImage;

			// Names must match the embedded resources exactly. A wrong name gives a null stream
			// and Image.FromStream throws. The streams stay open, which GDI+ needs for as long as
			// the image lives.
			System.IO.Stream file = thisExe.GetManifestResourceStream("WinFortress.images.leftarrow.png");
            this.Btn_Prev.ImageNormal = System.Drawing.Image.FromStream(file);
			
			file = thisExe.GetManifestResourceStream("WinFortress.images.rightarrow.png");
			this.Btn_Next.ImageNormal = System.Drawing.Image.FromStream(file);
			
			file = thisExe.GetManifestResourceStream("WinFortress.images.icons.yandex.png");
			this.buttonXP_Yandex.ImageNormal = System.Drawing.Image.FromStream(file);
			
			file = thisExe.GetManifestResourceStream("WinFortress.images.icons.google.png");
			this.buttonXP_Google.ImageNormal = System.Drawing.Image.FromStream(file);
			
			file = thisExe.GetManifestResourceStream("WinFortress.images.icons.pspitstop.png");
			this.buttonXP_PCpitStop.ImageNormal = System.Drawing.Image.FromStream(file);
			
			file = thisExe.GetManifestResourceStream("WinFortress.images.icons.yahoo.png");
			this.buttonXP_Yahoo.ImageNormal = System.Drawing.Image.FromStream(file);
			
			file = thisExe.GetManifestResourceStream("WinFortress.images.icons.msn.png");
			this.buttonXP_MSN.ImageNormal = System.Drawing.Image.FromStream(file);
		}
		/// <summary>
		/// Disposes and clears the skin image, so a second call finds null and does nothing.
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
			// The file name is appended directly, so stSkinCurrentPath must end with a separator.
			// Image.FromFile keeps the file open until UnLoadSkin disposes the image.
			tpSkinFull.Image = global::System.Drawing.Image.FromFile(wf.Config.stSkinCurrentPath + "popup2.png");
			// FromArgb(int) reads the value as 0xAARRGGBB, so the stored colour must carry its
			// alpha byte; 0x00FFFFFF would be fully transparent white.
			CB_Startup.BackColor = System.Drawing.Color.FromArgb((int)wf.SkinConfig.iColBk);
			
			System.Drawing.Color btnBkColor = System.Drawing.Color.FromArgb((int)wf.SkinConfig.iColButtonBk);
			But_Locate.BackColor = btnBkColor;
			Btn_Prev.BackColor = btnBkColor;
			Btn_Next.BackColor = btnBkColor;            
			buttonXP_Yandex.BackColor = btnBkColor;
			buttonXP_Google.BackColor = btnBkColor;
			buttonXP_PCpitStop.BackColor = btnBkColor;
			buttonXP_Yahoo.BackColor = btnBkColor;
			buttonXP_MSN.BackColor = btnBkColor;
			B_Close.BackColor = btnBkColor;
			btn_Apply.BackColor = btnBkColor;
			btn_Start.BackColor = btnBkColor;
			btn_Stop.BackColor = btnBkColor;
			btn_Pause.BackColor = btnBkColor;
			btn_Resume.BackColor = btnBkColor;
		}

		private void btn_Start_Click(object sender, System.EventArgs e)
		{
			// Start, Stop, Pause and Continue only send the request; the refresh that follows may
			// still show a pending state rather than the final one.
			// A service that refuses (no rights, its program missing) says why.
			try
			{
				m_controller.Start();
			}
			catch (System.InvalidOperationException ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, "Start Service");
			}
			// The refresh rebuilds the controller and button states from the new status.
			ShowCurrentItem();
			// Set even when the request failed, so the caller refreshes anyway.
			UpdateRequred = true;
		}

		private void btn_Stop_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Only InvalidOperationException is caught, and any other exception leaves this
				// handler.
				m_controller.Stop();
			}
			catch (System.InvalidOperationException ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, "Stop Service");
			}
			ShowCurrentItem();
			this.UpdateRequred = true;
		}

		private void btn_Pause_Click(object sender, System.EventArgs e)
		{
			try
			{
				m_controller.Pause();
			}
			catch (System.InvalidOperationException ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, "Pause Service");
			}
			ShowCurrentItem();
			this.UpdateRequred = true;
		}

		private void btn_Resume_Click(object sender, System.EventArgs e)
		{
			try
			{
				m_controller.Continue();
			}
			catch (System.InvalidOperationException ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, "Resume Service");
			}
			ShowCurrentItem();
			this.UpdateRequred = true;
		}

		private void btn_Apply_Click(object sender, System.EventArgs e)
		{
			// Nothing is selected when the current StartMode matched no list item; then Apply does
			// nothing.
			if (CB_Startup.SelectedItem == null)
			{
				return;
			}
			System.Management.ManagementBaseObject inParams;
			inParams = m_serviceObject.GetMethodParameters("ChangeStartMode");
			// The item text is passed as-is, so the three list entries must match start-mode names
			// that ChangeStartMode accepts.
			inParams["StartMode"] = CB_Startup.SelectedItem.ToString();
			m_serviceObject.InvokeMethod("ChangeStartMode", inParams, null);
			this.ShowCurrentItem();
			this.UpdateRequred = true;
		}

		/// <summary>
		/// Write-only. Null, from a missing file name or a failed lookup, empties all four version
		/// boxes.
		/// </summary>
		public System.Diagnostics.FileVersionInfo Details
		{
			set
			{
				m_fvDetails = value;
				if (m_fvDetails != null)
				{
					this.TB_Description2.Text = m_fvDetails.FileDescription;
					this.TB_FileVersion.Text = m_fvDetails.FileVersion;
					this.TB_Company.Text = m_fvDetails.CompanyName;
					this.TB_Copyright.Text = m_fvDetails.LegalCopyright;
				}
				else
				{
					this.TB_Description2.Text = string.Empty;
					this.TB_FileVersion.Text = string.Empty;
					this.TB_Company.Text = string.Empty;
					this.TB_Copyright.Text = string.Empty;
				}
			}
		}
		public System.Drawing.Image ProcessIcon
		{
			set
			{
				// The old image is disposed only after the picture box holds the new one, and not
				// when the same image is set again, so the displayed bitmap is never disposed.
				System.Drawing.Image imgOld = m_Image;
				m_Image = value;
				this.Pict_Process.Image = this.m_Image;
				if (imgOld != null && imgOld != value)
				{
					imgOld.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Set true by every start, stop, pause, resume and apply handler; nothing in this form
		/// sets it back to false.
		/// </summary>
		public bool UpdateRequred
		{
			get
			{
				return m_Update;
			}
			set
			{
				this.m_Update = value;
			}
		}

		private void buttonXP_Yandex_Click(object sender, System.EventArgs e)
		{
			WinFortress wf = (WinFortress)this.Owner;
			// Searches on the full path text. The buttons are disabled while that text is empty.
			wf.SearchOnWeb(this.TB_Path.Text,WinFortress.SearchSite.Yandex);
		}

		private void buttonXP_Google_Click(object sender, System.EventArgs e)
		{
			WinFortress wf = (WinFortress)this.Owner;
			wf.SearchOnWeb(this.TB_Path.Text,WinFortress.SearchSite.Google);
		}

		private void buttonXP_PCpitStop_Click(object sender, System.EventArgs e)
		{
			WinFortress wf = (WinFortress)this.Owner;
			wf.SearchOnWeb(this.TB_Path.Text,WinFortress.SearchSite.PCPitStop);
		}

		private void buttonXP_Yahoo_Click(object sender, System.EventArgs e)
		{
			WinFortress wf = (WinFortress)this.Owner;
			wf.SearchOnWeb(this.TB_Path.Text,WinFortress.SearchSite.Yahoo);
		}

		private void buttonXP_MSN_Click(object sender, System.EventArgs e)
		{
			WinFortress wf = (WinFortress)this.Owner;
			wf.SearchOnWeb(this.TB_Path.Text,WinFortress.SearchSite.MSN);
		}

		private void UpdateSearchButtons()
		{
			// An empty path, as when the owner gives none, disables all five search buttons.
			bool bStat = this.TB_Path.Text.Length > 0;
			this.buttonXP_Yandex.Enabled = bStat;
			this.buttonXP_Google.Enabled = bStat;
			this.buttonXP_PCpitStop.Enabled = bStat;
			this.buttonXP_Yahoo.Enabled = bStat;
			this.buttonXP_MSN.Enabled= bStat;
		}
	}
}
