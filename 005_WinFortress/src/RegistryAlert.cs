/*
 * Shows a topmost dialog that asks the user to allow or deny a registry write that the driver has
 * held, and sends the answer back through the main form's RegDriverManager.ClearLock. The owner
 * sets FormMain, calls InitLock with the waiting record and then shows the form. Showing it starts
 * a 45-second countdown that presses Allow or Deny by itself according to Config.bAutoAllow.
 * Either answer can also store the program path or key path in the registry cache and can kill the
 * requesting process once the form hides. Window closes are refused until an answer has been
 * given.
 */
using System;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.Win32;
using System.Threading;
using ObveVik;
using DriverManagement;
using WCLPro;

namespace WinFortress 
{
	using DriverManagement;
	using System.Reflection;

	/// <summary>
	/// Link demand: code that links directly to this class must come from an assembly signed with
	/// this strong-name public key.
	/// </summary>
	[System.Security.Permissions.StrongNameIdentityPermission(System.Security.Permissions.SecurityAction.LinkDemand,PublicKey="0024000004800000940000000602000000240000525341310004000001000100ab9bf8a87463c713705a83eec8a6f6f5eeac2578ced901c02a5458ecfc79b2fe18043caebb55ac9a722e8b20201cb098a399cd09037e939620dd058e0ccfee106dce1f616a9f3d7cbfb8f171495ac546cc9369cecfa1f47fb38b317ad42ad821aa7a086e1b9199cf4d26950c5612a7f1bcd36102c0baaac23ed5e7d19c70d3b9")] 
	public class RegistryAlert : System.Windows.Forms.Form
	{
		// seconds waiting for answer
		private const int m_ciSecDelay = 45;
		// containter
		private System.ComponentModel.IContainer components;
		// counter
		private int m_iTimerCounter;
		// GUI elements
		private WCLPro.TransparentLabel L_KeyValue;
		private WCLPro.TransparentTextBox TB_KeyValue;
		private WCLPro.TransparentLabel transparentLabel1;
		private System.Windows.Forms.ToolTip tTip;
		private WCLPro.ButtonXP buttonXP_Google;
		private WCLPro.ButtonXP buttonXP_PCpitStop;
		private WCLPro.ButtonXP buttonXP_Yahoo;
		private WCLPro.ButtonXP buttonXP_Yandex;
		private WCLPro.ButtonXP buttonXP_MSN;
		/// <summary>
		/// The two cache boxes and the kill box are cleared each time the form becomes visible, so
		/// choices never carry over from one request to the next.
		/// </summary>
		private WCLPro.TransparentCheckBox cbAddToCacheValue;
		private WCLPro.TransparentCheckBox cbAddToCacheProgram;
		private WCLPro.TransparentCheckBox cbKillReply;
	    // required data
		private WinFortress.CProcessID m_procID;
		// skin
		private WCLPro.TransparentPictureBox tpSkinFull;
		/// <summary>
		/// Set only by CloseDialog and cleared by InitLock; WndProc drops close messages while it
		/// is false.
		/// </summary>
		private bool m_bToClose;

		// GUI elements
		private WCLPro.ButtonXP buttonAllow;
		private WCLPro.ButtonXP buttonDeny;
		private WCLPro.TransparentLabel L_KeyPath;
		/// <summary>
		/// Holds a bitmap made in InitLock, which this form owns and disposes when the image is
		/// replaced or the form is disposed.
		/// </summary>
		private WCLPro.TransparentPictureBox Pict_Process;
		private WCLPro.TransparentTextBox TB_KeyPath;
		private WCLPro.TransparentTextBox TB_FilePath;
		private WCLPro.TransparentTextBox TB_Company;
		private WCLPro.TransparentTextBox TB_Copyright;
		private WCLPro.TransparentTextBox TB_FileVersion;
		private WCLPro.TransparentLabel L_Company;
		private WCLPro.TransparentLabel L_Copyright;
		private WCLPro.TransparentLabel L_FileVersion;
		private WCLPro.ButtonXP But_Locate;
		/// <summary>
		/// Ticks once a second (Interval 1000) and runs only while the form is visible.
		/// </summary>
		private System.Windows.Forms.Timer timerRegAlert;
		/// <summary>
		/// The driver's pending request; iPID, stRegKey and stRegValue are read from it in
		/// InitLock.
		/// </summary>
		private DriverManagement.RegDriverManager.RECORD_REG_WAIT m_recordWait;
		/// <summary>
		/// Passed back unchanged to ClearLock with the verdict, so it must stay the one stored by
		/// the latest InitLock.
		/// </summary>
		private DriverManagement.RegDriverManager.EN_REG_FUNCTION m_funcType;
		/// <summary>
		/// Must hold the main WinFortress form before Load or InitLock runs, because every handler
		/// casts it to that type.
		/// </summary>
		private System.Windows.Forms.Form m_FormMain;
 
