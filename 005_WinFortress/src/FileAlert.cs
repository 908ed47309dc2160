/*
 * Shows a topmost prompt for a file write request held by the file driver, and sends back the
 * user's allow or deny answer. The main form, set through FormMain, hands each request to
 * InitLock. InitLock fills in the requesting program's path, version details and icon, and the
 * item being written. When the form becomes visible, a countdown starts and, once it runs out,
 * presses Allow or Deny according to the auto-allow setting. Either button can store the answer in
 * the files cache, then clears the driver lock with that answer and closes the form. That is the
 * only path on which WM_CLOSE gets through, and hiding the form can kill the requesting process.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Security.Permissions;
using WCLPro;
using DriverManagement;

namespace WinFortress
{
	// "00240000048000009400000006020000002400005253413100040000"
	// "01000100ab9bf8a87463c713705a83eec8a6f6f5eeac2578ced901c0"
	// "2a5458ecfc79b2fe18043caebb55ac9a722e8b20201cb098a399cd09"
	// "037e939620dd058e0ccfee106dce1f616a9f3d7cbfb8f171495ac546"
	// "cc9369cecfa1f47fb38b317ad42ad821aa7a086e1b9199cf4d26950c"
	// "5612a7f1bcd36102c0baaac23ed5e7d19c70d3b9"
	[StrongNameIdentityPermissionAttribute(SecurityAction.LinkDemand, PublicKey="0024000004800000940000000602000000240000525341310004000001000100ab9bf8a87463c713705a83eec8a6f6f5eeac2578ced901c02a5458ecfc79b2fe18043caebb55ac9a722e8b20201cb098a399cd09037e939620dd058e0ccfee106dce1f616a9f3d7cbfb8f171495ac546cc9369cecfa1f47fb38b317ad42ad821aa7a086e1b9199cf4d26950c5612a7f1bcd36102c0baaac23ed5e7d19c70d3b9")]
	
	public class FileAlert : System.Windows.Forms.Form
	{
		/// <summary>
		/// Starting value of the countdown. With the one-second timer, the automatic answer comes
		/// on the tick where the counter drops below zero, so 45 gives 46 ticks, about 46 seconds
		/// after the form appears.
		/// </summary>
		private const int m_ciSecDelay = 45;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Seconds left before the automatic answer; it is reset on each showing and displayed on
		/// the Allow or Deny button.
		/// </summary>
		private int m_iTimerCounter;
		private TransparentLabel transparentLabel1;
		private System.Windows.Forms.ToolTip TTip;
		private TransparentLabel L_CreatePath;
		private TransparentTextBox TB_CreatePath;
		private ButtonXP buttonXP_Google;
		private ButtonXP buttonXP_PCpitStop;
		private ButtonXP buttonXP_Yahoo;
		private ButtonXP buttonXP_Yandex;
		private ButtonXP buttonXP_MSN;
		private ButtonXP buttonAllow;
		private ButtonXP buttonDeny;
		private TransparentPictureBox Pict_Process;
		private TransparentTextBox TB_FilePath;
		private TransparentTextBox TB_Company;
		private TransparentTextBox TB_Copyright;
		private TransparentTextBox TB_FileVersion;
		private TransparentLabel L_Company;
		private TransparentLabel L_Copyright;
		private TransparentLabel L_FileVersion;
		private ButtonXP But_Locate;
		private System.Windows.Forms.Timer timerFileAlert;
		/// <summary>
		/// The pending driver request; its process ID selects the program, and its file path is the
		/// item shown.
		/// </summary>
		private FileDriverManager.RECORD_FILE_WAIT m_recordWait;
		private TransparentCheckBox cbKillReply;
		/// <summary>
		/// Kind of file operation, passed back to ClearLock so the driver releases the matching
		/// lock.
		/// </summary>
		private FileDriverManager.EN_FILE_FUNCTION m_funcType;
		private TransparentCheckBox cbAddToCacheValue;
		private TransparentCheckBox cbAddToCacheProgram;
		/// <summary>
		/// Requesting process found by ID in InitLock; it supplies the path, version details and
		/// icon, and is the target of the optional kill.
		/// </summary>
		private WinFortress.CProcessID m_procID;
		private TransparentPictureBox tpSkinFull;
		/// <summary>
		/// Gate read by WndProc: WM_CLOSE is let through only while this is true.
		/// </summary>
		private bool m_bToClose;
		/// <summary>
		/// Main window. Every handler casts it to WinFortress, so it must be set to one before the
		/// form loads or receives a request.
		/// </summary>
		private System.Windows.Forms.Form m_FormMain;

		public FileAlert()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Must follow InitializeComponent, since the skin picture is added after the designer
			// controls and sized to the whole client area.
			InitSkinImages();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				UnLoadSkin();
				if(components != null)
				{
					// The process picture is a bitmap made in InitLock and owned by this form, so
					// it is released here.
					if( Pict_Process.Image != null) Pict_Process.Image.Dispose();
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
			this.buttonAllow = new WCLPro.ButtonXP();
			this.buttonDeny = new WCLPro.ButtonXP();
			this.L_CreatePath = new WCLPro.TransparentLabel();
			this.Pict_Process = new WCLPro.TransparentPictureBox();
			this.TB_CreatePath = new WCLPro.TransparentTextBox();
			this.TB_FilePath = new WCLPro.TransparentTextBox();
			this.TB_Company = new WCLPro.TransparentTextBox();
			this.TB_Copyright = new WCLPro.TransparentTextBox();
			this.TB_FileVersion = new WCLPro.TransparentTextBox();
			this.L_Company = new WCLPro.TransparentLabel();
			this.L_Copyright = new WCLPro.TransparentLabel();
			this.L_FileVersion = new WCLPro.TransparentLabel();
			this.But_Locate = new WCLPro.ButtonXP();
			this.timerFileAlert = new System.Windows.Forms.Timer(this.components);
			this.transparentLabel1 = new WCLPro.TransparentLabel();
			this.TTip = new System.Windows.Forms.ToolTip(this.components);
			this.cbAddToCacheValue = new WCLPro.TransparentCheckBox();
			this.cbKillReply = new WCLPro.TransparentCheckBox();
			this.cbAddToCacheProgram = new WCLPro.TransparentCheckBox();
			this.buttonXP_Google = new WCLPro.ButtonXP();
			this.buttonXP_PCpitStop = new WCLPro.ButtonXP();
			this.buttonXP_Yahoo = new WCLPro.ButtonXP();
			this.buttonXP_Yandex = new WCLPro.ButtonXP();
			this.buttonXP_MSN = new WCLPro.ButtonXP();
			this.SuspendLayout();
			// 
			// buttonAllow
			// 
			this.buttonAllow.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonAllow.Image = null;
			this.buttonAllow.Location = new System.Drawing.Point(328, 172);
			this.buttonAllow.Name = "buttonAllow";
			this.buttonAllow.Padding = 5;
			this.buttonAllow.Size = new System.Drawing.Size(75, 24);
			this.buttonAllow.TabIndex = 0;
			this.buttonAllow.Text = "Allow";
			this.TTip.SetToolTip(this.buttonAllow, "Allow Access");
			this.buttonAllow.Click += new System.EventHandler(this.buttonAllow_Click);
			// 
			// buttonDeny
			// 
			this.buttonDeny.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonDeny.Image = null;
			this.buttonDeny.Location = new System.Drawing.Point(408, 172);
			this.buttonDeny.Name = "buttonDeny";
			this.buttonDeny.Padding = 5;
			this.buttonDeny.Size = new System.Drawing.Size(75, 24);
			this.buttonDeny.TabIndex = 1;
			this.buttonDeny.Text = "Deny";
			this.TTip.SetToolTip(this.buttonDeny, "Deny Access");
			this.buttonDeny.Click += new System.EventHandler(this.buttonDeny_Click);
			// 
			// L_CreatePath
			// 
			this.L_CreatePath.BackColor = System.Drawing.Color.Transparent;
			this.L_CreatePath.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.L_CreatePath.ForeColor = System.Drawing.Color.Indigo;
			this.L_CreatePath.Location = new System.Drawing.Point(4, 56);
			this.L_CreatePath.Name = "L_CreatePath";
			this.L_CreatePath.Size = new System.Drawing.Size(72, 16);
			this.L_CreatePath.TabIndex = 3;
			this.L_CreatePath.Text = "Item:";
			this.L_CreatePath.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.L_CreatePath.TransparentBk = true;
			// 
			// Pict_Process
			// 
			this.Pict_Process.BackColor = System.Drawing.Color.Transparent;
			this.Pict_Process.Location = new System.Drawing.Point(448, 8);
			this.Pict_Process.Name = "Pict_Process";
			this.Pict_Process.Size = new System.Drawing.Size(32, 32);
			this.Pict_Process.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.Pict_Process.TabIndex = 31;
			this.Pict_Process.TabStop = false;
			this.Pict_Process.TransparentBk = true;
			// 
			// TB_CreatePath
			// 
			this.TB_CreatePath.BackAlpha = 10;
			this.TB_CreatePath.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_CreatePath.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_CreatePath.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_CreatePath.Location = new System.Drawing.Point(88, 56);
			this.TB_CreatePath.Name = "TB_CreatePath";
			this.TB_CreatePath.ReadOnly = true;
			this.TB_CreatePath.Size = new System.Drawing.Size(392, 14);
			this.TB_CreatePath.TabIndex = 4;
			this.TB_CreatePath.Text = "";
			// 
			// TB_FilePath
			// 
			this.TB_FilePath.BackAlpha = 10;
			this.TB_FilePath.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_FilePath.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_FilePath.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_FilePath.Location = new System.Drawing.Point(88, 80);
			this.TB_FilePath.Name = "TB_FilePath";
			this.TB_FilePath.ReadOnly = true;
			this.TB_FilePath.Size = new System.Drawing.Size(392, 14);
			this.TB_FilePath.TabIndex = 6;
			this.TB_FilePath.Text = "";
			// 
			// TB_Company
			// 
			this.TB_Company.BackAlpha = 10;
			this.TB_Company.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_Company.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_Company.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_Company.Location = new System.Drawing.Point(88, 124);
			this.TB_Company.Name = "TB_Company";
			this.TB_Company.ReadOnly = true;
			this.TB_Company.Size = new System.Drawing.Size(232, 14);
			this.TB_Company.TabIndex = 10;
			this.TB_Company.Text = "";
			// 
			// TB_Copyright
			// 
			this.TB_Copyright.BackAlpha = 10;
			this.TB_Copyright.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_Copyright.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_Copyright.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_Copyright.Location = new System.Drawing.Point(88, 144);
			this.TB_Copyright.Name = "TB_Copyright";
			this.TB_Copyright.ReadOnly = true;
			this.TB_Copyright.Size = new System.Drawing.Size(232, 14);
			this.TB_Copyright.TabIndex = 12;
			this.TB_Copyright.Text = "";
			// 
			// TB_FileVersion
			// 
			this.TB_FileVersion.BackAlpha = 10;
			this.TB_FileVersion.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_FileVersion.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_FileVersion.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_FileVersion.Location = new System.Drawing.Point(88, 104);
			this.TB_FileVersion.Name = "TB_FileVersion";
			this.TB_FileVersion.ReadOnly = true;
			this.TB_FileVersion.Size = new System.Drawing.Size(232, 14);
			this.TB_FileVersion.TabIndex = 8;
			this.TB_FileVersion.Text = "";
			// 
			// L_Company
			// 
			this.L_Company.BackColor = System.Drawing.Color.Transparent;
			this.L_Company.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.L_Company.ForeColor = System.Drawing.Color.Black;
			this.L_Company.Location = new System.Drawing.Point(4, 124);
			this.L_Company.Name = "L_Company";
			this.L_Company.Size = new System.Drawing.Size(72, 16);
			this.L_Company.TabIndex = 9;
			this.L_Company.Text = "Company:";
			this.L_Company.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.L_Company.TransparentBk = true;
			// 
			// L_Copyright
			// 
			this.L_Copyright.BackColor = System.Drawing.Color.Transparent;
			this.L_Copyright.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.L_Copyright.ForeColor = System.Drawing.Color.Black;
			this.L_Copyright.Location = new System.Drawing.Point(4, 144);
			this.L_Copyright.Name = "L_Copyright";
			this.L_Copyright.Size = new System.Drawing.Size(72, 14);
			this.L_Copyright.TabIndex = 11;
			this.L_Copyright.Text = "Copyright:";
			this.L_Copyright.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.L_Copyright.TransparentBk = true;
			// 
			// L_FileVersion
			// 
			this.L_FileVersion.BackColor = System.Drawing.Color.Transparent;
			this.L_FileVersion.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.L_FileVersion.ForeColor = System.Drawing.Color.Black;
			this.L_FileVersion.Location = new System.Drawing.Point(0, 104);
			this.L_FileVersion.Name = "L_FileVersion";
			this.L_FileVersion.Size = new System.Drawing.Size(76, 16);
			this.L_FileVersion.TabIndex = 7;
			this.L_FileVersion.Text = "File Version:";
			this.L_FileVersion.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.L_FileVersion.TransparentBk = true;
			// 
			// But_Locate
			// 
			this.But_Locate.BackColor = System.Drawing.Color.LightSteelBlue;
			this.But_Locate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.But_Locate.ForeColor = System.Drawing.Color.DimGray;
			this.But_Locate.Image = null;
			this.But_Locate.Location = new System.Drawing.Point(8, 76);
			this.But_Locate.Name = "But_Locate";
			this.But_Locate.Padding = 5;
			this.But_Locate.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.But_Locate.Size = new System.Drawing.Size(68, 21);
			this.But_Locate.TabIndex = 5;
			this.But_Locate.Text = "Program:";
			this.But_Locate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.TTip.SetToolTip(this.But_Locate, "Open program folder");
			this.But_Locate.Click += new System.EventHandler(this.But_Locate_Click);
			// 
			// timerFileAlert
			// 
			this.timerFileAlert.Interval = 1000;
			this.timerFileAlert.Tick += new System.EventHandler(this.timerFileAlert_Tick);
			// 
			// transparentLabel1
			// 
			this.transparentLabel1.BackColor = System.Drawing.Color.Transparent;
			this.transparentLabel1.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.transparentLabel1.Location = new System.Drawing.Point(105, 8);
			this.transparentLabel1.Name = "transparentLabel1";
			this.transparentLabel1.Size = new System.Drawing.Size(280, 32);
			this.transparentLabel1.TabIndex = 2;
			this.transparentLabel1.Text = "Write Access Detected";
			this.transparentLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.transparentLabel1.TransparentBk = true;
			// 
			// cbAddToCacheValue
			// 
			this.cbAddToCacheValue.Location = new System.Drawing.Point(344, 104);
			this.cbAddToCacheValue.Name = "cbAddToCacheValue";
			this.cbAddToCacheValue.Size = new System.Drawing.Size(136, 16);
			this.cbAddToCacheValue.TabIndex = 18;
			this.cbAddToCacheValue.Text = "Add item to cache";
			this.cbAddToCacheValue.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.TTip.SetToolTip(this.cbAddToCacheValue, "Allow to reply from the cache (silently)");
			// 
			// cbKillReply
			// 
			this.cbKillReply.Location = new System.Drawing.Point(344, 144);
			this.cbKillReply.Name = "cbKillReply";
			this.cbKillReply.Size = new System.Drawing.Size(136, 16);
			this.cbKillReply.TabIndex = 20;
			this.cbKillReply.Text = "Kill after reply";
			this.cbKillReply.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.TTip.SetToolTip(this.cbKillReply, "Kill process after reply");
			// 
			// cbAddToCacheProgram
			// 
			this.cbAddToCacheProgram.Location = new System.Drawing.Point(344, 124);
			this.cbAddToCacheProgram.Name = "cbAddToCacheProgram";
			this.cbAddToCacheProgram.Size = new System.Drawing.Size(136, 16);
			this.cbAddToCacheProgram.TabIndex = 19;
			this.cbAddToCacheProgram.Text = "Add program to cache";
			this.cbAddToCacheProgram.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.TTip.SetToolTip(this.cbAddToCacheProgram, "Allow to reply from the cache (silently)");
			// 
			// buttonXP_Google
			// 
			this.buttonXP_Google.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_Google.Image = null;
			this.buttonXP_Google.Location = new System.Drawing.Point(120, 172);
			this.buttonXP_Google.Name = "buttonXP_Google";
			this.buttonXP_Google.Padding = 5;
			this.buttonXP_Google.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_Google.TabIndex = 14;
			this.TTip.SetToolTip(this.buttonXP_Google, "Detect on Google");
			this.buttonXP_Google.Click += new System.EventHandler(this.buttonXP_Google_Click);
			// 
			// buttonXP_PCpitStop
			// 
			this.buttonXP_PCpitStop.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_PCpitStop.Image = null;
			this.buttonXP_PCpitStop.Location = new System.Drawing.Point(152, 172);
			this.buttonXP_PCpitStop.Name = "buttonXP_PCpitStop";
			this.buttonXP_PCpitStop.Padding = 5;
			this.buttonXP_PCpitStop.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_PCpitStop.TabIndex = 15;
			this.TTip.SetToolTip(this.buttonXP_PCpitStop, "Detect on PCpitStop");
			this.buttonXP_PCpitStop.Click += new System.EventHandler(this.buttonXP_PCpitStop_Click);
			// 
			// buttonXP_Yahoo
			// 
			this.buttonXP_Yahoo.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_Yahoo.Image = null;
			this.buttonXP_Yahoo.Location = new System.Drawing.Point(184, 172);
			this.buttonXP_Yahoo.Name = "buttonXP_Yahoo";
			this.buttonXP_Yahoo.Padding = 5;
			this.buttonXP_Yahoo.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_Yahoo.TabIndex = 16;
			this.TTip.SetToolTip(this.buttonXP_Yahoo, "Detect on Yahoo!");
			this.buttonXP_Yahoo.Click += new System.EventHandler(this.buttonXP_Yahoo_Click);
			// 
			// buttonXP_Yandex
			// 
			this.buttonXP_Yandex.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_Yandex.Image = null;
			this.buttonXP_Yandex.Location = new System.Drawing.Point(88, 172);
			this.buttonXP_Yandex.Name = "buttonXP_Yandex";
			this.buttonXP_Yandex.Padding = 5;
			this.buttonXP_Yandex.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_Yandex.TabIndex = 13;
			this.TTip.SetToolTip(this.buttonXP_Yandex, "Detect on Yandex");
			this.buttonXP_Yandex.Click += new System.EventHandler(this.buttonXP_Yandex_Click);
			// 
			// buttonXP_MSN
			// 
			this.buttonXP_MSN.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_MSN.Image = null;
			this.buttonXP_MSN.Location = new System.Drawing.Point(216, 172);
			this.buttonXP_MSN.Name = "buttonXP_MSN";
			this.buttonXP_MSN.Padding = 5;
			this.buttonXP_MSN.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_MSN.TabIndex = 17;
			this.TTip.SetToolTip(this.buttonXP_MSN, "Detect on MSN");
			this.buttonXP_MSN.Click += new System.EventHandler(this.buttonXP_MSN_Click);
			// 
			// FileAlert
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(490, 204);
			this.ControlBox = false;
			this.Controls.Add(this.cbAddToCacheProgram);
			this.Controls.Add(this.cbKillReply);
			this.Controls.Add(this.cbAddToCacheValue);
			this.Controls.Add(this.buttonXP_Google);
			this.Controls.Add(this.buttonXP_PCpitStop);
			this.Controls.Add(this.buttonXP_Yahoo);
			this.Controls.Add(this.buttonXP_Yandex);
			this.Controls.Add(this.buttonXP_MSN);
			this.Controls.Add(this.transparentLabel1);
			this.Controls.Add(this.TB_CreatePath);
			this.Controls.Add(this.TB_FilePath);
			this.Controls.Add(this.TB_Company);
			this.Controls.Add(this.TB_Copyright);
			this.Controls.Add(this.TB_FileVersion);
			this.Controls.Add(this.L_CreatePath);
			this.Controls.Add(this.Pict_Process);
			this.Controls.Add(this.L_Company);
			this.Controls.Add(this.L_Copyright);
			this.Controls.Add(this.L_FileVersion);
			this.Controls.Add(this.But_Locate);
			this.Controls.Add(this.buttonAllow);
			this.Controls.Add(this.buttonDeny);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "FileAlert";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "File Alert";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.FileAlert_Load);
			this.VisibleChanged += new System.EventHandler(this.FileAlert_VisibleChanged);
			this.ResumeLayout(false);

		}
		#endregion

		private void InitSkinImages()
		{
			SuspendLayout();
			// Picture box spanning the client area that holds the alert skin image; FileAlert_Load
			// moves most text controls onto it.
			tpSkinFull = new TransparentPictureBox();
			// 
			// tpSkinFull
			// 
			tpSkinFull.BackColor = System.Drawing.Color.Transparent;
			tpSkinFull.Location = new System.Drawing.Point(0, 0);
			tpSkinFull.Name = "tpSkinFull";
			tpSkinFull.Size = new System.Drawing.Size(492, 204);
			tpSkinFull.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			tpSkinFull.TabIndex = 35;
			tpSkinFull.TabStop = false;
			Controls.Add(tpSkinFull);
			ResumeLayout();
		}

		private void UnLoadSkin()
		{
			BackgroundImage = null;
			// Only drops references; the images belong to the main form, which supplies them in
			// LoadSkin.
			tpSkinFull.Image = null;
		}		

		public void LoadSkin(WinFortress WF_form)
		{
			// Drops the previous images before taking the main form's current alert and background
			// images.
			UnLoadSkin();
			this.tpSkinFull.Image = WF_form.AlertImage;
			this.BackgroundImage = WF_form.BackgroundImage;
			// The skin stores the button colour as a packed ARGB number, and all eight buttons
			// share it.
			Color colorBack = Color.FromArgb((int)WF_form.SkinConfig.iColButtonBk);
			But_Locate.BackColor = colorBack;
			buttonXP_Yandex.BackColor = colorBack;
			buttonXP_Google.BackColor = colorBack;
			buttonXP_PCpitStop.BackColor = colorBack;
			buttonXP_Yahoo.BackColor = colorBack;
			buttonXP_MSN.BackColor = colorBack;
			buttonAllow.BackColor = colorBack;
			buttonDeny.BackColor = colorBack;
		}
		
		private void FileAlert_Load(object sender, System.EventArgs e)
		{		
			// Labels, check boxes, the icon and most text boxes are moved onto the skin picture so
			// their transparent backgrounds are drawn over it. The picture sits at 0,0, so their
			// coordinates keep the same place on screen.
			transparentLabel1.Parent = tpSkinFull;
			L_CreatePath.Parent = tpSkinFull;
			TB_CreatePath.Parent = tpSkinFull;
			L_FileVersion.Parent = tpSkinFull;
			L_Company.Parent = tpSkinFull;
			L_Copyright.Parent = tpSkinFull;
			TB_Copyright.Parent = tpSkinFull;
			Pict_Process.Parent = tpSkinFull;
			TB_FileVersion.Parent = tpSkinFull;
			TB_Company.Parent = tpSkinFull;			
			Pict_Process.Parent = tpSkinFull;
			cbAddToCacheValue.Parent = tpSkinFull;
			cbAddToCacheProgram.Parent = tpSkinFull;
			cbKillReply.Parent = tpSkinFull;
			
			Assembly thisExe;
			thisExe = this.GetType().Assembly;

			// Requires FormMain to be a WinFortress; the form's icon and skin come from it.
			WinFortress myForm = (WinFortress)this.FormMain;

			this.Icon = myForm.Icon;

			// The search buttons take their pictures from images embedded in this assembly.
			System.IO.Stream file;
			file = thisExe.GetManifestResourceStream("WinFortress.images.icons.yandex.png");
			buttonXP_Yandex.ImageNormal = Image.FromStream(file);

			file = thisExe.GetManifestResourceStream("WinFortress.images.icons.google.png");
			buttonXP_Google.ImageNormal = Image.FromStream(file);

			file = thisExe.GetManifestResourceStream("WinFortress.images.icons.pspitstop.png");
			buttonXP_PCpitStop.ImageNormal = Image.FromStream(file);

			file = thisExe.GetManifestResourceStream("WinFortress.images.icons.yahoo.png");
			buttonXP_Yahoo.ImageNormal = Image.FromStream(file);

			file = thisExe.GetManifestResourceStream("WinFortress.images.icons.msn.png");
			buttonXP_MSN.ImageNormal = Image.FromStream(file);
			// set skins
			LoadSkin(myForm);
		}

		private void CloseDialog()
		{
			// Must be set before Close, because Close arrives in WndProc as WM_CLOSE, which is
			// swallowed otherwise.
			m_bToClose = true;
			Close();
		}

		private void buttonDeny_Click(object sender, System.EventArgs e)
		{
			WinFortress myForm = (WinFortress)this.FormMain;
			// The cache is updated before the lock is cleared; false records a denial for
			// whichever entries are checked.
			SaveCacheChanges(false);
			myForm.m_FrameFiles.FileDriverMan.ClearLock(m_funcType, FileDriverManager.EN_ACCESS.AC_DENY);
			CloseDialog();
		}

		private void buttonAllow_Click(object sender, System.EventArgs e)
		{
			WinFortress myForm = (WinFortress)this.FormMain;
			// Same order as Deny, but with true so that cached entries record an allow.
			SaveCacheChanges(true);
			myForm.m_FrameFiles.FileDriverMan.ClearLock(m_funcType, FileDriverManager.EN_ACCESS.AC_ALLOW);			
			CloseDialog();
		}

		private void SaveCacheChanges(bool bAllowPressed)
		{
			WinFortress myForm = (WinFortress)this.FormMain;
			// Program entries are keyed by the requesting program's path and item entries by the
			// path being written; unchecked boxes add nothing.
			if(cbAddToCacheProgram.Checked)
			{
				myForm.m_FrameFiles.Cache.AddProgram(TB_FilePath.Text, bAllowPressed);
			}
			if(cbAddToCacheValue.Checked)
			{
				myForm.m_FrameFiles.Cache.AddValue(TB_CreatePath.Text, bAllowPressed);
			}
		}

		private void UpdateButtons()
		{
			WinFortress myForm = (WinFortress)this.FormMain;
			// The countdown is shown on whichever button the timer will press: Allow when
			// auto-allow is on, Deny otherwise.
			if (myForm.Config.bAutoAllow) 
			{
				buttonAllow.Text = String.Format("Allow [{0}]", m_iTimerCounter);
				buttonDeny.Text = "Deny";
			}
			else 
			{
				buttonAllow.Text = "Allow";
				buttonDeny.Text = String.Format("Deny [{0}]", m_iTimerCounter);
			}
		}

		private void timerFileAlert_Tick(object sender, System.EventArgs e)
		{
			m_iTimerCounter--;
			// Example: starting at 45, the 45th tick shows zero; the 46th makes it -1, stops the
			// timer and presses the default button.
			if (m_iTimerCounter < 0)			
			{
				timerFileAlert.Enabled=false;
				WinFortress myForm = (WinFortress)this.FormMain;
				if (myForm.Config.bAutoAllow)			
				{
					buttonAllow.PerformClick();
				}
				else
				{
					buttonDeny.PerformClick();
				}
			}
			UpdateButtons();
		}

		private void FileAlert_VisibleChanged(object sender, System.EventArgs e)
		{
			if (this.Visible)
			{	
				// Every showing starts with the cache and kill boxes cleared and a full countdown,
				// so choices from an earlier request never carry over.
				cbAddToCacheProgram.Checked = false;
				cbAddToCacheValue.Checked = false;
				cbKillReply.Checked = false;
				m_iTimerCounter = FileAlert.m_ciSecDelay;
				timerFileAlert.Enabled=true;
				UpdateButtons();				
				Activate();
			}
			else
			{
				// Hiding stops the countdown, so no automatic answer fires for a request already
				// answered.
				timerFileAlert.Enabled=false;
				// The kill happens only after the reply, at the moment the form hides, and only if
				// the user ticked the box during this showing.
				if(cbKillReply.Checked)
				{
					if(m_procID != null)
					{
						// Waits 100 ms before checking and killing the process.
						Thread.Sleep(100);
						try
						{
							if(!m_procID.m_process.HasExited) m_procID.m_process.Kill();
							// Waits up to one second for the process to end after the kill.
							if(!m_procID.m_process.HasExited) m_procID.m_process.WaitForExit(1000);
						}
						catch(InvalidOperationException)
						{
							// It ended meanwhile.
						}
						catch(Win32Exception ex)
						{
							// Other kill failures are shown to the user rather than rethrown.
							MessageBox.Show(ex.Message, "Kill process");
						}
					}		
				}
			}
		}

		public void InitLock(FileDriverManager.RECORD_FILE_WAIT fileWait, FileDriverManager.EN_FILE_FUNCTION funcType)
		{								
			// While a request is on screen, another call changes nothing, so the shown request
			// keeps its data.
			if (this.Visible) return;
			// A new request is answered only by a reply again, not by the system close.
			m_bToClose = false;
			m_recordWait = fileWait;
			m_funcType = funcType;
			WinFortress myForm = (WinFortress)this.FormMain;
			// If the requesting process cannot be found, the write is denied at once without
			// showing the form, and nothing is cached for it.
			if(!myForm.GetProcessByID(m_recordWait.iPID, out m_procID))
			{
				// Clearing the boxes makes SaveCacheChanges add nothing before the immediate
				// denial.
				cbAddToCacheProgram.Checked = false;
				cbAddToCacheValue.Checked = false;
				buttonDeny_Click(null, null);
				return;
			}
			// The program path also decides whether the web search buttons are enabled.
			TB_FilePath.Text = m_procID.m_stFilename;

			// A program file that is gone or unreadable leaves its details empty.
			try
			{
				FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(m_procID.m_stFilename);
				TB_FileVersion.Text = myFileVersionInfo.FileVersion;
				TB_Company.Text = myFileVersionInfo.CompanyName;
				TB_Copyright.Text = myFileVersionInfo.LegalCopyright;
			}
			catch (Exception)
			{
				TB_FileVersion.Text = TB_Company.Text = TB_Copyright.Text = string.Empty;
			}
			// The item shown is the path from the driver record, and it is what the item cache box
			// stores.
			TB_CreatePath.Text = m_recordWait.chFilePath;

			Icon icon;
			// The icon is shown centred in a 32x32 box; if none is returned, the previous picture
			// stays.
			if (myForm.GetIcon(m_procID.m_stFilename, Win32.SHGFI_ICON, out icon))
			{
				// The old bitmap is disposed only after the new one is in place, so the picture
				// box never holds a disposed image.
				Image imgOld = Pict_Process.Image;
				Pict_Process.Image = icon.ToBitmap();
				icon.Dispose();
				if (imgOld != null)
					imgOld.Dispose();
			}	
			UpdateSearchButtons();
		}

		private void But_Locate_Click(object sender, System.EventArgs e)
		{
			WinFortress myForm = (WinFortress)this.FormMain;
			// Passes the shown program path to the main form's Locate.
			myForm.Locate(TB_FilePath.Text);
		}

		public System.Windows.Forms.Form FormMain
		{
			get
			{
				return m_FormMain; 
			}
			set
			{
				m_FormMain = value; 
			}
		}

		private void UpdateSearchButtons()
		{
			// Example: an empty program path disables all five search buttons, and any text
			// enables them.
			bool enabled = TB_FilePath.Text.Length != 0;						
			buttonXP_Yandex.Enabled = enabled;				
			buttonXP_Google.Enabled = enabled;
			buttonXP_PCpitStop.Enabled = enabled;
			buttonXP_Yahoo.Enabled = enabled;				
			buttonXP_MSN.Enabled = enabled;		
		}

		private void buttonXP_Yandex_Click(object sender, System.EventArgs e)
		{
			WinFortress myForm = (WinFortress)this.FormMain;
			// Each search button sends the program path, with its own site value, to SearchOnWeb.
			myForm.SearchOnWeb(TB_FilePath.Text, WinFortress.SearchSite.Yandex);
		}

		private void buttonXP_Google_Click(object sender, System.EventArgs e)
		{
			WinFortress myForm = (WinFortress)this.FormMain;
			myForm.SearchOnWeb(TB_FilePath.Text, WinFortress.SearchSite.Google);
		}

		private void buttonXP_PCpitStop_Click(object sender, System.EventArgs e)
		{
			WinFortress myForm = (WinFortress)this.FormMain;
			myForm.SearchOnWeb(TB_FilePath.Text, WinFortress.SearchSite.PCPitStop);
		}

		private void buttonXP_Yahoo_Click(object sender, System.EventArgs e)
		{
			WinFortress myForm = (WinFortress)this.FormMain;
			myForm.SearchOnWeb(TB_FilePath.Text, WinFortress.SearchSite.Yahoo);
		}

		private void buttonXP_MSN_Click(object sender, System.EventArgs e)
		{
			WinFortress myForm = (WinFortress)this.FormMain;
			myForm.SearchOnWeb(TB_FilePath.Text, WinFortress.SearchSite.MSN);
		}

		protected override void WndProc(ref Message m)
		{		
			const int WM_CLOSE = 0x0010;
			// Close requests from the keyboard or the system are dropped unless CloseDialog set
			// the gate. With the control box also off, Allow and Deny are the way the form closes.
			if (m.Msg == WM_CLOSE)
			{
				if(!m_bToClose) return;
			}
			base.WndProc (ref m);
		}
	}
}
