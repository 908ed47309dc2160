/*
 * Shows the running processes in a list view. From the list the user can view details, change
 * priority, bring a window forward, kill processes, or kill them and delete their executable. A
 * one-second timer calls Init, which counts the processes and starts a background refresh thread
 * only when the count has changed. That thread reads Win32_Process through WMI and fills the list
 * through ListviewManagerThreadSafe, storing a ProcessData in each row's Tag. Button, key and
 * context-menu handlers copy the selected rows' PIDs into m_iArrPID, which the menu handlers act
 * on; the kill, priority and bring-to-front handlers clear it afterwards.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Management;
using System.Collections;
using WCLPro;

namespace WinFortress
{
	/// <summary>
	/// Must sit on a WinFortress form, because most handlers cast ParentForm to WinFortress for its
	/// status label, icons, confirmation prompt, process lookup and kill calls.
	/// </summary>
	public class FrameProcessList : WCLPro.TransparentFrame
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.ColumnHeader chAppProcess;		
		private System.Windows.Forms.ColumnHeader chDescr;
		private System.Windows.Forms.ColumnHeader chCompany;

	private WCLPro.ButtonXP buttonRefresh_Process;
	private WCLPro.ButtonXP buttonKill;
	private WCLPro.ButtonXP buttonDetailsProcess;
	private System.Windows.Forms.Timer timerStatus;
	/// <summary>
	/// Process count seen at the last rebuild. Starting at -1 makes the first Init rebuild the
	/// list, since no real count is negative.
	/// </summary>
	private int m_iCurrentProcCount=-1;
	private WCLPro.ButtonXP buttonXP_Remove;
		private WCLPro.ListViewPro listViewProcess;
		private WCLPro.TransparentLabel transparentLabel6;
		/// <summary>
		/// Re-entry guard shared by the details, kill and delete buttons. While one of them has its
		/// dialog or prompt open, the others return at once.
		/// </summary>
		private bool m_bLock=false;
		public ListView lv{get {return listViewProcess;}}
	private System.Windows.Forms.ToolTip TTips;
	private System.Windows.Forms.ContextMenuStrip contextMenuStripProcess;
	private System.Windows.Forms.ToolStripMenuItem startTimeToolStripMenuItem;
	private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
	private System.Windows.Forms.ToolStripMenuItem bringToFrontToolStripMenuItem;
	private System.Windows.Forms.ToolStripMenuItem detailsToolStripMenuItem;
	private System.Windows.Forms.ToolStripMenuItem setPriorityToolStripMenuItem;
	private System.Windows.Forms.ToolStripMenuItem realtimeToolStripMenuItem;
	private System.Windows.Forms.ToolStripMenuItem highToolStripMenuItem;
	private System.Windows.Forms.ToolStripMenuItem aboveNormalToolStripMenuItem;
	private System.Windows.Forms.ToolStripMenuItem normalToolStripMenuItem;
	private System.Windows.Forms.ToolStripMenuItem belowNormalToolStripMenuItem;
	private System.Windows.Forms.ToolStripMenuItem idleToolStripMenuItem;
	private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
	private System.Windows.Forms.ToolStripMenuItem killProcessToolStripMenuItem;
	private System.Windows.Forms.ToolStripMenuItem killAndDeleteToolStripMenuItem;
	/// <summary>
	/// PIDs the next menu action works on. It is filled from the selection by the kill, delete and
	/// right-click paths, or handed in whole by ShowContextMenu.
	/// </summary>
	private ArrayList m_iArrPID=new ArrayList();
	// The list whose selection the menu's PIDs came from, named by its kill questions.
	private ListView m_lvMenu=null;
	/// <summary>
	/// Setting it clears the list currently held, then keeps the given list object itself as the
	/// working list.
	/// </summary>
	public System.Collections.ArrayList ArrPID
	{get{return m_iArrPID;}set{m_iArrPID.Clear();m_iArrPID=value;}}
	/// <summary>
	/// Background thread running ProcListInitThread. ProcListInit runs at most one at a time, and
	/// Dispose ends it.
	/// </summary>
	private System.Threading.Thread m_threadRefresh=null;
		public FrameProcessList()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				// Stops the timer and ends the refresh thread before the components go, so no new
				// refresh starts during teardown.
				this.timerStatus.Enabled=false;
				GenericSupport.KillThread(ref m_threadRefresh);
				// Detaches the small image list that FrameProcessList_Load attached, by sending a
				// zero handle.
				if(listViewProcess!=null)
					Win32.SendMessage(listViewProcess.Handle,Win32.LVM_SETIMAGELIST,Win32.LVSIL_SMALL,IntPtr.Zero);
				
				components.Dispose();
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
			this.listViewProcess = new WCLPro.ListViewPro();
			this.chAppProcess = new System.Windows.Forms.ColumnHeader();
			this.chDescr = new System.Windows.Forms.ColumnHeader();
			this.chCompany = new System.Windows.Forms.ColumnHeader();
			this.buttonRefresh_Process = new WCLPro.ButtonXP();
			this.buttonKill = new WCLPro.ButtonXP();
			this.buttonDetailsProcess = new WCLPro.ButtonXP();
			this.timerStatus = new System.Windows.Forms.Timer(this.components);
			this.buttonXP_Remove = new WCLPro.ButtonXP();
			this.transparentLabel6 = new WCLPro.TransparentLabel();
			this.TTips = new System.Windows.Forms.ToolTip(this.components);
			this.contextMenuStripProcess = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.startTimeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.bringToFrontToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.detailsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.setPriorityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.realtimeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.highToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.aboveNormalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.normalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.belowNormalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.idleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
			this.killProcessToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.killAndDeleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStripProcess.SuspendLayout();
			this.SuspendLayout();
			// 
			// listViewProcess
			// 
			this.listViewProcess.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.listViewProcess.BackColor = System.Drawing.Color.WhiteSmoke;
			this.listViewProcess.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.chAppProcess,
				this.chDescr,
				this.chCompany});
			this.listViewProcess.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.listViewProcess.FullRowSelect = true;
			this.listViewProcess.HideSelection = false;
			this.listViewProcess.Location = new System.Drawing.Point(8, 24);
			this.listViewProcess.Name = "listViewProcess";
			this.listViewProcess.Size = new System.Drawing.Size(484, 292);
			this.listViewProcess.TabIndex = 4;
			this.listViewProcess.UseCompatibleStateImageBehavior = false;
			this.listViewProcess.View = System.Windows.Forms.View.Details;
			this.listViewProcess.DoubleClick += new System.EventHandler(this.listViewProcess_DoubleClick);
			this.listViewProcess.SelectedIndexChanged += new System.EventHandler(this.listViewProcess_SelectedIndexChanged);
			this.listViewProcess.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listViewProcess_MouseUp);
			this.listViewProcess.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewProcess_KeyDown);
			// 
			// chAppProcess
			// 
			this.chAppProcess.Text = "Name";
			this.chAppProcess.Width = 117;
			// 
			// chDescr
			// 
			this.chDescr.Text = "Description";
			this.chDescr.Width = 181;
			// 
			// chCompany
			// 
			this.chCompany.Text = "Company";
			this.chCompany.Width = 165;
			// 
			// buttonRefresh_Process
			// 
			this.buttonRefresh_Process.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			this.buttonRefresh_Process.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonRefresh_Process.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.buttonRefresh_Process.Image = null;
			this.buttonRefresh_Process.Location = new System.Drawing.Point(92, 320);
			this.buttonRefresh_Process.Name = "buttonRefresh_Process";
			this.buttonRefresh_Process.Size = new System.Drawing.Size(75, 23);
			this.buttonRefresh_Process.TabIndex = 6;
			this.buttonRefresh_Process.Text = "Refresh";
			this.TTips.SetToolTip(this.buttonRefresh_Process, "Refresh list");
			this.buttonRefresh_Process.UseVisualStyleBackColor = false;
			this.buttonRefresh_Process.Click += new System.EventHandler(this.buttonRefresh_Click);
			// 
			// buttonKill
			// 
			this.buttonKill.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.buttonKill.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonKill.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.buttonKill.Image = null;
			this.buttonKill.Location = new System.Drawing.Point(446, 320);
			this.buttonKill.Name = "buttonKill";
			this.buttonKill.Size = new System.Drawing.Size(44, 23);
			this.buttonKill.TabIndex = 7;
			this.buttonKill.Text = "Kill";
			this.TTips.SetToolTip(this.buttonKill, "Kill process from memory [Del]");
			this.buttonKill.UseVisualStyleBackColor = false;
			this.buttonKill.Click += new System.EventHandler(this.buttonKill_Click);
			// 
			// buttonDetailsProcess
			// 
			this.buttonDetailsProcess.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			this.buttonDetailsProcess.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonDetailsProcess.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.buttonDetailsProcess.Image = null;
			this.buttonDetailsProcess.Location = new System.Drawing.Point(10, 320);
			this.buttonDetailsProcess.Name = "buttonDetailsProcess";
			this.buttonDetailsProcess.Size = new System.Drawing.Size(75, 23);
			this.buttonDetailsProcess.TabIndex = 5;
			this.buttonDetailsProcess.Text = "Details";
			this.TTips.SetToolTip(this.buttonDetailsProcess, "View details [Enter]");
			this.buttonDetailsProcess.UseVisualStyleBackColor = false;
			this.buttonDetailsProcess.Click += new System.EventHandler(this.buttonDetails_Click);
			// 
			// timerStatus
			// 
			this.timerStatus.Enabled = true;
			this.timerStatus.Interval = 1000;
			this.timerStatus.Tick += new System.EventHandler(this.timerStatus_Tick);
			// 
			// buttonXP_Remove
			// 
			this.buttonXP_Remove.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.buttonXP_Remove.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXP_Remove.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.buttonXP_Remove.Image = null;
			this.buttonXP_Remove.Location = new System.Drawing.Point(376, 320);
			this.buttonXP_Remove.Name = "buttonXP_Remove";
			this.buttonXP_Remove.Size = new System.Drawing.Size(64, 23);
			this.buttonXP_Remove.TabIndex = 8;
			this.buttonXP_Remove.Text = "Delete";
			this.TTips.SetToolTip(this.buttonXP_Remove, "Detele process from your computer");
			this.buttonXP_Remove.UseVisualStyleBackColor = false;
			this.buttonXP_Remove.Click += new System.EventHandler(this.buttonXP_Remove_Click);
			// 
			// transparentLabel6
			// 
			this.transparentLabel6.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.transparentLabel6.BackColor = System.Drawing.Color.Transparent;
			this.transparentLabel6.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.transparentLabel6.Location = new System.Drawing.Point(10, 4);
			this.transparentLabel6.Name = "transparentLabel6";
			this.transparentLabel6.Size = new System.Drawing.Size(480, 16);
			this.transparentLabel6.TabIndex = 27;
			this.transparentLabel6.Text = "Processes that are currently running in your system...";
			this.transparentLabel6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.transparentLabel6.TransparentBk = true;
			// 
			// contextMenuStripProcess
			// 
			this.contextMenuStripProcess.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.startTimeToolStripMenuItem,
				this.toolStripMenuItem1,
				this.bringToFrontToolStripMenuItem,
				this.detailsToolStripMenuItem,
				this.setPriorityToolStripMenuItem,
				this.toolStripMenuItem2,
				this.killProcessToolStripMenuItem,
				this.killAndDeleteToolStripMenuItem});
			this.contextMenuStripProcess.Name = "contextMenuStripProcess";
			this.contextMenuStripProcess.Size = new System.Drawing.Size(229, 170);
			// 
			// startTimeToolStripMenuItem
			// 
			this.startTimeToolStripMenuItem.Enabled = false;
			this.startTimeToolStripMenuItem.Name = "startTimeToolStripMenuItem";
			this.startTimeToolStripMenuItem.Size = new System.Drawing.Size(228, 22);
			this.startTimeToolStripMenuItem.Text = "Started at: 18:01 11.01.2005";
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(225, 6);
			// 
			// bringToFrontToolStripMenuItem
			// 
			this.bringToFrontToolStripMenuItem.Name = "bringToFrontToolStripMenuItem";
			this.bringToFrontToolStripMenuItem.Size = new System.Drawing.Size(228, 22);
			this.bringToFrontToolStripMenuItem.Text = "Bring to &Front";
			this.bringToFrontToolStripMenuItem.Click += new System.EventHandler(this.bringToFrontToolStripMenuItem_Click);
			// 
			// detailsToolStripMenuItem
			// 
			this.detailsToolStripMenuItem.Name = "detailsToolStripMenuItem";
			this.detailsToolStripMenuItem.Size = new System.Drawing.Size(228, 22);
			this.detailsToolStripMenuItem.Text = "Process &Details";
			this.detailsToolStripMenuItem.Click += new System.EventHandler(this.detailsToolStripMenuItem_Click);
			// 
			// setPriorityToolStripMenuItem
			// 
			this.setPriorityToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.realtimeToolStripMenuItem,
				this.highToolStripMenuItem,
				this.aboveNormalToolStripMenuItem,
				this.normalToolStripMenuItem,
				this.belowNormalToolStripMenuItem,
				this.idleToolStripMenuItem});
			this.setPriorityToolStripMenuItem.Name = "setPriorityToolStripMenuItem";
			this.setPriorityToolStripMenuItem.Size = new System.Drawing.Size(228, 22);
			this.setPriorityToolStripMenuItem.Text = "Set &Priority";
			// 
			// realtimeToolStripMenuItem
			// 
			this.realtimeToolStripMenuItem.Name = "realtimeToolStripMenuItem";
			this.realtimeToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.realtimeToolStripMenuItem.Text = "&Realtime";
			this.realtimeToolStripMenuItem.Click += new System.EventHandler(this.realtimeToolStripMenuItem_Click);
			// 
			// highToolStripMenuItem
			// 
			this.highToolStripMenuItem.Name = "highToolStripMenuItem";
			this.highToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.highToolStripMenuItem.Text = "&High";
			this.highToolStripMenuItem.Click += new System.EventHandler(this.highToolStripMenuItem_Click);
			// 
			// aboveNormalToolStripMenuItem
			// 
			this.aboveNormalToolStripMenuItem.Name = "aboveNormalToolStripMenuItem";
			this.aboveNormalToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.aboveNormalToolStripMenuItem.Text = "&AboveNormal";
			this.aboveNormalToolStripMenuItem.Click += new System.EventHandler(this.aboveNormalToolStripMenuItem_Click);
			// 
			// normalToolStripMenuItem
			// 
			this.normalToolStripMenuItem.Name = "normalToolStripMenuItem";
			this.normalToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.normalToolStripMenuItem.Text = "&Normal";
			this.normalToolStripMenuItem.Click += new System.EventHandler(this.normalToolStripMenuItem_Click);
			// 
			// belowNormalToolStripMenuItem
			// 
			this.belowNormalToolStripMenuItem.Name = "belowNormalToolStripMenuItem";
			this.belowNormalToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.belowNormalToolStripMenuItem.Text = "&BelowNormal";
			this.belowNormalToolStripMenuItem.Click += new System.EventHandler(this.belowNormalToolStripMenuItem_Click);
			// 
			// idleToolStripMenuItem
			// 
			this.idleToolStripMenuItem.Name = "idleToolStripMenuItem";
			this.idleToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.idleToolStripMenuItem.Text = "&Idle";
			this.idleToolStripMenuItem.Click += new System.EventHandler(this.idleToolStripMenuItem_Click);
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(225, 6);
			// 
			// killProcessToolStripMenuItem
			// 
			this.killProcessToolStripMenuItem.Name = "killProcessToolStripMenuItem";
			this.killProcessToolStripMenuItem.Size = new System.Drawing.Size(228, 22);
			this.killProcessToolStripMenuItem.Text = "&Kill Process";
			this.killProcessToolStripMenuItem.Click += new System.EventHandler(this.killProcessToolStripMenuItem_Click);
			// 
			// killAndDeleteToolStripMenuItem
			// 
			this.killAndDeleteToolStripMenuItem.Name = "killAndDeleteToolStripMenuItem";
			this.killAndDeleteToolStripMenuItem.Size = new System.Drawing.Size(228, 22);
			this.killAndDeleteToolStripMenuItem.Text = "Kill and &Delete";
			this.killAndDeleteToolStripMenuItem.Click += new System.EventHandler(this.killAndDeleteToolStripMenuItem_Click);
			// 
			// FrameProcessList
			// 
			this.Controls.Add(this.transparentLabel6);
			this.Controls.Add(this.buttonXP_Remove);
			this.Controls.Add(this.listViewProcess);
			this.Controls.Add(this.buttonDetailsProcess);
			this.Controls.Add(this.buttonRefresh_Process);
			this.Controls.Add(this.buttonKill);
			this.Name = "FrameProcessList";
			this.Size = new System.Drawing.Size(500, 350);
			this.Load += new System.EventHandler(this.FrameProcessList_Load);
			this.Resize += new System.EventHandler(this.FrameProcessList_Resize);
			this.contextMenuStripProcess.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Returns in stPath the executable path of the first WMI process whose Name matches the
		/// first selected row's name, ignoring case. With no selection, or no match, stPath stays
		/// empty. If two processes share the name, the first one enumerated wins.
		/// </summary>
		public void GetCurrentProcessPath(out string stPath)
		{
			stPath="";
			if(listViewProcess.SelectedItems.Count==0)return;
			int iItem = listViewProcess.SelectedItems[0].Index; 
			string image=listViewProcess.Items[iItem].SubItems[0].Text;
			ManagementClass processes = new ManagementClass("Win32_Process");
			ManagementObjectCollection processcollection = processes.GetInstances();						
			foreach (ManagementObject proc in processcollection)			
			{
				string exe=proc.Properties["Name"].Value.ToString();
				if(String.Compare(exe,image,true)==0)
				{
                    // A match without an ExecutablePath ends the search with stPath empty; later
                    // processes of the same name are not tried.
                    if(proc.Properties["ExecutablePath"].Value==null)break;
					stPath=proc.Properties["ExecutablePath"].Value.ToString();					
					break;
				}
			}
			processcollection.Dispose();
			processes.Dispose();
			processes=null;
		}
		/// <summary>
		/// Kills the selected rows by name rather than PID, after the parent's confirmation prompt.
		/// It then starts a refresh.
		/// </summary>
		private void KillProcess()
		{
			if(listViewProcess.SelectedItems.Count==0)return;
			WinFortress win = (WinFortress)this.ParentForm;
			bool bOk=win.IsQuestionShowOk("Kill Process","Are you sure that you want to kill:\n",this.listViewProcess);
			if(!bOk)return;
			string[] szName = new string[listViewProcess.SelectedItems.Count];
			for(int i=0;i<this.listViewProcess.SelectedItems.Count;i++)
			{
				szName[i]=listViewProcess.SelectedItems[i].Text;
			}			
			win.KillProcess(szName);		
			ProcListInit();

		}
		/// <summary>
		/// Copies the selected rows' PIDs from their ProcessData tags into m_iArrPID, then runs the
		/// kill menu handler under m_bLock.
		/// </summary>
		private void KillProcess_Locked()
		{
			if(m_bLock)return;
			m_bLock=true;
			m_iArrPID.Clear();
			for(int i=0;i<listViewProcess.SelectedItems.Count;i++)
			{
                ProcessData pdata = (ProcessData)listViewProcess.SelectedItems[i].Tag;
				m_iArrPID.Add(pdata.PID);
			}
			// The null sender makes the kill handler name listViewProcess's selection in its
			// confirmation.
			this.killProcessToolStripMenuItem_Click(null,null);
			m_bLock=false;		
		}
	// UI METHODS

		private void listViewProcess_DoubleClick(object sender, System.EventArgs e)
		{
			this.buttonDetails_Click(sender,null);
		}

		private void listViewProcess_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Delete acts as the Kill button and Return as Details, so both keys go through the
			// m_bLock guard.
			if(e.KeyCode==Keys.Delete)
			{
				this.buttonKill_Click(sender,null);
				
			}
			if(e.KeyCode==Keys.Return)
				this.buttonDetails_Click(sender,null);
		}

		/// <summary>
		/// Shows the details dialog modally under m_bLock, then disposes it.
		/// </summary>
		private void buttonDetails_Click(object sender, System.EventArgs e)
		{
			if(m_bLock)return;
			m_bLock=true;
			FormProcessDetail formproc = new FormProcessDetail();
			formproc.Owner = this.ParentForm;
			formproc.ShowCurrentItem();
			formproc.ShowDialog();
			formproc.Dispose();
			formproc=null;
			m_bLock=false;
		}

		private void buttonRefresh_Click(object sender, System.EventArgs e)
		{
			ProcListInit();
		}

		private void buttonKill_Click(object sender, System.EventArgs e)
		{
			KillProcess_Locked();
		}
		/// <summary>
		/// Starts a background rebuild of the list. If a previous rebuild thread is still alive,
		/// the request is dropped rather than queued.
		/// </summary>
		private void ProcListInit()
		{
			if(m_threadRefresh!=null)
				if(m_threadRefresh.IsAlive)return;
			System.Threading.ThreadStart ts= new System.Threading.ThreadStart(this.ProcListInitThread);
			m_threadRefresh = new System.Threading.Thread(ts);
			// As a background thread it does not keep the application alive on exit.
			m_threadRefresh.IsBackground =true;				
			m_threadRefresh.Start();
		}

		private void ProcListInitThread()
		{
			WinFortress win = (WinFortress)this.ParentForm;
			ManagementClass processes = new ManagementClass("Win32_Process");
			ManagementObjectCollection processcollection = processes.GetInstances();
			// One string per column, reused for each process and reset to empty at the top of each
			// pass, so no text carries over from the previous process.
			string[] szText = new string[listViewProcess.Columns.Count];
			// The selection is saved as an index before clearing and restored after sorting. It is
			// restored by position, not by process, so after a re-sort it can land on another row.
			int iSelected = ListviewManagerThreadSafe.GetSelectedItem(this,listViewProcess);
			ListviewManagerThreadSafe.BeginUpdate(this,listViewProcess);
			ListviewManagerThreadSafe.ClearItems(this,listViewProcess);			
			foreach (ManagementObject proc in processcollection)			
			{
				for(int i=0;i<listViewProcess.Columns.Count;i++)
				{
					szText[i]=string.Empty;
				}
				szText[0]=proc.Properties["Name"].Value.ToString();
				// The idle and System entries are left out of the list.
				if(String.Compare(szText[0],"System Idle Process",true)==0)continue;
				if(String.Compare(szText[0],"System",true)==0)continue;

				string stExePath=string.Empty;
				// Everything that adds a row is inside this check, so processes whose
				// ExecutablePath WMI reports as null are not listed at all.
				if(proc.Properties["ExecutablePath"].Value!=null)
				{
					if(proc.Properties["ExecutablePath"].Value!=null)
						stExePath=proc.Properties["ExecutablePath"].Value.ToString();
				
					System.Diagnostics.FileVersionInfo fileversioninfo=null;
					// Version-info errors are swallowed. The description and company cells then
					// stay empty and become Unknown below.
					try
					{
						if(stExePath.Length>0)
							fileversioninfo=System.Diagnostics.FileVersionInfo.GetVersionInfo(stExePath);
					}
					catch
					{

					}
					if(fileversioninfo!=null)
					{
						szText[1]=fileversioninfo.FileDescription;
						szText[2]=fileversioninfo.CompanyName;
					}

					// Empty cells become Unknown, while a null FileDescription or CompanyName
					// stays null. For example, a file whose version info has an empty CompanyName
					// shows Unknown in the Company column.
					for(int i=0;i<listViewProcess.Columns.Count;i++)
					{
						if(szText[i]!=null && szText[i].Length==0)
						{
							szText[i]="Unknown";
						}
					}
					// WMI returns ProcessId as a boxed uint, so it must be unboxed as uint before
					// the cast to int.
					uint nPID=(uint)proc.Properties["ProcessId"].Value;
                    ProcessData pdata = new ProcessData();
                    pdata.Description = szText[1];
                    pdata.Exe = szText[0];
                    pdata.Path = stExePath;
                    pdata.PID=(int)nPID;
					ListViewItem lvItem = new ListViewItem(szText);
                    lvItem.Tag = pdata;
					int imgIndex;
					// SHGFI_SYSICONINDEX | SHGFI_USEFILEATTRIBUTES
					if(win.GetIcon(stExePath, Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_USEFILEATTRIBUTES, out imgIndex))
					{
						lvItem.ImageIndex = (int) imgIndex;
					}

					ListviewManagerThreadSafe.AddListViewItem(this,listViewProcess,lvItem);
				}
			}
			
			// Sorting happens before EndUpdate and the selection is restored last, so the saved
			// index applies to the sorted order.
			ListviewManagerThreadSafe.Sort(this,listViewProcess);
			ListviewManagerThreadSafe.EndUpdate(this,listViewProcess);
			ListviewManagerThreadSafe.SetSelectedItem(this,listViewProcess,iSelected);
			// The WMI objects are disposed only after the list is finished, since the loop above
			// reads their properties.
			foreach (ManagementObject proc in processcollection)
				proc.Dispose();
			processcollection.Dispose();
			processes.Dispose();
			processes=null;			
		}
		/// <summary>
		/// Lets ShowProcessCount call itself back through Invoke when it runs off the UI thread.
		/// </summary>
		delegate void ShowProcessCountCallback (int iProcCount);
		private void timerStatus_Tick(object sender, System.EventArgs e)
		{
			Init();
		}
		
		/// <summary>
		/// Resets the parent's process-count label to zero.
		/// </summary>
		public void PreInit()
		{
			WinFortress win = (WinFortress)this.ParentForm;
			ToolStripStatusLabel lbl=win.tsslProcesses;
			lbl.Text = String.Format("Processes: {0}", 0);
		}
		/// <summary>
		/// Counts processes, shows the count, and rebuilds only when it differs from the last
		/// count. For example, going from 57 to 58 starts a refresh, while a start and an exit
		/// within one tick leave 57 and no refresh.
		/// </summary>
		public void Init()
		{
			int iProcCount = System.Diagnostics.Process.GetProcesses().Length;
			ShowProcessCount(iProcCount);
			if (iProcCount != m_iCurrentProcCount)
			{
				ProcListInit();
				m_iCurrentProcCount = iProcCount;
			}
		}
		/// <summary>
		/// Writes the count into the parent's status label, marshalling to the UI thread with
		/// Invoke when called from elsewhere.
		/// </summary>
		private void ShowProcessCount(int iProcCount)
		{
			if (this.InvokeRequired)
			{
				ShowProcessCountCallback d = new ShowProcessCountCallback(ShowProcessCount);
				this.Invoke(d, new object[] { iProcCount });
			}
			else
			{			
				WinFortress win = (WinFortress)this.ParentForm;
				ToolStripStatusLabel lbl=win.tsslProcesses;
				lbl.Text = String.Format("Processes: {0}", iProcCount);
			}
		}

		/// <summary>
		/// Gathers the selected PIDs and runs kill-and-delete under m_bLock. Its null sender makes
		/// the prompt name listViewProcess's selection.
		/// </summary>
		private void buttonXP_Remove_Click(object sender, System.EventArgs e)
		{
			if(m_bLock)return;
			m_bLock=true;
			m_iArrPID.Clear();
			for(int i=0;i<listViewProcess.SelectedItems.Count;i++)
			{
				ProcessData pdata=(ProcessData)listViewProcess.SelectedItems[i].Tag;
				m_iArrPID.Add(pdata.PID);
			}
			killAndDeleteToolStripMenuItem_Click(null,null);			
			m_bLock=false;	
		}
		/// <summary>
		/// The details, kill and delete buttons are usable only while at least one row is selected.
		/// </summary>
		private void listViewProcess_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			bool bEnabled=true;
			if(listViewProcess.SelectedItems.Count==0)
				bEnabled=false;
			this.buttonDetailsProcess.Enabled=bEnabled;
			this.buttonKill.Enabled=bEnabled;
			this.buttonXP_Remove.Enabled=bEnabled;
		}

		/// <summary>
		/// Attaches WinFortress's shared small image list, so the icon indices from GetIcon display
		/// in this list.
		/// </summary>
		private void FrameProcessList_Load(object sender, System.EventArgs e)
		{
			Win32.SendMessage(listViewProcess.Handle,Win32.LVM_SETIMAGELIST,Win32.LVSIL_SMALL,WinFortress.m_ipImageListSmall);
		}

		/// <summary>
		/// Recolours the list background and the four buttons from the parent's skin settings, read
		/// as ARGB integers.
		/// </summary>
		public void LoadSkin()
		{
			WinFortress win = (WinFortress)this.ParentForm;
			// Setup colors..
			listViewProcess.BackColor = System.Drawing.Color.FromArgb((int)win.SkinConfig.iColBk);
			Color clrButton=System.Drawing.Color.FromArgb((int)win.SkinConfig.iColButtonBk);
			buttonDetailsProcess.BackColor=clrButton;
			buttonRefresh_Process.BackColor=clrButton;
			buttonXP_Remove.BackColor=clrButton;
			buttonKill.BackColor=clrButton;
		}

		private void FrameProcessList_Resize(object sender, System.EventArgs e)
		{
			// Resize can fire before the frame is placed on a form; the parent is needed for the
			// column widths.
			if(this.ParentForm==null)return;
			// resize listview columns..
			WinFortress win = (WinFortress)this.ParentForm;
			win.ChangeListViewColumnWidth(this.listViewProcess);
		}

		/// <summary>
		/// Only a right-button release opens the menu, for the PIDs of all selected rows.
		/// </summary>
		private void listViewProcess_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button!=MouseButtons.Right)return;
			ArrayList arrPid = new ArrayList();
			for(int i=0;i<listViewProcess.SelectedItems.Count;i++)
			{
				ProcessData pdata=(ProcessData)listViewProcess.SelectedItems[i].Tag;
				arrPid.Add(pdata.PID);
			}
			ShowContextMenu((Control)sender,arrPid);
		}

	/// <summary>
	/// Makes the given PID list the working list and opens the menu at the cursor, converted to the
	/// control's client coordinates. Later handlers clear that same list. With no PIDs, no menu is
	/// shown.
	/// </summary>
	public void ShowContextMenu(Control control,ArrayList iArrPid)
	{
		m_iArrPID.Clear();
		if(iArrPid.Count==0)return;
		m_iArrPID=iArrPid;
		m_lvMenu=(ListView)control;
		this.UpdateMenu();
		this.contextMenuStripProcess.Show(control,control.PointToClient(System.Windows.Forms.Cursor.Position));
	}
	/// <summary>
	/// Resets every item to disabled and unchecked, then re-enables items step by step for a single
	/// PID. Each early return leaves the rest disabled.
	/// </summary>
	private void UpdateMenu()
	{
		startTimeToolStripMenuItem.Text = "multi-select";

			detailsToolStripMenuItem.Enabled = false;
			bringToFrontToolStripMenuItem.Enabled = false;
			setPriorityToolStripMenuItem.Enabled = false;
			killProcessToolStripMenuItem.Enabled = false;
			killAndDeleteToolStripMenuItem.Enabled = false;
		
			realtimeToolStripMenuItem.Checked = false;
			highToolStripMenuItem.Checked = false;
			aboveNormalToolStripMenuItem.Checked = false;
			normalToolStripMenuItem.Checked = false;
			belowNormalToolStripMenuItem.Checked = false;
			idleToolStripMenuItem.Checked = false;
		
			// With several PIDs every action stays disabled and the first item reads multi-select.
			if (m_iArrPID.Count > 1)
			{
				return;
			}


		System.Diagnostics.Process process = null;
		try
		{
			// GetProcessById throws for a PID that no longer runs; the catch leaves process null.
			process = System.Diagnostics.Process.GetProcessById((int)m_iArrPID[0]);
		}
		catch {}


		if (process == null)
		{
			startTimeToolStripMenuItem.Text = "process not found";
			return;
		}
		

		killProcessToolStripMenuItem.Enabled = true;
		killAndDeleteToolStripMenuItem.Enabled = true;		
		

		DateTime startTime = DateTime.Now;
		try
		{
			// Reading MainModule throws for processes whose modules can't be read, so such
			// processes show time not set, even if their start time could be read.
			System.Diagnostics.ProcessModule pm = process.MainModule;
			startTime = process.StartTime;
			startTimeToolStripMenuItem.Text = "Started at: " + startTime.ToShortTimeString() + " " + startTime.ToShortDateString();
		}
		catch
		{
			startTimeToolStripMenuItem.Text = "Started at: [time not set]";
		}

	
		// PID 0 can still be killed, but bring-to-front, details and priority stay disabled.
		if (m_iArrPID.Count == 1 && (int)m_iArrPID[0] == 0)
		{
			return;
		}
		bringToFrontToolStripMenuItem.Enabled	 = true;
		detailsToolStripMenuItem.Enabled = true;

		if (process.BasePriority == 0)
		{
			// process.BasePriority == 0 means system process or user process
			// can not change the priority

			return;
		}
		setPriorityToolStripMenuItem.Enabled = true;
		
		// Exactly one priority item gets checked, for the current class; the others keep the
		// unchecked state set above.
		if (process.PriorityClass == System.Diagnostics.ProcessPriorityClass.RealTime)
		{
			realtimeToolStripMenuItem.Checked = true;
			return;
		}
		if (process.PriorityClass == System.Diagnostics.ProcessPriorityClass.High)
		{
			highToolStripMenuItem.Checked = true;
			return;
		}
		if (process.PriorityClass == System.Diagnostics.ProcessPriorityClass.AboveNormal)
		{
			aboveNormalToolStripMenuItem.Checked = true;
			return;
		}
		if (process.PriorityClass == System.Diagnostics.ProcessPriorityClass.Normal)
		{
			normalToolStripMenuItem.Checked = true;
			return;
		}
		if (process.PriorityClass == System.Diagnostics.ProcessPriorityClass.BelowNormal)
		{
			belowNormalToolStripMenuItem.Checked = true;
			return;
		}
		if (process.PriorityClass == System.Diagnostics.ProcessPriorityClass.Idle)
		{
			idleToolStripMenuItem.Checked = true;
			return;
		}

		}
		/// <summary>
		/// Opens the single-process detail dialog for the first working PID, using the filename and
		/// name the parent resolves. It returns quietly if the PID can't be resolved.
		/// </summary>
		public void menuItemDetails_Click(object sender, System.EventArgs e)
		{
			if(m_iArrPID.Count==0)return;
			WinFortress fo = (WinFortress)this.ParentForm;
			WinFortress.CProcessID cp;
			bool bOk= fo.GetProcessByID((int)m_iArrPID[0],out cp);
			if(!bOk)return;
			FormOneProcDetail proc = new FormOneProcDetail();
			proc.Owner = this.ParentForm;
			proc.Filename = cp.m_stFilename;
			proc.ExeName = cp.m_stName;
			proc.ShowDialog();
			proc.Dispose();
			proc = null;
		}

		/// <summary>
		/// Applies the class to each working PID that still runs and has a nonzero base priority,
		/// then clears the list.
		/// </summary>
		private void SetProcessPriority(System.Diagnostics.ProcessPriorityClass priority)
		{
			if(m_iArrPID.Count==0)return;
			for(int i=0;i<m_iArrPID.Count;i++)
			{
				int iPid = (int)m_iArrPID[i];
				System.Diagnostics.Process proc;
				// A PID that has exited is skipped.
				try { proc = System.Diagnostics.Process.GetProcessById(iPid); }
				catch (ArgumentException) { continue; }
			// Processes with base priority 0 are skipped silently.
			if (proc.BasePriority != 0)
			{
				// process.BasePriority == 0 means system process or user process
				// can not change the priority

				if (proc != null)
				{
					proc.PriorityClass = priority;
				}
			} 
			}
			m_iArrPID.Clear();
		}

		private void bringToFrontToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if(m_iArrPID.Count==0)return;
			System.Diagnostics.Process proc;
			// The process may have exited since the menu opened.
			try { proc = System.Diagnostics.Process.GetProcessById((int)m_iArrPID[0]); }
			catch (ArgumentException) { return; }
			// A process without a main window handle gets a warning instead.
			if (proc.MainWindowHandle == IntPtr.Zero)
				MessageBox.Show("No visible windows found for this process", "Warning");
			else
				Win32.SetForegroundWindow(proc.MainWindowHandle);
			m_iArrPID.Clear();
		}

		/// <summary>
		/// Same as menuItemDetails_Click; the working list is left as it is.
		/// </summary>
		private void detailsToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if(m_iArrPID.Count==0)return;
			WinFortress fo = (WinFortress)this.ParentForm;
			WinFortress.CProcessID cp;
			bool bOk= fo.GetProcessByID((int)m_iArrPID[0],out cp);
			if(!bOk)return;
			FormOneProcDetail proc = new FormOneProcDetail();
			proc.Owner = this.ParentForm;
			proc.Filename = cp.m_stFilename;
			proc.ExeName = cp.m_stName;
			proc.ShowDialog();
			proc.Dispose();
			proc=null;
		}

		private void realtimeToolStripMenuItem_Click(object sender, System.EventArgs e)
		{

			this.SetProcessPriority(System.Diagnostics.ProcessPriorityClass.RealTime);
		}

		private void highToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.SetProcessPriority(System.Diagnostics.ProcessPriorityClass.High);
		}

		private void aboveNormalToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.SetProcessPriority(System.Diagnostics.ProcessPriorityClass.AboveNormal);
		}

		private void normalToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.SetProcessPriority(System.Diagnostics.ProcessPriorityClass.Normal);
		}

		private void belowNormalToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.SetProcessPriority(System.Diagnostics.ProcessPriorityClass.BelowNormal);
		}

		private void idleToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.SetProcessPriority(System.Diagnostics.ProcessPriorityClass.Idle);
		}

		/// <summary>
		/// Confirms once, then kills each working PID the parent can still resolve, clears the list
		/// and starts a refresh.
		/// </summary>
		private void killProcessToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if(m_iArrPID.Count==0)return;
			WinFortress win = (WinFortress)this.ParentForm;
			// A null sender comes from the button paths, whose PIDs came from listViewProcess.
			// Otherwise the prompt names the list the menu was opened on.
			bool bOk=win.IsQuestionShowOk("Kill process","Are you sure that you want to kill:\n",sender == null ? listViewProcess : m_lvMenu);
			if(!bOk)return;
			for(int i=0;i<m_iArrPID.Count;i++)
			{
				int iPid = (int)m_iArrPID[i];
				WinFortress.CProcessID  p;
				bool bOkProc= win.GetProcessByID(iPid,out p);
				// A vanished PID is skipped; the remaining ones are still killed.
				if(!bOkProc)continue;
				win.KillProcess(iPid);
			}
			m_iArrPID.Clear();
			ProcListInit();
		}

		/// <summary>
		/// Like the kill handler, but after each kill it also renames and deletes the process's
		/// file.
		/// </summary>
		private void killAndDeleteToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if(m_iArrPID.Count==0)return;
			WinFortress win = (WinFortress)this.ParentForm;
			bool bOk=win.IsQuestionShowOk("Kill process and delete","Are you sure that you want to kill and delete:\n",sender == null ? listViewProcess : m_lvMenu);
			if(!bOk)return;
			for(int i=0;i<m_iArrPID.Count;i++)
			{
				int iPid = (int)m_iArrPID[i];
				WinFortress.CProcessID cp;
				bool bOkProc=win.GetProcessByID(iPid,out cp);
				// A PID that can no longer be resolved is skipped; later PIDs are still killed and
				// deleted.
				if(!bOkProc)continue;
                win.KillProcess(iPid);
				// With no directory separator in the stored filename nothing is moved or deleted,
				// though the process has already been killed.
				int iPos = cp.m_stFilename.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
				if(iPos>=0)
				{					
					string filename = cp.m_stFilename.Substring(iPos+1);

					// The file is renamed with a ~ prefix in the same folder, then deleted: for
					// example, C:\Apps\tool.exe becomes C:\Apps\~tool.exe.
					string stMove = cp.m_stFilename.Substring(0,iPos+1)+"~"+filename;
					try
					{
						System.IO.File.Move(cp.m_stFilename,stMove);
						// The delete runs only if the rename succeeded. Either failure shows the
						// exception message, and the loop goes on to the next PID.
						System.IO.File.Delete(stMove);
					}
					catch(Exception ex)
					{
						MessageBox.Show(ex.Message,"Can't delete file");
					}
				}
			}
			m_iArrPID.Clear();
			ProcListInit();
		}
	}
	public partial class ProcessData
	{
        /// <summary>
        /// Returns the part of the Path member after its last backslash. For example,
        /// C:\Windows\notepad.exe gives notepad.exe, and a path without a backslash is returned
        /// whole, because LastIndexOf gives -1 and Substring starts at 0.
        /// </summary>
        public string Filename
        {
            get
            {
                int iPos = Path.LastIndexOf('\\');
                return(Path.Substring(iPos + 1));
            }
        }
	}
}