		public RegistryAlert()
		{
			// 
			// required default constructor
			//
			InitializeComponent();
			// The skin picture box is created after InitializeComponent and is added to Controls
			// last; the Load handler then moves the text controls onto it so they draw over the
			// skin.
			InitSkinImages();
		}
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				// Skin images come from the main form in LoadSkin, so they are only detached here
				// and not disposed; the process icon bitmap belongs to this form and is disposed.
				UnLoadSkin();
				if (Pict_Process.Image != null)
				{
					Pict_Process.Image.Dispose();
				}
				if( components != null)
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
			this.buttonAllow = new WCLPro.ButtonXP();
			this.buttonDeny = new WCLPro.ButtonXP();
			this.L_KeyPath = new WCLPro.TransparentLabel();
			this.Pict_Process = new WCLPro.TransparentPictureBox();
			this.TB_KeyPath = new WCLPro.TransparentTextBox();
			this.TB_FilePath = new WCLPro.TransparentTextBox();
			this.TB_Company = new WCLPro.TransparentTextBox();
			this.TB_Copyright = new WCLPro.TransparentTextBox();
			this.TB_FileVersion = new WCLPro.TransparentTextBox();
			this.L_Company = new WCLPro.TransparentLabel();
			this.L_Copyright = new WCLPro.TransparentLabel();
			this.L_FileVersion = new WCLPro.TransparentLabel();
			this.But_Locate = new WCLPro.ButtonXP();
			this.timerRegAlert = new System.Windows.Forms.Timer(this.components);
			this.L_KeyValue = new WCLPro.TransparentLabel();
			this.TB_KeyValue = new WCLPro.TransparentTextBox();
			this.transparentLabel1 = new WCLPro.TransparentLabel();
			this.tTip = new System.Windows.Forms.ToolTip(this.components);
			this.cbAddToCacheValue = new WCLPro.TransparentCheckBox();
			this.cbAddToCacheProgram = new WCLPro.TransparentCheckBox();
			this.cbKillReply = new WCLPro.TransparentCheckBox();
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
			this.buttonAllow.Location = new System.Drawing.Point(328, 184);
			this.buttonAllow.Name = "buttonAllow";
			this.buttonAllow.Padding = 5;
			this.buttonAllow.Size = new System.Drawing.Size(75, 24);
			this.buttonAllow.TabIndex = 0;
			this.buttonAllow.Text = "Allow";
			this.tTip.SetToolTip(this.buttonAllow, "Allow Access");
			this.buttonAllow.Click += new System.EventHandler(this.buttonAllow_Click);
			// 
			// buttonDeny
			// 
			this.buttonDeny.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonDeny.Image = null;
			this.buttonDeny.Location = new System.Drawing.Point(408, 184);
			this.buttonDeny.Name = "buttonDeny";
			this.buttonDeny.Padding = 5;
			this.buttonDeny.Size = new System.Drawing.Size(75, 24);
			this.buttonDeny.TabIndex = 1;
			this.buttonDeny.Text = "Deny";
			this.tTip.SetToolTip(this.buttonDeny, "Deny Access");
			this.buttonDeny.Click += new System.EventHandler(this.buttonDeny_Click);
			// 
			// L_KeyPath
			// 
			this.L_KeyPath.BackColor = System.Drawing.Color.Transparent;
			this.L_KeyPath.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.L_KeyPath.ForeColor = System.Drawing.Color.Indigo;
			this.L_KeyPath.Location = new System.Drawing.Point(4, 56);
			this.L_KeyPath.Name = "L_KeyPath";
			this.L_KeyPath.Size = new System.Drawing.Size(72, 16);
			this.L_KeyPath.TabIndex = 3;
			this.L_KeyPath.Text = "Item:";
			this.L_KeyPath.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.L_KeyPath.TransparentBk = true;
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
			// TB_KeyPath
			// 
			this.TB_KeyPath.BackAlpha = 10;
			this.TB_KeyPath.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_KeyPath.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_KeyPath.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_KeyPath.Location = new System.Drawing.Point(88, 56);
			this.TB_KeyPath.Name = "TB_KeyPath";
			this.TB_KeyPath.ReadOnly = true;
			this.TB_KeyPath.Size = new System.Drawing.Size(392, 14);
			this.TB_KeyPath.TabIndex = 4;
			this.TB_KeyPath.Text = "";
			// 
			// TB_FilePath
			// 
			this.TB_FilePath.BackAlpha = 10;
			this.TB_FilePath.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_FilePath.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_FilePath.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_FilePath.Location = new System.Drawing.Point(88, 97);
			this.TB_FilePath.Name = "TB_FilePath";
			this.TB_FilePath.ReadOnly = true;
			this.TB_FilePath.Size = new System.Drawing.Size(392, 14);
			this.TB_FilePath.TabIndex = 8;
			this.TB_FilePath.Text = "";
			// 
			// TB_Company
			// 
			this.TB_Company.BackAlpha = 10;
			this.TB_Company.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_Company.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_Company.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_Company.Location = new System.Drawing.Point(88, 140);
			this.TB_Company.Name = "TB_Company";
			this.TB_Company.ReadOnly = true;
			this.TB_Company.Size = new System.Drawing.Size(232, 14);
			this.TB_Company.TabIndex = 12;
			this.TB_Company.Text = "";
			// 
			// TB_Copyright
			// 
			this.TB_Copyright.BackAlpha = 10;
			this.TB_Copyright.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_Copyright.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_Copyright.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_Copyright.Location = new System.Drawing.Point(88, 160);
			this.TB_Copyright.Name = "TB_Copyright";
			this.TB_Copyright.ReadOnly = true;
			this.TB_Copyright.Size = new System.Drawing.Size(232, 14);
			this.TB_Copyright.TabIndex = 14;
			this.TB_Copyright.Text = "";
			// 
			// TB_FileVersion
			// 
			this.TB_FileVersion.BackAlpha = 10;
			this.TB_FileVersion.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_FileVersion.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_FileVersion.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_FileVersion.Location = new System.Drawing.Point(88, 120);
			this.TB_FileVersion.Name = "TB_FileVersion";
			this.TB_FileVersion.ReadOnly = true;
			this.TB_FileVersion.Size = new System.Drawing.Size(232, 14);
			this.TB_FileVersion.TabIndex = 10;
			this.TB_FileVersion.Text = "";
			// 
			// L_Company
			// 
			this.L_Company.BackColor = System.Drawing.Color.Transparent;
			this.L_Company.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.L_Company.ForeColor = System.Drawing.Color.Black;
			this.L_Company.Location = new System.Drawing.Point(4, 140);
			this.L_Company.Name = "L_Company";
			this.L_Company.Size = new System.Drawing.Size(72, 16);
			this.L_Company.TabIndex = 11;
			this.L_Company.Text = "Company:";
			this.L_Company.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.L_Company.TransparentBk = true;
			// 
			// L_Copyright
			// 
			this.L_Copyright.BackColor = System.Drawing.Color.Transparent;
			this.L_Copyright.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.L_Copyright.ForeColor = System.Drawing.Color.Black;
			this.L_Copyright.Location = new System.Drawing.Point(4, 160);
			this.L_Copyright.Name = "L_Copyright";
			this.L_Copyright.Size = new System.Drawing.Size(72, 14);
			this.L_Copyright.TabIndex = 13;
			this.L_Copyright.Text = "Copyright:";
			this.L_Copyright.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.L_Copyright.TransparentBk = true;
			// 
			// L_FileVersion
			// 
			this.L_FileVersion.BackColor = System.Drawing.Color.Transparent;
			this.L_FileVersion.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.L_FileVersion.ForeColor = System.Drawing.Color.Black;
			this.L_FileVersion.Location = new System.Drawing.Point(0, 120);
			this.L_FileVersion.Name = "L_FileVersion";
			this.L_FileVersion.Size = new System.Drawing.Size(76, 16);
			this.L_FileVersion.TabIndex = 9;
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
			this.But_Locate.Location = new System.Drawing.Point(8, 93);
			this.But_Locate.Name = "But_Locate";
			this.But_Locate.Padding = 5;
			this.But_Locate.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.But_Locate.Size = new System.Drawing.Size(68, 21);
			this.But_Locate.TabIndex = 7;
			this.But_Locate.Text = "Program:";
			this.But_Locate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.tTip.SetToolTip(this.But_Locate, "Open program folder");
			this.But_Locate.Click += new System.EventHandler(this.But_Locate_Click);
			// 
			// timerRegAlert
			// 
			this.timerRegAlert.Interval = 1000;
			this.timerRegAlert.Tick += new System.EventHandler(this.timerRegAlert_Tick);
			// 
			// L_KeyValue
			// 
			this.L_KeyValue.BackColor = System.Drawing.Color.Transparent;
			this.L_KeyValue.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.L_KeyValue.ForeColor = System.Drawing.Color.Indigo;
			this.L_KeyValue.Location = new System.Drawing.Point(4, 76);
			this.L_KeyValue.Name = "L_KeyValue";
			this.L_KeyValue.Size = new System.Drawing.Size(72, 16);
			this.L_KeyValue.TabIndex = 5;
			this.L_KeyValue.Text = "Value:";
			this.L_KeyValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.L_KeyValue.TransparentBk = true;
			// 
			// TB_KeyValue
			// 
			this.TB_KeyValue.BackAlpha = 10;
			this.TB_KeyValue.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.TB_KeyValue.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TB_KeyValue.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TB_KeyValue.Location = new System.Drawing.Point(88, 76);
			this.TB_KeyValue.Name = "TB_KeyValue";
			this.TB_KeyValue.ReadOnly = true;
			this.TB_KeyValue.Size = new System.Drawing.Size(392, 14);
			this.TB_KeyValue.TabIndex = 6;
			this.TB_KeyValue.Text = "";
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
			this.cbAddToCacheValue.Location = new System.Drawing.Point(340, 120);
			this.cbAddToCacheValue.Name = "cbAddToCacheValue";
			this.cbAddToCacheValue.Size = new System.Drawing.Size(140, 16);
			this.cbAddToCacheValue.TabIndex = 20;
			this.cbAddToCacheValue.Text = "Add item to cache";
			this.cbAddToCacheValue.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.tTip.SetToolTip(this.cbAddToCacheValue, "Allow to reply from the cache (silently)");
			// 
			// cbAddToCacheProgram
			// 
			this.cbAddToCacheProgram.Location = new System.Drawing.Point(340, 140);
			this.cbAddToCacheProgram.Name = "cbAddToCacheProgram";
			this.cbAddToCacheProgram.Size = new System.Drawing.Size(140, 16);
			this.cbAddToCacheProgram.TabIndex = 21;
			this.cbAddToCacheProgram.Text = "Add program to cache";
			this.cbAddToCacheProgram.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.tTip.SetToolTip(this.cbAddToCacheProgram, "Allow to reply from the cache (silently)");
			// 
			// cbKillReply
			// 
			this.cbKillReply.Location = new System.Drawing.Point(340, 160);
			this.cbKillReply.Name = "cbKillReply";
			this.cbKillReply.Size = new System.Drawing.Size(140, 16);
			this.cbKillReply.TabIndex = 22;
			this.cbKillReply.Text = "Kill after reply";
			this.cbKillReply.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.tTip.SetToolTip(this.cbKillReply, "Kill process after reply");
			// 
			// buttonXP_Google
			// 
			this.buttonXP_Google.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_Google.Image = null;
			this.buttonXP_Google.Location = new System.Drawing.Point(120, 184);
			this.buttonXP_Google.Name = "buttonXP_Google";
			this.buttonXP_Google.Padding = 5;
			this.buttonXP_Google.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_Google.TabIndex = 16;
			this.tTip.SetToolTip(this.buttonXP_Google, "Detect on Google");
			this.buttonXP_Google.Click += new System.EventHandler(this.buttonXP_Google_Click);
			// 
			// buttonXP_PCpitStop
			// 
			this.buttonXP_PCpitStop.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_PCpitStop.Image = null;
			this.buttonXP_PCpitStop.Location = new System.Drawing.Point(152, 184);
			this.buttonXP_PCpitStop.Name = "buttonXP_PCpitStop";
			this.buttonXP_PCpitStop.Padding = 5;
			this.buttonXP_PCpitStop.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_PCpitStop.TabIndex = 17;
			this.tTip.SetToolTip(this.buttonXP_PCpitStop, "Detect on PCpitStop");
			this.buttonXP_PCpitStop.Click += new System.EventHandler(this.buttonXP_PCpitStop_Click);
			// 
			// buttonXP_Yahoo
			// 
			this.buttonXP_Yahoo.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_Yahoo.Image = null;
			this.buttonXP_Yahoo.Location = new System.Drawing.Point(184, 184);
			this.buttonXP_Yahoo.Name = "buttonXP_Yahoo";
			this.buttonXP_Yahoo.Padding = 5;
			this.buttonXP_Yahoo.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_Yahoo.TabIndex = 18;
			this.tTip.SetToolTip(this.buttonXP_Yahoo, "Detect on Yahoo!");
			this.buttonXP_Yahoo.Click += new System.EventHandler(this.buttonXP_Yahoo_Click);
			// 
			// buttonXP_Yandex
			// 
			this.buttonXP_Yandex.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_Yandex.Image = null;
			this.buttonXP_Yandex.Location = new System.Drawing.Point(88, 184);
			this.buttonXP_Yandex.Name = "buttonXP_Yandex";
			this.buttonXP_Yandex.Padding = 5;
			this.buttonXP_Yandex.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_Yandex.TabIndex = 15;
			this.tTip.SetToolTip(this.buttonXP_Yandex, "Detect on Yandex");
			this.buttonXP_Yandex.Click += new System.EventHandler(this.buttonXP_Yandex_Click);
			// 
			// buttonXP_MSN
			// 
			this.buttonXP_MSN.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_MSN.Image = null;
			this.buttonXP_MSN.Location = new System.Drawing.Point(216, 184);
			this.buttonXP_MSN.Name = "buttonXP_MSN";
			this.buttonXP_MSN.Padding = 5;
			this.buttonXP_MSN.Size = new System.Drawing.Size(24, 24);
			this.buttonXP_MSN.TabIndex = 19;
			this.tTip.SetToolTip(this.buttonXP_MSN, "Detect on MSN");
			this.buttonXP_MSN.Click += new System.EventHandler(this.buttonXP_MSN_Click);
			// 
			// RegistryAlert
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(490, 216);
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
			this.Controls.Add(this.L_KeyValue);
			this.Controls.Add(this.TB_KeyValue);
			this.Controls.Add(this.TB_KeyPath);
			this.Controls.Add(this.TB_FilePath);
			this.Controls.Add(this.TB_Company);
			this.Controls.Add(this.TB_Copyright);
			this.Controls.Add(this.TB_FileVersion);
			this.Controls.Add(this.L_KeyPath);
			this.Controls.Add(this.Pict_Process);
			this.Controls.Add(this.L_Company);
			this.Controls.Add(this.L_Copyright);
			this.Controls.Add(this.L_FileVersion);
			this.Controls.Add(this.But_Locate);
			this.Controls.Add(this.buttonAllow);
			this.Controls.Add(this.buttonDeny);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RegistryAlert";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Registry Alert";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.RegistryAlert_Load);
			this.VisibleChanged += new System.EventHandler(this.RegistryAlert_VisibleChanged);
			this.ResumeLayout(false);

		}
		#endregion

		private void InitSkinImages() 
		{
			// Only the full-size skin picture box is built here; its image is assigned later by
			// LoadSkin.
			this.SuspendLayout();

			this.tpSkinFull = new WCLPro.TransparentPictureBox();
			this.tpSkinFull.BackColor = System.Drawing.Color.Transparent;
			this.tpSkinFull.Location = new System.Drawing.Point(0, 0);
			this.tpSkinFull.Name = "tpSkinFull";
			this.tpSkinFull.Size = new System.Drawing.Size(492, 216);
			this.tpSkinFull.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.tpSkinFull.TabIndex = 35;
			this.tpSkinFull.TabStop = false;
			this.Controls.Add(this.tpSkinFull);
			this.ResumeLayout();
		}
		private void UnLoadSkin() 
		{
			this.BackgroundImage = null;
			this.tpSkinFull.Image = null;
		}

		/// <summary>
		/// Replaces the skin with the main form's alert image and background and colours every
		/// button. iColButtonBk is read as a packed ARGB value, so its top byte is the alpha and a
		/// value of zero there gives a fully transparent colour.
		/// </summary>
		public void LoadSkin(WinFortress WF_form) 
		{
			UnLoadSkin();
			this.tpSkinFull.Image = WF_form.AlertImage;
			this.BackgroundImage = WF_form.BackgroundImage;
			// buttons color
			System.Drawing.Color col = System.Drawing.Color.FromArgb((int)WF_form.SkinConfig.iColButtonBk);
			But_Locate.BackColor = col;
			buttonXP_Yandex.BackColor = col;
			buttonXP_Google.BackColor = col;
			buttonXP_PCpitStop.BackColor = col;
			buttonXP_Yahoo.BackColor = col;
			buttonXP_MSN.BackColor = col;
			buttonAllow.BackColor = col;
			buttonDeny.BackColor = col;
		}

		#region GUI event handling 
		private void RegistryAlert_Load(object sender, System.EventArgs e)
		{
			// Labels, text boxes, the icon and the check boxes get the skin picture as their
			// parent so their transparent backgrounds show the skin; the buttons stay on the form
			// itself.
			this.transparentLabel1.Parent = this.tpSkinFull;
			this.L_KeyPath.Parent = this.tpSkinFull;
			this.TB_KeyPath.Parent = this.tpSkinFull;
			this.L_KeyValue.Parent = this.tpSkinFull;
			this.TB_KeyValue.Parent = this.tpSkinFull;
			this.L_FileVersion.Parent = this.tpSkinFull;
			this.L_Company.Parent = this.tpSkinFull;
			this.L_Copyright.Parent = this.tpSkinFull;
			this.TB_Copyright.Parent = this.tpSkinFull;
			this.Pict_Process.Parent = this.tpSkinFull;
			this.TB_FileVersion.Parent = this.tpSkinFull;
			this.TB_Company.Parent = this.tpSkinFull;
			this.TB_FilePath.Parent = this.tpSkinFull;
			this.Pict_Process.Parent = this.tpSkinFull;

			this.cbAddToCacheValue.Parent = this.tpSkinFull;
			this.cbAddToCacheProgram.Parent = this.tpSkinFull;
			this.cbKillReply.Parent = this.tpSkinFull;
			
			Assembly myAssembly = this.GetType().Assembly;

			WinFortress pWinFortress;
			pWinFortress = (WinFortress)FormMain;
			Icon = pWinFortress.Icon;
			System.IO.Stream myStream;
			// Each search button's icon is read from an embedded resource by its full manifest
			// name; renaming a resource without changing its string here breaks loading.
			myStream = myAssembly.GetManifestResourceStream("WinFortress.images.icons.yandex.png");
			buttonXP_Yandex.ImageNormal = System.Drawing.Image.FromStream(myStream);
			myStream = myAssembly.GetManifestResourceStream("WinFortress.images.icons.google.png");
			buttonXP_Google.ImageNormal = System.Drawing.Image.FromStream(myStream);
			myStream = myAssembly.GetManifestResourceStream("WinFortress.images.icons.pspitstop.png");
			buttonXP_PCpitStop.ImageNormal = System.Drawing.Image.FromStream(myStream);
			myStream = myAssembly.GetManifestResourceStream("WinFortress.images.icons.yahoo.png");
			buttonXP_Yahoo.ImageNormal = System.Drawing.Image.FromStream(myStream);
			myStream = myAssembly.GetManifestResourceStream("WinFortress.images.icons.msn.png");
			buttonXP_MSN.ImageNormal = System.Drawing.Image.FromStream(myStream);
			LoadSkin(pWinFortress);
		}

		/// <summary>
		/// Setting the flag before Close is required, otherwise WndProc would drop the close
		/// message.
		/// </summary>
		private void CloseDialog() 
		{
			m_bToClose = true;
			this.Close();
		}

		private void buttonDeny_Click(object sender, System.EventArgs e)
		{
			WinFortress pWinFortress;
			pWinFortress = (WinFortress)FormMain;
			// The cache is written before the lock is cleared. The Allow handler follows the same
			// order with the opposite verdict.
			SaveCacheChanges(false);
			pWinFortress.m_FrameRegistry.RegDriverMan.ClearLock(m_funcType, DriverManagement.RegDriverManager.EN_REG_ACCESS.RA_DENY);
			CloseDialog();
		}

		private void buttonAllow_Click(object sender, System.EventArgs e)
		{
			WinFortress pWinFortress;
			pWinFortress = (WinFortress)FormMain;
			SaveCacheChanges(true);
			pWinFortress.m_FrameRegistry.RegDriverMan.ClearLock(m_funcType, DriverManagement.RegDriverManager.EN_REG_ACCESS.RA_ALLOW);
			CloseDialog();
		}

		/// <summary>
		/// Adds the program path and/or the key path to the cache with the given verdict, then
		/// saves once, and only if at least one box was checked.
		/// </summary>
		private void SaveCacheChanges(bool bAllowPressed)
		{
			WinFortress pWinFortress;
			pWinFortress = (WinFortress)FormMain;
			bool bCacheChanged = false;
			if (cbAddToCacheProgram.Checked) 
			{
				pWinFortress.m_FrameRegistry.Cache.AddProgram(this.TB_FilePath.Text, bAllowPressed);
				bCacheChanged = true;
			}
			if (cbAddToCacheValue.Checked) 
			{
				pWinFortress.m_FrameRegistry.Cache.AddValue(this.TB_KeyPath.Text, bAllowPressed);
				bCacheChanged = true;
			}
			if (bCacheChanged) 
			{
				pWinFortress.m_FrameRegistry.Cache.Save();
			}
		}

		/// <summary>
		/// The countdown is shown on whichever button the timeout will press, for example "Deny
		/// [45]" when bAutoAllow is false.
		/// </summary>
		private void UpdateButtons() 
		{
			WinFortress pWinFortress;
			pWinFortress = (WinFortress)FormMain;
			if (pWinFortress.Config.bAutoAllow) 
			{
				this.buttonAllow.Text = String.Format("Allow [{0}]", m_iTimerCounter);
				this.buttonDeny.Text = "Deny";
			} 
			else 
			{
				this.buttonAllow.Text = "Allow";
				this.buttonDeny.Text = String.Format("Deny [{0}]", m_iTimerCounter);
			}

		}
		/// <summary>
		/// The counter starts at 45 and the first tick makes it 44. The button is pressed on the
		/// tick that takes it from 0 to -1, about 46 seconds after the form appears.
		/// </summary>
		private void timerRegAlert_Tick(object sender, System.EventArgs e)
		{
			m_iTimerCounter--;
			if (m_iTimerCounter < 0) 
			{
				// The timer is stopped before the click so the press cannot fire again on a later
				// tick.
				this.timerRegAlert.Enabled = false;
				WinFortress pWinFortress;
				pWinFortress = (WinFortress)FormMain;
				if (pWinFortress.Config.bAutoAllow) 
				{
					this.buttonAllow.PerformClick();
				} 
				else 
				{
					this.buttonDeny.PerformClick();
				}
			}
			UpdateButtons();
		}

		/// <summary>
		/// Each showing resets the dialog and restarts the countdown. Each hiding stops the timer
		/// and, if asked, kills the requesting process.
		/// </summary>
		private void RegistryAlert_VisibleChanged(object sender, System.EventArgs e)
		{
			if (this.Visible) 
			{ // VISIBLE
				// init GUI
				this.cbAddToCacheValue.Checked = false;
				this.cbAddToCacheProgram.Checked = false;
				this.cbKillReply.Checked = false;
				m_iTimerCounter = m_ciSecDelay;
				this.timerRegAlert.Enabled = true;
				UpdateButtons();
				this.Activate();

			} 
			else 
			{ // INVISIBLE
				// disable timer
				this.timerRegAlert.Enabled = false;
				// kill on reply if neccessary
				if (cbKillReply.Checked && m_procID != null) 
				{
					// After a short pause the process is killed if it is still running, and then
					// waited on for up to one second. InvalidOperationException, which is raised
					// when the process has already exited, is ignored, while Win32Exception errors
					// are shown to the user.
					Thread.Sleep(100);
					try
					{
						if (!m_procID.m_process.HasExited) 
						{
							m_procID.m_process.Kill();
						}
						if (!m_procID.m_process.HasExited) 
						{
							m_procID.m_process.WaitForExit(1000);
						}
					}
					catch (InvalidOperationException)
					{
						// It ended meanwhile.
					}
					catch (Win32Exception ex)
					{
						MessageBox.Show(ex.Message, "Kill process");
					}
				}
			}
		}

		/// <summary>
		/// Loads one pending request into the form. A call made while the form is visible is
		/// ignored, so the request already on screen keeps its record.
		/// </summary>
		public void InitLock(RegDriverManager.RECORD_REG_WAIT RegWait, RegDriverManager.EN_REG_FUNCTION funcType) 
		{
			if (this.Visible) return;
			// A new request is answered only by a reply again, not by the system close.
			m_bToClose = false;
			m_recordWait = RegWait;
			m_funcType = funcType;
			WinFortress pWinFortress;
			pWinFortress = (WinFortress)FormMain;
			// Find process by given ID
			if (!pWinFortress.GetProcessByID(m_recordWait.iPID, out m_procID)) 
			{
				// The default answer is given without the form, and nothing is cached for it.
				this.cbAddToCacheProgram.Checked = false;
				this.cbAddToCacheValue.Checked = false;
				if (pWinFortress.Config.bAutoAllow) 
				{
					this.buttonAllow_Click(null, null);
				} 
				else 
				{
					this.buttonDeny_Click(null, null);
				}
				return;

			}
			// init GUI elements

			this.TB_FilePath.Text = m_procID.m_stFilename;
			// The version details come from the executable on disk, so the same path also drives
			// the web search buttons and Locate. A file that is gone or unreadable leaves its
			// details empty.
			try
			{
				FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(m_procID.m_stFilename);
				this.TB_FileVersion.Text = myFileVersionInfo.FileVersion;
				this.TB_Company.Text = myFileVersionInfo.CompanyName;
				this.TB_Copyright.Text = myFileVersionInfo.LegalCopyright;
			}
			catch (Exception)
			{
				this.TB_FileVersion.Text = this.TB_Company.Text = this.TB_Copyright.Text = string.Empty;
			}
			this.TB_KeyPath.Text = m_recordWait.stRegKey;
			this.TB_KeyValue.Text = m_recordWait.stRegValue;

			Icon pReceivedIcon;
			// The icon is copied into a bitmap, then the icon and the previous image are disposed,
			// so only one process image is held at a time.
			if (pWinFortress.GetIcon(m_procID.m_stFilename, Win32.SHGFI_ICON, out pReceivedIcon)) 
			{
				Image imgOld = this.Pict_Process.Image;
				this.Pict_Process.Image = pReceivedIcon.ToBitmap();
				pReceivedIcon.Dispose();
				if (imgOld != null)
				{
					imgOld.Dispose();
				}
			}

			// Must run after TB_FilePath is set, because the search buttons are enabled from its
			// text.
			UpdateSearchButtons();
		}

		private void But_Locate_Click(object sender, System.EventArgs e)
		{
			WinFortress pWinFortress;
			pWinFortress = (WinFortress)FormMain;
			pWinFortress.Locate(this.TB_FilePath.Text);
		}
		#endregion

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
		
		/// <summary>
		/// Search is possible only with a program path, so an empty path disables all five buttons.
		/// </summary>
		private void UpdateSearchButtons() 
		{
			bool bAbleToResolve = this.TB_FilePath.Text.Length != 0;
			buttonXP_Yandex.Enabled = bAbleToResolve;
			buttonXP_Google.Enabled = bAbleToResolve;
			buttonXP_PCpitStop.Enabled = bAbleToResolve;
			buttonXP_Yahoo.Enabled = bAbleToResolve;
			buttonXP_MSN.Enabled = bAbleToResolve;
		}
		
		private void buttonXP_Yandex_Click(object sender, System.EventArgs e)
		{
			WinFortress pWinFortress;
			pWinFortress = (WinFortress)FormMain;
			pWinFortress.SearchOnWeb(this.TB_FilePath.Text, WinFortress.SearchSite.Yandex);
		}

		private void buttonXP_Google_Click(object sender, System.EventArgs e)
		{
			WinFortress pWinFortress;
			pWinFortress = (WinFortress)FormMain;
			pWinFortress.SearchOnWeb(this.TB_FilePath.Text, WinFortress.SearchSite.Google);
		}

		private void buttonXP_PCpitStop_Click(object sender, System.EventArgs e)
		{
			WinFortress pWinFortress;
			pWinFortress = (WinFortress)FormMain;
			pWinFortress.SearchOnWeb(this.TB_FilePath.Text, WinFortress.SearchSite.PCPitStop);
		}

		private void buttonXP_Yahoo_Click(object sender, System.EventArgs e)
		{
			WinFortress pWinFortress;
			pWinFortress = (WinFortress)FormMain;
			pWinFortress.SearchOnWeb(this.TB_FilePath.Text, WinFortress.SearchSite.Yahoo);
		}

		private void buttonXP_MSN_Click(object sender, System.EventArgs e)
		{
			WinFortress pWinFortress;
			pWinFortress = (WinFortress)FormMain;
			pWinFortress.SearchOnWeb(this.TB_FilePath.Text, WinFortress.SearchSite.MSN);
		}

		protected override void WndProc(ref Message m)
		{
			// ignore close
			if (m.Msg == 0x0010 && !m_bToClose) return;

			base.WndProc(ref m);
		}

	}
}
