/*
 * Drives a registry-hook driver and shows what it reports. InitRegFilter writes default filter
 * files, loads and hooks the driver, pushes the combined filter and starts a timer. Each timer
 * tick settles at most one held request, using prison rules, the filter list or the cache, or
 * opens an alert dialog on a worker thread. It then drains the driver's activity records into the
 * list view, the HTML log and the counters. Nearly every method casts ParentForm to WinFortress,
 * so Init and the event handlers rely on the control sitting inside that form.
 */
using WCLPro;
using DriverManagement;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace WinFortress
{
	/// <summary>
	/// Summary description for FrameRegistry.
	/// </summary>
	public class FrameRegistry : WCLPro.TransparentFrame
	{	
		/// <summary>
		/// RegistryItemsManager is given these bare names, but the existence checks in
		/// InitRegFilter spell out the startup and associations names again as literals, so
		/// renaming one means changing both places.
		/// </summary>
		const string m_cstRegistryFilterFileStartup			= "RegStartupFilter.dat";
		const string m_cstRegistryFilterFileAssociations		= "RegAssociationsFilter.dat";
		const string m_cstRegistryFilterFileCustom			= "RegCustomFilter.dat";
		#region Components
		/// <summary> Required designer variable. </summary>
		private System.ComponentModel.IContainer components;
		private WCLPro.ButtonXP buttonXP_LogView;
		private WCLPro.ButtonXP buttonXP_LogClear;
		private WCLPro.ButtonXP buttonXP_CachView;
		private System.Windows.Forms.ColumnHeader colTime;
		private WCLPro.TransparentCheckBox cbLogToFile;
		/// <summary>
		/// Each activity record read from the driver adds one here, including records whose process
		/// could not be resolved.
		/// </summary>
		private uint				m_iRegProcessed				= 0;
		/// <summary>
		/// Raised by OnAsked each time the driver manager fires OnAskedEvent.
		/// </summary>
		private uint				m_iRegAsked					= 0;
		/// <summary>
		/// Counts batches, not records: each ReadRegLog call that got at least one record adds one.
		/// UpdateHistoryMonitor plots the count and resets it.
		/// </summary>
		private uint				m_iRegMonitorItemsCount		= 0;
		/// <summary>
		/// Counts RA_DENY records, checked before the process lookup, so denials from vanished
		/// processes still count.
		/// </summary>
		private uint				m_iRegBlocked				= 0;
		/// <summary>
		/// InitLogFile runs while cbLogToFile still holds its designer value, which is checked, so
		/// this object exists from construction on.
		/// </summary>
		private LogFile				m_logFile;
		private System.Windows.Forms.ColumnHeader colAccess;
		private WCLPro.TransparentLabel transparentLabel6;
		private TransparentCheckBox tcbStartupEntries;
		private WCLPro.ButtonXP buttonXPStartupEntries;
		private TransparentCheckBox tcbAssociationsEntries;
		private TransparentCheckBox tcbCustomEntries;
		private WCLPro.ButtonXP buttonXPAssociations;
		private WCLPro.ButtonXP buttonXPCustomEntries;
		/// <summary>
		/// Remembered verdicts per program file and per registry key, consulted before an alert is
		/// shown.
		/// </summary>
		private CacheContainer					m_cache;
		private WCLPro.LogMonitor logMonitor;
		/// <summary>
		/// The combined filter strings sent to the driver and prefix-matched in CheckFromPrison.
		/// GetAllItemsForFilter reuses and refills this one list instead of replacing it.
		/// </summary>
		private System.Collections.ArrayList	m_arrListFilterFull;
		private WCLPro.TransparentGroupBoxXP transparentGroupBoxXP1;
		private WCLPro.TransparentGroupBoxXP transparentGroupBoxXP2;
		private TransparentLabel tlDetected;
		private TransparentLabel tlAsked;
		private TransparentLabel tlBlocked;
		private TransparentLabel tlBlockedRes;
		private TransparentLabel tlAskedRes;
		private TransparentLabel tlDetectedRes;
		private WCLPro.ButtonXP buttonXP_StatClear;
		/// <summary>
		/// While this thread is alive, RegistryHook_Check leaves held requests alone and only reads
		/// the log.
		/// </summary>
		private System.Threading.Thread			m_threadAlert = null;
		/// <summary>
		/// Hand-off from ShowAlert to ShowAlert_Thread, together with m_recWait.
		/// </summary>
		private DriverManagement.RegDriverManager.EN_REG_FUNCTION	m_regFunc;
		private DriverManagement.RegDriverManager.RECORD_REG_WAIT	m_recWait;
		private WCLPro.ListViewPro listViewRegistry;
		private System.Windows.Forms.ColumnHeader colName;
		private System.Windows.Forms.ColumnHeader colKey;
		/// <summary>
		/// SynchronizingObject is this control, so Elapsed runs on the UI thread. The timer is
		/// enabled at the end of InitRegFilter.
		/// </summary>
		private System.Timers.Timer timerRegistryHook;
		private DriverManagement.DriverBase	m_drvReg			= null;
		private RegDriverManager		m_drvManagerReg		= null;
		private System.Windows.Forms.ToolTip toolTips;
		#endregion //Components
		#region Standard Functions
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					// The timer stops first so that no tick polls the driver while it is being
					// unhooked and unloaded.
					timerRegistryHook.Enabled = false;
					if (listViewRegistry != null)
					{
						// Detaches the image list set in FrameRegistry_Load, which belongs to
						// WinFortress rather than to this list view.
						Win32.SendMessage(listViewRegistry.Handle, Win32.LVM_SETIMAGELIST, Win32.LVSIL_SMALL, IntPtr.Zero);
					}

					// Any open alert thread is ended before UnloadDriver answers and removes the
					// pending requests.
					GenericSupport.KillThread(ref m_threadAlert);
					UnloadDriver();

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
			this.listViewRegistry = new WCLPro.ListViewPro();
			this.colName = new System.Windows.Forms.ColumnHeader();
			this.colTime = new System.Windows.Forms.ColumnHeader();
			this.colAccess = new System.Windows.Forms.ColumnHeader();
			this.colKey = new System.Windows.Forms.ColumnHeader();
			this.timerRegistryHook = new System.Timers.Timer();
			this.toolTips = new System.Windows.Forms.ToolTip(this.components);
			this.buttonXP_LogView = new WCLPro.ButtonXP();
			this.buttonXP_LogClear = new WCLPro.ButtonXP();
			this.buttonXP_CachView = new WCLPro.ButtonXP();
			this.tcbStartupEntries = new WCLPro.TransparentCheckBox();
			this.tcbAssociationsEntries = new WCLPro.TransparentCheckBox();
			this.tcbCustomEntries = new WCLPro.TransparentCheckBox();
			this.logMonitor = new WCLPro.LogMonitor();
			this.buttonXPStartupEntries = new WCLPro.ButtonXP();
			this.buttonXPAssociations = new WCLPro.ButtonXP();
			this.buttonXPCustomEntries = new WCLPro.ButtonXP();
			this.buttonXP_StatClear = new WCLPro.ButtonXP();
			this.cbLogToFile = new WCLPro.TransparentCheckBox();
			this.transparentLabel6 = new WCLPro.TransparentLabel();
			this.transparentGroupBoxXP1 = new WCLPro.TransparentGroupBoxXP();
			this.transparentGroupBoxXP2 = new WCLPro.TransparentGroupBoxXP();
			this.tlDetected = new WCLPro.TransparentLabel();
			this.tlAsked = new WCLPro.TransparentLabel();
			this.tlBlocked = new WCLPro.TransparentLabel();
			this.tlBlockedRes = new WCLPro.TransparentLabel();
			this.tlAskedRes = new WCLPro.TransparentLabel();
			this.tlDetectedRes = new WCLPro.TransparentLabel();
			((System.ComponentModel.ISupportInitialize)(this.timerRegistryHook)).BeginInit();
			this.SuspendLayout();
			// 
			// listViewRegistry
			// 
			this.listViewRegistry.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listViewRegistry.BackColor = System.Drawing.Color.DarkSlateGray;
			this.listViewRegistry.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																								this.colName,
																								this.colTime,
																								this.colAccess,
																								this.colKey});
			this.listViewRegistry.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.listViewRegistry.ForeColor = System.Drawing.Color.White;
			this.listViewRegistry.FullRowSelect = true;
			this.listViewRegistry.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewRegistry.Location = new System.Drawing.Point(8, 240);
			this.listViewRegistry.MultiSelect = false;
			this.listViewRegistry.Name = "listViewRegistry";
			this.listViewRegistry.Size = new System.Drawing.Size(484, 124);
			this.listViewRegistry.TabIndex = 7;
			this.toolTips.SetToolTip(this.listViewRegistry, "Log Window (All registry activity detected)");
			this.listViewRegistry.UseCompatibleStateImageBehavior = false;
			this.listViewRegistry.View = System.Windows.Forms.View.Details;
			this.listViewRegistry.DoubleClick += new System.EventHandler(this.listViewRegistry_DoubleClick);
			this.listViewRegistry.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listViewRegistry_MouseUp);
			// 
			// colName
			// 
			this.colName.Text = "Program";
			this.colName.Width = 100;
			// 
			// colTime
			// 
			this.colTime.Text = "Time";
			this.colTime.Width = 50;
			// 
			// colAccess
			// 
			this.colAccess.Text = "Access";
			this.colAccess.Width = 50;
			// 
			// colKey
			// 
			this.colKey.Text = "Key changed";
			this.colKey.Width = 200;
			// 
			// timerRegistryHook
			// 
			this.timerRegistryHook.SynchronizingObject = this;
			this.timerRegistryHook.Elapsed += new System.Timers.ElapsedEventHandler(this.timerRegistryHook_Elapsed);
			// 
			// buttonXP_LogView
			// 
			this.buttonXP_LogView.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonXP_LogView.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_LogView.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.buttonXP_LogView.Image = null;
			this.buttonXP_LogView.Location = new System.Drawing.Point(447, 370);
			this.buttonXP_LogView.Name = "buttonXP_LogView";
			this.buttonXP_LogView.Size = new System.Drawing.Size(20, 20);
			this.buttonXP_LogView.TabIndex = 13;
			this.toolTips.SetToolTip(this.buttonXP_LogView, "View Log File");
			this.buttonXP_LogView.UseVisualStyleBackColor = false;
			this.buttonXP_LogView.Click += new System.EventHandler(this.buttonXP_LogView_Click);
			// 
			// buttonXP_LogClear
			// 
			this.buttonXP_LogClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonXP_LogClear.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_LogClear.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.buttonXP_LogClear.Image = null;
			this.buttonXP_LogClear.Location = new System.Drawing.Point(472, 370);
			this.buttonXP_LogClear.Name = "buttonXP_LogClear";
			this.buttonXP_LogClear.Size = new System.Drawing.Size(20, 20);
			this.buttonXP_LogClear.TabIndex = 13;
			this.toolTips.SetToolTip(this.buttonXP_LogClear, "Clear Log File");
			this.buttonXP_LogClear.UseVisualStyleBackColor = false;
			this.buttonXP_LogClear.Click += new System.EventHandler(this.buttonXP_LogClear_Click);
			// 
			// buttonXP_CachView
			// 
			this.buttonXP_CachView.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonXP_CachView.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_CachView.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.buttonXP_CachView.Image = null;
			this.buttonXP_CachView.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonXP_CachView.Location = new System.Drawing.Point(8, 370);
			this.buttonXP_CachView.Name = "buttonXP_CachView";
			this.buttonXP_CachView.Size = new System.Drawing.Size(64, 20);
			this.buttonXP_CachView.TabIndex = 13;
			this.buttonXP_CachView.Text = "Cache";
			this.buttonXP_CachView.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolTips.SetToolTip(this.buttonXP_CachView, "View Cache");
			this.buttonXP_CachView.UseVisualStyleBackColor = false;
			this.buttonXP_CachView.Click += new System.EventHandler(this.buttonXP_CachView_Click);
			// 
			// tcbStartupEntries
			// 
			this.tcbStartupEntries.Location = new System.Drawing.Point(8, 32);
			this.tcbStartupEntries.Name = "tcbStartupEntries";
			this.tcbStartupEntries.Size = new System.Drawing.Size(72, 16);
			this.tcbStartupEntries.TabIndex = 27;
			this.tcbStartupEntries.Text = "Protect";
			this.toolTips.SetToolTip(this.tcbStartupEntries, "Enable/Disable startup entries protection");
			this.tcbStartupEntries.UseVisualStyleBackColor = false;
			this.tcbStartupEntries.CheckedChanged += new System.EventHandler(this.tcbStartupEntries_CheckedChanged);
			// 
			// tcbAssociationsEntries
			// 
			this.tcbAssociationsEntries.Location = new System.Drawing.Point(8, 96);
			this.tcbAssociationsEntries.Name = "tcbAssociationsEntries";
			this.tcbAssociationsEntries.Size = new System.Drawing.Size(68, 16);
			this.tcbAssociationsEntries.TabIndex = 29;
			this.tcbAssociationsEntries.Text = "Protect";
			this.toolTips.SetToolTip(this.tcbAssociationsEntries, "Enable/Disable file association entries protection");
			this.tcbAssociationsEntries.UseVisualStyleBackColor = false;
			this.tcbAssociationsEntries.CheckedChanged += new System.EventHandler(this.tcbAssociationsEntries_CheckedChanged);
			// 
			// tcbCustomEntries
			// 
			this.tcbCustomEntries.Location = new System.Drawing.Point(8, 161);
			this.tcbCustomEntries.Name = "tcbCustomEntries";
			this.tcbCustomEntries.Size = new System.Drawing.Size(60, 16);
			this.tcbCustomEntries.TabIndex = 31;
			this.tcbCustomEntries.Text = "Protect";
			this.toolTips.SetToolTip(this.tcbCustomEntries, "Enable/Disable custom entries protection");
			this.tcbCustomEntries.UseVisualStyleBackColor = false;
			this.tcbCustomEntries.CheckedChanged += new System.EventHandler(this.tcbCustomEntries_CheckedChanged);
			// 
			// logMonitor
			// 
			this.logMonitor.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.logMonitor.Location = new System.Drawing.Point(240, 48);
			this.logMonitor.Name = "logMonitor";
			this.logMonitor.Size = new System.Drawing.Size(252, 72);
			this.logMonitor.TabIndex = 33;
			this.toolTips.SetToolTip(this.logMonitor, "Registry History");
			// 
			// buttonXPStartupEntries
			// 
			this.buttonXPStartupEntries.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXPStartupEntries.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.buttonXPStartupEntries.Image = null;
			this.buttonXPStartupEntries.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonXPStartupEntries.Location = new System.Drawing.Point(28, 50);
			this.buttonXPStartupEntries.Name = "buttonXPStartupEntries";
			this.buttonXPStartupEntries.Size = new System.Drawing.Size(196, 40);
			this.buttonXPStartupEntries.TabIndex = 28;
			this.buttonXPStartupEntries.Text = "Startup Entries";
			this.toolTips.SetToolTip(this.buttonXPStartupEntries, "Startup entries");
			this.buttonXPStartupEntries.UseVisualStyleBackColor = false;
			this.buttonXPStartupEntries.Click += new System.EventHandler(this.buttonXPStartupEntries_Click);
			// 
			// buttonXPAssociations
			// 
			this.buttonXPAssociations.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXPAssociations.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.buttonXPAssociations.Image = null;
			this.buttonXPAssociations.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonXPAssociations.Location = new System.Drawing.Point(28, 116);
			this.buttonXPAssociations.Name = "buttonXPAssociations";
			this.buttonXPAssociations.Size = new System.Drawing.Size(196, 40);
			this.buttonXPAssociations.TabIndex = 30;
			this.buttonXPAssociations.Text = "File Associations";
			this.toolTips.SetToolTip(this.buttonXPAssociations, "File associations entries");
			this.buttonXPAssociations.UseVisualStyleBackColor = false;
			this.buttonXPAssociations.Click += new System.EventHandler(this.buttonXPAssociations_Click);
			// 
			// buttonXPCustomEntries
			// 
			this.buttonXPCustomEntries.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXPCustomEntries.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.buttonXPCustomEntries.Image = null;
			this.buttonXPCustomEntries.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonXPCustomEntries.Location = new System.Drawing.Point(28, 179);
			this.buttonXPCustomEntries.Name = "buttonXPCustomEntries";
			this.buttonXPCustomEntries.Size = new System.Drawing.Size(196, 40);
			this.buttonXPCustomEntries.TabIndex = 32;
			this.buttonXPCustomEntries.Text = "Custom Entries";
			this.toolTips.SetToolTip(this.buttonXPCustomEntries, "Custom entries");
			this.buttonXPCustomEntries.UseVisualStyleBackColor = false;
			this.buttonXPCustomEntries.Click += new System.EventHandler(this.buttonXPCustomEntries_Click);
			// 
			// buttonXP_StatClear
			// 
			this.buttonXP_StatClear.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_StatClear.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.buttonXP_StatClear.Image = null;
			this.buttonXP_StatClear.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonXP_StatClear.Location = new System.Drawing.Point(340, 208);
			this.buttonXP_StatClear.Name = "buttonXP_StatClear";
			this.buttonXP_StatClear.Size = new System.Drawing.Size(64, 20);
			this.buttonXP_StatClear.TabIndex = 42;
			this.buttonXP_StatClear.Text = "Clear";
			this.toolTips.SetToolTip(this.buttonXP_StatClear, "Clear statistic");
			this.buttonXP_StatClear.UseVisualStyleBackColor = false;
			this.buttonXP_StatClear.Click += new System.EventHandler(this.buttonXP_StatClear_Click);
			// 
			// cbLogToFile
			// 
			this.cbLogToFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cbLogToFile.Checked = true;
			this.cbLogToFile.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbLogToFile.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.cbLogToFile.Location = new System.Drawing.Point(352, 374);
			this.cbLogToFile.Name = "cbLogToFile";
			this.cbLogToFile.Size = new System.Drawing.Size(88, 16);
			this.cbLogToFile.TabIndex = 19;
			this.cbLogToFile.Text = "Log Registry";
			this.cbLogToFile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cbLogToFile.UseVisualStyleBackColor = false;
			this.cbLogToFile.CheckedChanged += new System.EventHandler(this.cbLogToFile_CheckedChanged);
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
			this.transparentLabel6.TabIndex = 26;
			this.transparentLabel6.Text = "Registry Monitor will protect registry keys for you...";
			this.transparentLabel6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.transparentLabel6.TransparentBk = true;
			// 
			// transparentGroupBoxXP1
			// 
			this.transparentGroupBoxXP1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.transparentGroupBoxXP1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.transparentGroupBoxXP1.ForeColor = System.Drawing.SystemColors.Control;
			this.transparentGroupBoxXP1.LineColor = System.Drawing.SystemColors.GrayText;
			this.transparentGroupBoxXP1.Location = new System.Drawing.Point(240, 32);
			this.transparentGroupBoxXP1.Name = "transparentGroupBoxXP1";
			this.transparentGroupBoxXP1.Size = new System.Drawing.Size(252, 16);
			this.transparentGroupBoxXP1.TabIndex = 34;
			this.transparentGroupBoxXP1.TabStop = false;
			this.transparentGroupBoxXP1.Text = "Registry Usage History ";
			this.transparentGroupBoxXP1.TextColor = System.Drawing.SystemColors.Highlight;
			// 
			// transparentGroupBoxXP2
			// 
			this.transparentGroupBoxXP2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.transparentGroupBoxXP2.ForeColor = System.Drawing.SystemColors.Control;
			this.transparentGroupBoxXP2.LineColor = System.Drawing.SystemColors.GrayText;
			this.transparentGroupBoxXP2.Location = new System.Drawing.Point(244, 128);
			this.transparentGroupBoxXP2.Name = "transparentGroupBoxXP2";
			this.transparentGroupBoxXP2.Size = new System.Drawing.Size(232, 16);
			this.transparentGroupBoxXP2.TabIndex = 35;
			this.transparentGroupBoxXP2.TabStop = false;
			this.transparentGroupBoxXP2.Text = "Registry statistic";
			this.transparentGroupBoxXP2.TextColor = System.Drawing.SystemColors.Highlight;
			// 
			// tlDetected
			// 
			this.tlDetected.BackColor = System.Drawing.Color.Transparent;
			this.tlDetected.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.tlDetected.Location = new System.Drawing.Point(308, 148);
			this.tlDetected.Name = "tlDetected";
			this.tlDetected.Size = new System.Drawing.Size(60, 16);
			this.tlDetected.TabIndex = 36;
			this.tlDetected.Text = "Detected:";
			this.tlDetected.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.tlDetected.TransparentBk = true;
			// 
			// tlAsked
			// 
			this.tlAsked.BackColor = System.Drawing.Color.Transparent;
			this.tlAsked.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.tlAsked.Location = new System.Drawing.Point(308, 168);
			this.tlAsked.Name = "tlAsked";
			this.tlAsked.Size = new System.Drawing.Size(60, 16);
			this.tlAsked.TabIndex = 37;
			this.tlAsked.Text = "Asked:";
			this.tlAsked.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.tlAsked.TransparentBk = true;
			// 
			// tlBlocked
			// 
			this.tlBlocked.BackColor = System.Drawing.Color.Transparent;
			this.tlBlocked.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.tlBlocked.Location = new System.Drawing.Point(308, 188);
			this.tlBlocked.Name = "tlBlocked";
			this.tlBlocked.Size = new System.Drawing.Size(60, 16);
			this.tlBlocked.TabIndex = 38;
			this.tlBlocked.Text = "Blocked:";
			this.tlBlocked.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.tlBlocked.TransparentBk = true;
			// 
			// tlBlockedRes
			// 
			this.tlBlockedRes.BackColor = System.Drawing.Color.Transparent;
			this.tlBlockedRes.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.tlBlockedRes.ForeColor = System.Drawing.SystemColors.ControlText;
			this.tlBlockedRes.Location = new System.Drawing.Point(372, 188);
			this.tlBlockedRes.Name = "tlBlockedRes";
			this.tlBlockedRes.Size = new System.Drawing.Size(68, 16);
			this.tlBlockedRes.TabIndex = 41;
			this.tlBlockedRes.Text = "0";
			this.tlBlockedRes.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.tlBlockedRes.TransparentBk = true;
			// 
			// tlAskedRes
			// 
			this.tlAskedRes.BackColor = System.Drawing.Color.Transparent;
			this.tlAskedRes.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.tlAskedRes.ForeColor = System.Drawing.SystemColors.ControlText;
			this.tlAskedRes.Location = new System.Drawing.Point(372, 168);
			this.tlAskedRes.Name = "tlAskedRes";
			this.tlAskedRes.Size = new System.Drawing.Size(68, 16);
			this.tlAskedRes.TabIndex = 40;
			this.tlAskedRes.Text = "0";
			this.tlAskedRes.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.tlAskedRes.TransparentBk = true;
			// 
			// tlDetectedRes
			// 
			this.tlDetectedRes.BackColor = System.Drawing.Color.Transparent;
			this.tlDetectedRes.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.tlDetectedRes.ForeColor = System.Drawing.SystemColors.ControlText;
			this.tlDetectedRes.Location = new System.Drawing.Point(372, 148);
			this.tlDetectedRes.Name = "tlDetectedRes";
			this.tlDetectedRes.Size = new System.Drawing.Size(68, 16);
			this.tlDetectedRes.TabIndex = 39;
			this.tlDetectedRes.Text = "0";
			this.tlDetectedRes.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.tlDetectedRes.TransparentBk = true;
			// 
			// FrameRegistry
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.buttonXP_StatClear);
			this.Controls.Add(this.tlBlockedRes);
			this.Controls.Add(this.tlAskedRes);
			this.Controls.Add(this.tlDetectedRes);
			this.Controls.Add(this.tlBlocked);
			this.Controls.Add(this.tlAsked);
			this.Controls.Add(this.tlDetected);
			this.Controls.Add(this.transparentGroupBoxXP2);
			this.Controls.Add(this.transparentGroupBoxXP1);
			this.Controls.Add(this.logMonitor);
			this.Controls.Add(this.buttonXPCustomEntries);
			this.Controls.Add(this.tcbCustomEntries);
			this.Controls.Add(this.buttonXPAssociations);
			this.Controls.Add(this.tcbAssociationsEntries);
			this.Controls.Add(this.buttonXPStartupEntries);
			this.Controls.Add(this.tcbStartupEntries);
			this.Controls.Add(this.transparentLabel6);
			this.Controls.Add(this.cbLogToFile);
			this.Controls.Add(this.listViewRegistry);
			this.Controls.Add(this.buttonXP_LogView);
			this.Controls.Add(this.buttonXP_LogClear);
			this.Controls.Add(this.buttonXP_CachView);
			this.Name = "FrameRegistry";
			this.Size = new System.Drawing.Size(500, 400);
			this.Load += new System.EventHandler(this.FrameRegistry_Load);
			this.Resize += new System.EventHandler(this.FrameRegistry_Resize);
			((System.ComponentModel.ISupportInitialize)(this.timerRegistryHook)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#endregion //Standard Functions
		#region Structures
		/// <summary>
		/// Used to re-run Init and UpdateStatusBar through Invoke when they are called off the UI
		/// thread.
		/// </summary>
		private	delegate void			InitCallback();
		private	delegate void			UpdateStatusBarCallback();
		#endregion //Structures
		/// <summary>
		/// Construction
		/// </summary>
		public FrameRegistry()
		{
			// Must come before InitLogFile, which reads cbLogToFile and the list view's column
			// headers.
			InitializeComponent();
			InitLogFile();

			// The driver is only described here; it is loaded in InitRegFilter, reached through
			// Init.
			m_cache		= new CacheContainer(Application.StartupPath + "\\Data", "\\RegCache.xml");
			m_drvReg					= new DriverBase("RegHook", Application.StartupPath + "\\RegHook.dll");
			m_drvManagerReg				= new RegDriverManager();
			// Unsubscribed again in UnloadDriver.
			m_drvManagerReg.OnAskedEvent += new RegDriverManager.Handler(OnAsked);
		}
		#region Properties
		public CacheContainer Cache
		{
			get {return m_cache;}
		}
		public RegDriverManager RegDriverMan
		{
			get {return m_drvManagerReg;}
		}
		#endregion //Properties
		/// <summary>
		/// Create log file 'RegistryLog.html'
		/// </summary>
		private void InitLogFile()
		{
			if (!cbLogToFile.Checked)
			{
				return;
			}
			// The column headers become the log table headings, so the log has the same four
			// columns as the list view.
			string[] arrString =	new string[listViewRegistry.Columns.Count];
			for (int i = 0; i < arrString.Length; i++)
				arrString[i] = listViewRegistry.Columns[i].Text;
			m_logFile = new LogFile(Application.StartupPath + "\\Logs\\", "RegistryLog.html", "Registry Log",arrString);
		}
		private void OnAsked()
		{
			// UpdateStatusBar marshals to the UI thread itself, so this is safe to reach from the
			// driver manager's event.
			m_iRegAsked++;
			UpdateStatusBar();
		}
		/// <summary>
		/// Read registry log
		/// </summary>
		private void ReadRegLog()
		{
			ArrayList arrInfo = null;
			RegDriverMan.GetInfo(out arrInfo);
			// An empty batch leaves the counters, the list and the status bar untouched.
			if (arrInfo.Count <= 0)
			{
				return;
			}
			m_iRegProcessed		+= (uint)arrInfo.Count;
			m_iRegMonitorItemsCount += 1;
			for (int i = 0; i < arrInfo.Count; i++)
			{
				RegDriverManager.RECORD rec			= (RegDriverManager.RECORD)arrInfo[i];
				string[]				arrString	= new string[listViewRegistry.Columns.Count];
				// Anything other than RA_DENY, including an undefined access, is not counted as
				// blocked.
				if (rec.access == RegDriverManager.EN_REG_ACCESS.RA_DENY)
				{
					m_iRegBlocked++;
				}
				WinFortress frame = (WinFortress)ParentForm;
				WinFortress.CProcessID procId;
				// Records whose PID no longer maps to a process are dropped from the log and the
				// list but stay in m_iRegProcessed.
				if (!frame.GetProcessByID(rec.iPID, out procId))
				{
					continue;
				}
				arrString[0]	= procId.m_stName;
				// The time shown is when the record was read on this tick, not when the access
				// happened.
				arrString[1]	= DateTime.Now.ToLongTimeString();
				
				// Any access other than RA_ALLOW is shown as "denied".
				arrString[2]	= rec.access == RegDriverManager.EN_REG_ACCESS.RA_ALLOW ? "allowed" : "denied";
				arrString[3]	= rec.chRegKey;
				if (cbLogToFile.Checked)
				{
					ArrayList arrStrings	= new ArrayList();
					for (int k = 0; k < listViewRegistry.Columns.Count; k++)
					{
						LogFile.TableCell cell	= new LogFile.TableCell(arrString[k], "");
						// Column index 2 is Access, the only cell the log colours green or red.
						if (k == 2) //access
						{
							cell.m_stParams = (rec.access == RegDriverManager.EN_REG_ACCESS.RA_ALLOW) ? LogFile.Colors.colGreenParam : LogFile.Colors.colRedParam;
						}
						arrStrings.Add(cell);
					}
					m_logFile.Append(arrStrings);
				}
				// Every resolved record goes to the log file, but only the last five positions of
				// a batch reach the list view. For example, with 12 records, indices 7 to 11 pass
				// because 7 + 5 >= 12.
				if (i + 5 >= arrInfo.Count)
				{
					ListViewItem item = new ListViewItem(arrString);
					item.UseItemStyleForSubItems = false;
					item.SubItems[2].ForeColor = (rec.access == RegDriverManager.EN_REG_ACCESS.RA_ALLOW) ? Color.LightGreen : Color.LightPink;
					// The PID stored here is read back as an int by the mouse and double-click
					// handlers.
					item.Tag = rec.iPID;
					int imageindex;
					if (frame.GetIcon(procId.m_stFilename, Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_USEFILEATTRIBUTES, out imageindex))
					{
						item.ImageIndex = imageindex;
					}
					listViewRegistry.Items.Add(item);
				}
			}
			// Trims from the top, where the oldest rows are, back to 40 rows. For example, 43 rows
			// gives RemoveItem(0, 3).
			if (listViewRegistry.Items.Count > 40)
			{
				listViewRegistry.RemoveItem(0, listViewRegistry.Items.Count - 40);
			}
			if (listViewRegistry.Items.Count > 0)
			{
				listViewRegistry.EnsureVisible(listViewRegistry.Items.Count - 1);
			}
			arrInfo = null;
			UpdateStatusBar();
		}
		public void InitRegFilter()
		{
			#region Startup protection
			// Defaults are written only when the file is missing, so a user's edited list survives
			// restarts. The custom filter gets no default file.
			if (!System.IO.File.Exists(Application.StartupPath + "\\RegStartupFilter.dat"))
			{
				ArrayList list = new ArrayList();
				#region Entries
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run\\", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Runonce\\", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnceEx\\", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunServices\\", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunServicesOnce\\", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\ModuleUsage\\", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run\\", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Runonce\\", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnceEx\\", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunServices\\", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunServicesOnce\\", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon\\Shell", true));
				#endregion //Entries
				RegistryItemsManager.Save(m_cstRegistryFilterFileStartup, list);
			}
			#endregion //Startup protection
			#region File associations protection
			// These are extension names, not keys. GetAllItemsForFilter turns them into registry
			// entries through FormEntiesAssociations.RetrieveRegItemsForFilter.
			if (!System.IO.File.Exists(Application.StartupPath + "\\RegAssociationsFilter.dat"))
			{
				ArrayList list = new ArrayList();
				#region Entries
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("exe", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("bat", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("com", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("pif", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("cmd", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("scr", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("wsf", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("wsh", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("vbs", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("vbe", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("url", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("htm", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("html", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("eml", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("avi", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("mpg", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("mpeg", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("mp3", true));
				list.Add(
					new RegistryItemsManager.RegistryKeyItem("wma", true));
				#endregion //Entries
				RegistryItemsManager.Save(m_cstRegistryFilterFileAssociations, list);
			}
			#endregion //File associations protection

			//Init driver
			bool result = m_drvReg.LoadDeviceDriver();
			// A single retry is made if the first load fails.
			if (!result)
			{
				result = m_drvReg.LoadDeviceDriver();
			}
			// The order matters: the manager is bound to the device, hooked, logging is enabled,
			// and only then is the filter sent. The timer starts whether or not the driver loaded.
			if (result)
			{
				RegDriverMan.Init(m_drvReg.Device);
				RegDriverMan.Hook();
				RegDriverMan.EnableLogging(true);
				UpdateDrvFilter();
			}
			timerRegistryHook.Enabled = true;
		}
		/// <summary>
		/// Update filter...
		/// </summary>
		public void UpdateDrvFilter()
		{

			// Called after every checkbox change and every OK from an entries dialog, so the
			// driver always receives the full list rebuilt from config and files.
			GetAllItemsForFilter();
			RegDriverMan.SetFilter(m_arrListFilterFull);
		}
		public void GetAllItemsForFilter()
		{
			WinFortress frame = (WinFortress)ParentForm;
			if (m_arrListFilterFull == null)
			{
				m_arrListFilterFull = new ArrayList();
			}
			m_arrListFilterFull.Clear();
			ArrayList arrStrings;
			// A section contributes only when its Config flag is set and its file loads. A missing
			// file silently adds nothing.
			if ((frame.Config.Reg.bProtectStartup) &&
				(RegistryItemsManager.LoadForFilter(m_cstRegistryFilterFileStartup, out arrStrings)))
			{
				m_arrListFilterFull.AddRange(arrStrings);
			}
			if ((frame.Config.Reg.bProtectAssociations) &&
				(RegistryItemsManager.LoadForFilter(m_cstRegistryFilterFileAssociations, out arrStrings)))
			{
				ArrayList arr;
				FormEntiesAssociations.RetrieveRegItemsForFilter(arrStrings, out arr);
				m_arrListFilterFull.AddRange(arr);
			}
			if ((frame.Config.Reg.bProtectCustom) &&
				(RegistryItemsManager.LoadForFilter(m_cstRegistryFilterFileCustom, out arrStrings)))
			{
				m_arrListFilterFull.AddRange(arrStrings);
			}
		}
		private void RegistryHook_Check()
		{
			// Only one alert is open at a time. While it runs, held requests wait and the activity
			// log keeps flowing.
			if ((m_threadAlert != null) && (m_threadAlert.IsAlive))
			{
				ReadRegLog();
				return;
			}
			bool bLocked = false;
			ArrayList arrInfo = null;
			// arrInfo holds one wait record per hooked function. The list index i is cast to
			// EN_REG_FUNCTION, so its position tells ClearLock which function to release.
			RegDriverMan.IsLocked(out bLocked, out arrInfo);
			if (bLocked)
			{
				for (int i = 0; i < arrInfo.Count; i++)
				{
					RegDriverManager.RECORD_REG_WAIT rec = (RegDriverManager.RECORD_REG_WAIT)arrInfo[i];
					// Only requests without a verdict need handling. Each branch below breaks out,
					// so at most one request is settled per tick and the rest wait for the next
					// ticks.
					if (rec.access == RegDriverManager.EN_REG_ACCESS.RA_UNDEFINED)
					{
						RegDriverManager.EN_REG_ACCESS	access;
						// Prison rules take priority, then a cached verdict for the program, then
						// one for the key, and only then the user is asked.
						if (CheckFromPrison(rec, out access))
						{
							RegDriverMan.ClearLock((RegDriverManager.EN_REG_FUNCTION)i, access);
							break;
						}
						bool	allowed;
						WinFortress.CProcessID procId;
						WinFortress	frame = (WinFortress)ParentForm;
						if ( (frame.GetProcessByID(rec.iPID, out procId))	&&
							(m_cache.FindProgram(procId.m_stFilename, out allowed)) )
						{ //Program is cached...
							access = allowed ? RegDriverManager.EN_REG_ACCESS.RA_ALLOW : RegDriverManager.EN_REG_ACCESS.RA_DENY;
							RegDriverMan.ClearLock((RegDriverManager.EN_REG_FUNCTION)i, access);
							break;
						}
						else if (m_cache.FindValue(rec.stRegKey, out allowed))
						{
							access = allowed ? RegDriverManager.EN_REG_ACCESS.RA_ALLOW : RegDriverManager.EN_REG_ACCESS.RA_DENY;
							RegDriverMan.ClearLock((RegDriverManager.EN_REG_FUNCTION)i, access);
							break;
						}
						ShowAlert(rec, (RegDriverManager.EN_REG_FUNCTION)i);
						break;
					}
					// Reached only for records that already have a verdict, since undefined ones
					// always break out above.
					UpdateStatusBar();
				}
			}
			// The activity log is drained on every tick, whatever happened with held requests.
			ReadRegLog();
		}
		private void ShowAlert(RegDriverManager.RECORD_REG_WAIT recWait, RegDriverManager.EN_REG_FUNCTION regFunc)
		{
			// The request is handed to the alert thread through fields, so a second ShowAlert
			// before the thread reads them would overwrite them; the IsAlive check in
			// RegistryHook_Check keeps that from happening.
			m_regFunc	= regFunc;
			m_recWait	= recWait;
			System.Threading.ThreadStart	threadstart	= new System.Threading.ThreadStart(ShowAlert_Thread);
			m_threadAlert							= new System.Threading.Thread(threadstart);
			// As a background thread it does not keep the process alive at exit.
			m_threadAlert.IsBackground				= true;
			m_threadAlert.Start();
		}

		private void ShowAlert_Thread()
		{
			// The dialog is created on this worker thread and runs its own modal loop here, apart
			// from the UI thread. Owner stays null because the main form belongs to the UI thread.
			RegistryAlert formAlert	= new RegistryAlert();
			formAlert.FormMain = ParentForm;
			formAlert.Owner = null;
			formAlert.InitLock(m_recWait, m_regFunc);
			// InitLock answers and closes the alert itself when the process is gone.
			if (!formAlert.IsDisposed)
				formAlert.ShowDialog();
			// When this method returns the thread ends, IsAlive turns false, and the next tick
			// handles held requests again.
			formAlert.Dispose();
		}

		private void timerRegistryHook_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			RegistryHook_Check();
		}
		public void UpdateHistoryMonitor()
		{
			// Plots the number of non-empty batches since the last call, then starts a new count.
			logMonitor.AddValue((int)m_iRegMonitorItemsCount);
			m_iRegMonitorItemsCount = 0;
			logMonitor.Invalidate();
		}

		private bool CheckFromPrison(RegDriverManager.RECORD_REG_WAIT rec, out RegDriverManager.EN_REG_ACCESS access)
		{
			access = RegDriverManager.EN_REG_ACCESS.RA_UNDEFINED;
			// Requests not flagged as coming from an imprisoned process are left to the cache and
			// alert path.
			if (rec.bPrison != 1)
			{
				return false;
			}
			WinFortress	frame = (WinFortress)ParentForm;
			bool	bAccess;
			// A matching prison rule decides the request outright.
			if (frame.m_FramePrison.IsPrisoner(
								rec.iPID,
								rec.stRegKey,
								PrisonContainer.EN_SEARCH_TYPE.REGISTRY,
								out bAccess))
			{
				access = bAccess ? RegDriverManager.EN_REG_ACCESS.RA_ALLOW : RegDriverManager.EN_REG_ACCESS.RA_DENY;
				return true;
			}
			else
			{
				bool bFound = false;
				// This is a case-insensitive prefix test on the first stString.Length characters.
				// A filter of ...\CurrentVersion\Run\ matches ...\CurrentVersion\Run\SomeValue,
				// but not a key shorter than the filter.
				for (int i = 0; i < m_arrListFilterFull.Count; i++)
				{
					string stString = (string)m_arrListFilterFull[i];
					if (String.Compare(rec.stRegKey, 0, stString, 0, stString.Length, true) == 0)
					{
						bFound = true;
						break;
					}
				}
				// A prisoner touching a key outside every filter is allowed. A key inside a filter
				// returns false, so the caller falls through to the cache and the alert.
				if (!bFound)
				{ //Reg filter item not found - allow access
					access = RegDriverManager.EN_REG_ACCESS.RA_ALLOW;
				}
				if (access != RegDriverManager.EN_REG_ACCESS.RA_UNDEFINED)
				{
					return true;
				}
			}
			return false;
		}
		public void Init()
		{
			// InitRegFilter enables the timer and touches controls, so it is re-entered on the UI
			// thread through a synchronous Invoke.
			if (this.InvokeRequired)
			{
				InitCallback	cb = new InitCallback(Init);
				this.Invoke(cb);
			}
			else
			{
				InitRegFilter();
				UpdateStatusBar();
				WinFortress	frame = (WinFortress)ParentForm;
				// This fires cbLogToFile_CheckedChanged only if the value actually changes, which
				// then saves the settings again.
				cbLogToFile.Checked = frame.Config.bLogRegistry;
			}
		}
		private void UpdateStatusBar()
		{
			if (this.InvokeRequired)
			{
				UpdateStatusBarCallback	cb = new UpdateStatusBarCallback(UpdateStatusBar);
				this.Invoke(cb);
			}
			else
			{
				WinFortress	frame = (WinFortress)ParentForm;
				ToolStripStatusLabel	statLabel = frame.tsslRegistry;
				// The order is processed/asked/blocked. For example, 120 records, 3 prompts and 5
				// denials give "Registry: 120/3/5".
				statLabel.Text = String.Format("Registry: {0}/{1}/{2}", m_iRegProcessed, m_iRegAsked, m_iRegBlocked);
				tlDetectedRes.Text		= m_iRegProcessed.ToString();
				tlAskedRes.Text			= m_iRegAsked.ToString();
				tlBlockedRes.Text		= m_iRegBlocked.ToString();
			}
		}
		private void FrameRegistry_Load(object sender, System.EventArgs e)
		{
			System.Reflection.Assembly		assem	= this.GetType().Assembly;
			System.IO.Stream		myStream	= null;
			// The names follow the embedded-resource naming of namespace, folder and file name,
			// and must match the project's resources exactly.
			myStream				= assem.GetManifestResourceStream("WinFortress.images.ViewRegLog.png");
			buttonXP_LogView.ImageNormal	= Image.FromStream(myStream);
			myStream				= assem.GetManifestResourceStream("WinFortress.images.clearLog.png");
			buttonXP_LogClear.ImageNormal	= Image.FromStream(myStream);
			myStream				= assem.GetManifestResourceStream("WinFortress.images.Cache.png");
			buttonXP_CachView.ImageNormal	= Image.FromStream(myStream);
			myStream				= assem.GetManifestResourceStream("WinFortress.images.RegStartup.png");
			buttonXPStartupEntries.ImageNormal	= Image.FromStream(myStream);
			myStream				= assem.GetManifestResourceStream("WinFortress.images.RegAssoc.png");
			buttonXPAssociations.ImageNormal	= Image.FromStream(myStream);
			myStream				= assem.GetManifestResourceStream("WinFortress.images.RegCustom.png");
			buttonXPCustomEntries.ImageNormal	= Image.FromStream(myStream);
			// The small-icon list, which ReadRegLog indexes through GetIcon.
			Win32.SendMessage(	listViewRegistry.Handle,
				Win32.LVM_SETIMAGELIST,
				Win32.LVSIL_SMALL,
				WinFortress.m_ipImageListSmall);
			// Setting these check boxes runs their CheckedChanged handlers whenever a value
			// changes, which rebuild the filter and save the settings.
			WinFortress	frame = (WinFortress)ParentForm;
			tcbStartupEntries.Checked		= frame.Config.Reg.bProtectStartup;
			tcbAssociationsEntries.Checked	= frame.Config.Reg.bProtectAssociations;
			tcbCustomEntries.Checked		= frame.Config.Reg.bProtectCustom;
			buttonXPStartupEntries.Enabled	= tcbStartupEntries.Checked;
			buttonXPAssociations.Enabled	= tcbAssociationsEntries.Checked;
			buttonXPCustomEntries.Enabled	= tcbCustomEntries.Checked;
		}
		public void ViewLog()
		{
			// m_logFile is the object created by InitLogFile in the constructor.
			m_logFile.View();
		}
		private void buttonXP_LogView_Click(object sender, System.EventArgs e)
		{
			ViewLog();
		}

		private void buttonXP_LogClear_Click(object sender, System.EventArgs e)
		{
			// Clears the view and the file. The counters are kept.
			listViewRegistry.RemoveAll();
			m_logFile.Clear();
		}

		public void ShowCache()
		{
			FormCache formCache	= new FormCache();
			formCache.Text = "Registry Cache";
			// The dialog gets this same cache instance, so edits made there take effect on the
			// next lookup.
			formCache.CCache = m_cache;
			formCache.Owner = ParentForm;
			formCache.ShowDialog();
			formCache.Dispose();
		}
		private void buttonXP_CachView_Click(object sender, System.EventArgs e)
		{
			ShowCache();
		}

		private void cbLogToFile_CheckedChanged(object sender, System.EventArgs e)
		{
			WinFortress	frame = (WinFortress)ParentForm;
			// Only the preference is persisted. ReadRegLog reads Checked for each record, so the
			// change applies from the next tick.
			frame.Config.bLogRegistry = cbLogToFile.Checked;
			frame.SaveSettingsPost();
		}
		private void FrameRegistry_Resize(object sender, System.EventArgs e)
		{
			WinFortress frame = (WinFortress)ParentForm;
			// Column widths are recomputed by the parent form on every resize.
			frame.ChangeListViewColumnWidth(listViewRegistry);
		}

		public void LoadSkin()
		{
			WinFortress frame = (WinFortress)ParentForm;
			// Skin colours are stored as integers and unpacked as ARGB values.
			Color color			= Color.FromArgb((int)(frame.SkinConfig.iColBk));
			buttonXPStartupEntries.BackColor	= color;
			buttonXPAssociations.BackColor		= color;
			buttonXPCustomEntries.BackColor		= color;
			Color colorButton	= Color.FromArgb((int)(frame.SkinConfig.iColButtonBk));
			buttonXP_CachView.BackColor	= colorButton;
			buttonXP_LogView.BackColor		= colorButton;
			buttonXP_LogClear.BackColor	= colorButton;
			buttonXP_StatClear.BackColor	= colorButton;
		}
		private void listViewRegistry_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right)
			{
				return;
			}
			ArrayList arrPID = new ArrayList();
			for (int i = 0; i < listViewRegistry.SelectedItems.Count; i++)
			{
				// The Tag values are the PIDs stored by ReadRegLog. With MultiSelect off, at most
				// one is collected.
				int iPID = (int)listViewRegistry.SelectedItems[i].Tag;
				arrPID.Add(iPID);
			}
			WinFortress frame = (WinFortress)ParentForm;
			frame.m_FrameProcList.ShowContextMenu((Control)sender, arrPID);
		}
		private void listViewRegistry_DoubleClick(object sender, System.EventArgs e)
		{
			ArrayList	arrPID = new ArrayList();
			for (int i = 0; i < listViewRegistry.SelectedItems.Count; i++)
			{
				int iPID = (int)listViewRegistry.SelectedItems[i].Tag;
				arrPID.Add(iPID);
			}
			// A double-click with nothing selected does nothing.
			if (arrPID.Count == 0)
			{
				return;
			}
			WinFortress frame = (WinFortress)ParentForm;
			frame.m_FrameProcList.ArrPID = arrPID;
			// ArrPID must be set before the details handler runs, since it is called directly with
			// null arguments.
			frame.m_FrameProcList.menuItemDetails_Click(null, null);
		}
		private void buttonXPStartupEntries_Click(object sender, System.EventArgs e)
		{
			FormStartupEnties	form	= new FormStartupEnties();
			form.Text = "Startup Entries";
			form.Owner = ParentForm;
			form.FormType = FormStartupEnties.EType.Startup;
			ArrayList arrList;
			// If the file fails to load, the form keeps the RegistryKeyItems it started with.
			if (RegistryItemsManager.Load(m_cstRegistryFilterFileStartup, out arrList))
			{
				form.RegistryKeyItems = arrList;
			}
			form.ShowDialog();
			// Only OK writes the file and pushes the rebuilt filter to the driver. Cancel leaves
			// both untouched.
			if (form.DialogResult == DialogResult.OK)
			{
				RegistryItemsManager.Save(m_cstRegistryFilterFileStartup, form.RegistryKeyItems);
				UpdateDrvFilter();
			}
			form.Dispose();
		}

		private void tcbStartupEntries_CheckedChanged(object sender, System.EventArgs e)
		{
			WinFortress frame					= (WinFortress)ParentForm;
			// The Config flag is updated before UpdateDrvFilter, because GetAllItemsForFilter
			// reads these flags to choose its sections.
			frame.Config.Reg.bProtectStartup	= tcbStartupEntries.Checked;
			buttonXPStartupEntries.Enabled		= tcbStartupEntries.Checked;
			UpdateDrvFilter();
			frame.SaveSettingsPost();
		}

		private void tcbAssociationsEntries_CheckedChanged(object sender, System.EventArgs e)
		{
			WinFortress frame						= (WinFortress)ParentForm;
			// The same sequence as the startup handler: update the flag, enable the edit button,
			// rebuild the filter, then save.
			frame.Config.Reg.bProtectAssociations	= tcbAssociationsEntries.Checked;
			buttonXPAssociations.Enabled			= tcbAssociationsEntries.Checked;
			UpdateDrvFilter();
			frame.SaveSettingsPost();
		}

		private void tcbCustomEntries_CheckedChanged(object sender, System.EventArgs e)
		{
			WinFortress frame				= (WinFortress)ParentForm;
			// The same sequence as the startup handler, for the custom filter file.
			frame.Config.Reg.bProtectCustom	= tcbCustomEntries.Checked;
			buttonXPCustomEntries.Enabled	= tcbCustomEntries.Checked;
			UpdateDrvFilter();
			frame.SaveSettingsPost();
		}

		private void buttonXPAssociations_Click(object sender, System.EventArgs e)
		{
			// The form gets the extension list. Its expansion into keys happens only when the
			// filter is rebuilt.
			FormEntiesAssociations form = new FormEntiesAssociations();
			form.Owner = ParentForm;
			ArrayList arrList;
			if (RegistryItemsManager.Load(m_cstRegistryFilterFileAssociations, out arrList))
			{
				form.RegistryKeyItems = arrList;
			}
			form.ShowDialog();
			if (form.DialogResult == DialogResult.OK)
			{
				RegistryItemsManager.Save(m_cstRegistryFilterFileAssociations, form.RegistryKeyItems);
				UpdateDrvFilter();
			}
			form.Dispose();
		}

		private void buttonXPCustomEntries_Click(object sender, System.EventArgs e)
		{
			FormStartupEnties	form	= new FormStartupEnties();
			form.Text					= "Custom Entries";
			form.Owner					= ParentForm;
			// The startup entries form is reused here, switched by EType.Custom and backed by the
			// custom filter file.
			form.FormType				= FormStartupEnties.EType.Custom;
			ArrayList arrList;
			if (RegistryItemsManager.Load(m_cstRegistryFilterFileCustom, out arrList))
			{
				form.RegistryKeyItems = arrList;
			}
			form.ShowDialog();
			if (form.DialogResult == DialogResult.OK)
			{
				RegistryItemsManager.Save(m_cstRegistryFilterFileCustom, form.RegistryKeyItems);
				UpdateDrvFilter();
			}
			form.Dispose();
		}
		private void buttonXP_StatClear_Click(object sender, System.EventArgs e)
		{
			// m_iRegMonitorItemsCount is left alone, so the history graph is unaffected.
			m_iRegProcessed			= 0;
			m_iRegAsked				= 0;
			m_iRegBlocked			= 0;
			UpdateStatusBar();
		}
		private void UnloadDriver()
		{
			//Unlock all...
			bool bLocked = false;
			ArrayList arrInfo = null;
			RegDriverMan.IsLocked(out bLocked, out arrInfo);
			if (bLocked)
			{
				// Every request still waiting for a verdict is allowed, so none stays held once
				// the hook is removed.
				for (int i = 0; i < arrInfo.Count; i++)
				{
					RegDriverManager.RECORD_REG_WAIT rec = (RegDriverManager.RECORD_REG_WAIT)arrInfo[i];
					if (rec.access == RegDriverManager.EN_REG_ACCESS.RA_UNDEFINED)
					{
						m_drvManagerReg.ClearLock((RegDriverManager.EN_REG_FUNCTION)i, RegDriverManager.EN_REG_ACCESS.RA_ALLOW);
					}
				}
			}
			//Unhook and unload...
			m_drvManagerReg.OnAskedEvent -= new RegDriverManager.Handler(OnAsked);
			// Unhooking comes before unloading the device the manager was bound to in
			// InitRegFilter.
			m_drvManagerReg.UnHook();
			m_drvReg.UnloadDeviceDriver();
		}
	}
}
