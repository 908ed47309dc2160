/*
 * A WinForms panel that lists the Windows services found through the WMI Win32_Service class and
 * lets the user view details, refresh the list or delete a service. Loading runs on one background
 * thread started by ServicesInit. That thread fills the list through ListviewManagerThreadSafe and
 * updates the status-bar count through Invoke. A reload is triggered by the Refresh button, the
 * one-minute timer, a details dialog that reports a change, and a delete. Several handlers cast
 * ParentForm to WinFortress, so the frame must be hosted by that window.
 */
#region Namespace Inclusions

using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Management;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

#endregion

namespace WinFortress{
    public class FrameServices : WCLPro.TransparentFrame{
		#region Class Variables

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The single loader thread. ServicesInit checks it to avoid overlapping loads, and Dispose
		/// kills it.
		/// </summary>
		private Thread m_threadService;
			
		#endregion

		#region Window Items

		private WCLPro.ButtonXP btn_Service_Details;
		private WCLPro.ListViewPro LV_Services;
		private System.Windows.Forms.ColumnHeader ch_Name;
		private System.Windows.Forms.ColumnHeader ch_Description;
		private System.Windows.Forms.ColumnHeader ch_Status;
		private System.Windows.Forms.ColumnHeader ch_Startup;
		private WCLPro.ButtonXP btn_Service_Refresh;
		private System.Windows.Forms.Timer timerStatus;
		private WCLPro.ButtonXP btn_Service_Delete;
		private WCLPro.TransparentLabel transparentLabel6;
		private System.Windows.Forms.ToolTip TTips;	
		
		#endregion

		#region Dispose And Init Form

		/// <summary>
		/// The timer is stopped before the thread is killed, so a tick cannot start a new load
		/// during teardown. The small image list that Load attached is then detached from the list
		/// view.
		/// </summary>
		protected override void Dispose( bool disposing ){
			if( disposing && (components != null) ){
				// Stop the page refresh timers...
				timerStatus.Enabled=false;
				GenericSupport.KillThread(ref m_threadService);
                if (LV_Services != null){ Win32.SendMessage(LV_Services.Handle, Win32.LVM_SETIMAGELIST, Win32.LVSIL_SMALL, IntPtr.Zero); }
				components.Dispose();
			}
			base.Dispose( disposing );
		}
        /// <summary>
        /// The timer is enabled here with a 60000 ms interval, so it ticks every minute from
        /// creation, even if Init is never called.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.btn_Service_Details = new WCLPro.ButtonXP();
            this.LV_Services = new WCLPro.ListViewPro();
            this.ch_Name = new System.Windows.Forms.ColumnHeader();
            this.ch_Description = new System.Windows.Forms.ColumnHeader();
            this.ch_Status = new System.Windows.Forms.ColumnHeader();
            this.ch_Startup = new System.Windows.Forms.ColumnHeader();
            this.btn_Service_Refresh = new WCLPro.ButtonXP();
            this.timerStatus = new System.Windows.Forms.Timer(this.components);
            this.btn_Service_Delete = new WCLPro.ButtonXP();
            this.transparentLabel6 = new WCLPro.TransparentLabel();
            this.TTips = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // btn_Service_Details
            // 
            this.btn_Service_Details.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btn_Service_Details.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btn_Service_Details.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btn_Service_Details.Image = null;
            this.btn_Service_Details.Location = new System.Drawing.Point(10, 320);
            this.btn_Service_Details.Name = "btn_Service_Details";
            this.btn_Service_Details.Size = new System.Drawing.Size(75, 23);
            this.btn_Service_Details.TabIndex = 4;
            this.btn_Service_Details.Text = "Details";
            this.TTips.SetToolTip(this.btn_Service_Details, "View detalis");
            this.btn_Service_Details.UseVisualStyleBackColor = false;
            this.btn_Service_Details.Click += new System.EventHandler(this.btn_Service_Details_Click);
            // 
            // LV_Services
            // 
            this.LV_Services.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.LV_Services.BackColor = System.Drawing.Color.WhiteSmoke;
            this.LV_Services.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ch_Name,
            this.ch_Description,
            this.ch_Status,
            this.ch_Startup});
            this.LV_Services.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.LV_Services.FullRowSelect = true;
            this.LV_Services.HideSelection = false;
            this.LV_Services.Location = new System.Drawing.Point(8, 24);
            this.LV_Services.MultiSelect = false;
            this.LV_Services.Name = "LV_Services";
            this.LV_Services.Size = new System.Drawing.Size(484, 292);
            this.LV_Services.TabIndex = 3;
            this.LV_Services.UseCompatibleStateImageBehavior = false;
            this.LV_Services.View = System.Windows.Forms.View.Details;
            this.LV_Services.DoubleClick += new System.EventHandler(this.LV_Services_DoubleClick);
            this.LV_Services.SelectedIndexChanged += new System.EventHandler(this.LV_Services_SelectedIndexChanged);
            this.LV_Services.MouseUp += new System.Windows.Forms.MouseEventHandler(this.LV_Services_MouseUp);
            this.LV_Services.KeyDown += new System.Windows.Forms.KeyEventHandler(this.LV_Services_KeyDown);
            // 
            // ch_Name
            // 
            this.ch_Name.Text = "Name";
            this.ch_Name.Width = 112;
            // 
            // ch_Description
            // 
            this.ch_Description.Text = "Description";
            this.ch_Description.Width = 144;
            // 
            // ch_Status
            // 
            this.ch_Status.Text = "Status";
            this.ch_Status.Width = 82;
            // 
            // ch_Startup
            // 
            this.ch_Startup.Text = "Startup";
            this.ch_Startup.Width = 93;
            // 
            // btn_Service_Refresh
            // 
            this.btn_Service_Refresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btn_Service_Refresh.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btn_Service_Refresh.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btn_Service_Refresh.Image = null;
            this.btn_Service_Refresh.Location = new System.Drawing.Point(92, 320);
            this.btn_Service_Refresh.Name = "btn_Service_Refresh";
            this.btn_Service_Refresh.Size = new System.Drawing.Size(75, 23);
            this.btn_Service_Refresh.TabIndex = 5;
            this.btn_Service_Refresh.Text = "Refresh";
            this.TTips.SetToolTip(this.btn_Service_Refresh, "Refresh list");
            this.btn_Service_Refresh.UseVisualStyleBackColor = false;
            this.btn_Service_Refresh.Click += new System.EventHandler(this.btn_Service_Refresh_Click);
            // 
            // timerStatus
            // 
            this.timerStatus.Enabled = true;
            this.timerStatus.Interval = 60000;
            this.timerStatus.Tick += new System.EventHandler(this.timerStatus_Tick);
            // 
            // btn_Service_Delete
            // 
            this.btn_Service_Delete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Service_Delete.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btn_Service_Delete.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btn_Service_Delete.Image = null;
            this.btn_Service_Delete.Location = new System.Drawing.Point(416, 320);
            this.btn_Service_Delete.Name = "btn_Service_Delete";
            this.btn_Service_Delete.Size = new System.Drawing.Size(75, 23);
            this.btn_Service_Delete.TabIndex = 6;
            this.btn_Service_Delete.Text = "Delete";
            this.TTips.SetToolTip(this.btn_Service_Delete, "Delete service");
            this.btn_Service_Delete.UseVisualStyleBackColor = false;
            this.btn_Service_Delete.Click += new System.EventHandler(this.btn_Service_Delete_Click);
            // 
            // transparentLabel6
            // 
            this.transparentLabel6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.transparentLabel6.BackColor = System.Drawing.Color.Transparent;
            this.transparentLabel6.Font = new System.Drawing.Font("Tahoma", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.transparentLabel6.Location = new System.Drawing.Point(12, 4);
            this.transparentLabel6.Name = "transparentLabel6";
            this.transparentLabel6.Size = new System.Drawing.Size(480, 16);
            this.transparentLabel6.TabIndex = 25;
            this.transparentLabel6.Text = "Services that are currently installed on your system...";
            this.transparentLabel6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.transparentLabel6.TransparentBk = true;
            // 
            // FrameServices
            // 
            this.Controls.Add(this.transparentLabel6);
            this.Controls.Add(this.btn_Service_Delete);
            this.Controls.Add(this.btn_Service_Details);
            this.Controls.Add(this.LV_Services);
            this.Controls.Add(this.btn_Service_Refresh);
            this.Name = "FrameServices";
            this.Size = new System.Drawing.Size(500, 350);
            this.Load += new System.EventHandler(this.FrameServices_Load);
            this.Resize += new System.EventHandler(this.FrameServices_Resize);
            this.ResumeLayout(false);

        }
		
		#endregion

		#region Constructor

		public FrameServices(){
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Exposes the service list view typed as a plain ListView.
		/// </summary>
		public ListView lv{ get{
										return LV_Services;
									}
						  }

		#endregion

		#region Event Handlers

		/// <summary>
		/// The dialog is modal, and it is disposed explicitly because ShowDialog does not dispose
		/// it. When it sets UpdateRequred, the list is reloaded.
		/// </summary>
		private void btn_Service_Details_Click(object sender, System.EventArgs e) {
			FormServiceDetail frmDetails = new FormServiceDetail();
			frmDetails.Owner = this.ParentForm;
			frmDetails.ShowCurrentItem();
			frmDetails.ShowDialog(this);
			// Update the current frameprocess?
			if( frmDetails.UpdateRequred ){ Init(); }
			frmDetails.Dispose();
		}
		private void LV_Services_DoubleClick(object sender, System.EventArgs e) {
			btn_Service_Details_Click(sender, e);
		}
		private void LV_Services_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			// Return and Delete reuse the handlers of the Details and Delete buttons.
			if( e.KeyCode == Keys.Return ){ btn_Service_Details_Click( sender, null ); }
			if( e.KeyCode == Keys.Delete ){ btn_Service_Delete_Click( null, null) ;}
		}
		private void btn_Service_Refresh_Click(object sender, System.EventArgs e) {
			ServicesInit();
		}
		/// <summary>
		/// A request made while a load is running is dropped, not queued. The new thread is a
		/// background thread, so it does not keep the process alive on exit.
		/// </summary>
		private void ServicesInit(){
			if( m_threadService != null ){
				if( m_threadService.IsAlive ){ return; }
				m_threadService = null;
			}
			ThreadStart starter = new ThreadStart(ServicesInitThread);
			m_threadService = new Thread(starter);
			m_threadService.IsBackground = true;
			m_threadService.Start();
		}
		
		#region ServiceLoad_Details

		/// <summary>
		/// Runs off the UI thread. The count is shown before any rows are added. The previous
		/// selection is remembered by position and restored after the reload, so it selects
		/// whichever row now sits at that index.
		/// </summary>
		private void ServicesInitThread(){
			// Initialize variable...
			WinFortress winfortress = (WinFortress)this.ParentForm;
			ManagementClass MC = new ManagementClass("Win32_Service");
			ManagementObjectCollection MOC = MC.GetInstances();
			int 	iServicesCount	= MOC.Count;
			// Display services count...
			ShowServicesCount(iServicesCount);
			string[]		sbMain				= new string[LV_Services.Columns.Count];
			int				selectedItemIndex	= ListviewManagerThreadSafe.GetSelectedItem(this, LV_Services);

			ListviewManagerThreadSafe.BeginUpdate(this, LV_Services);
				// Clear all items from the current listview...
				ListviewManagerThreadSafe.ClearItems(this, LV_Services);
				// Loop through the current Instance Collection...
				foreach (ManagementObject MO in MOC) {
					string	sFullPath		= string.Empty;
					// Every cell is reset for each service. Otherwise a stopped service, which
					// leaves column 2 unset, would show the previous service's state.
					for ( int iCol=0; iCol<LV_Services.Columns.Count; iCol++ ){
						sbMain[iCol] = string.Empty;
					}
					// The Description column is filled from Caption, not from a description
					// property.
					sbMain[0] = MO.Properties["Name"].Value.ToString();
					sbMain[1] = MO.Properties["Caption"].Value.ToString();
					// Get the full path
					if( MO.Properties["PathName"].Value != null ){ sFullPath = MO.Properties["PathName"].Value.ToString(); }
					// Leave the status blank if the service is stopped...
					if( MO.Properties["State"].Value.ToString().CompareTo("Stopped") != 0 )
					{ sbMain[2] = MO.Properties["State"].Value.ToString(); }
					sbMain[3] = MO.Properties["StartMode"].Value.ToString();
					ListViewItem ServiceItem = new ListViewItem(sbMain);
					// WMI returns ProcessId as a boxed UInt32. It is stored in Tag as int because
					// LV_Services_MouseUp unboxes Tag as int, and the two types must match.
					UInt32 proc_Id = (UInt32)MO.Properties["ProcessId"].Value;
                    ServiceItem.Tag = (int)proc_Id;
					// Get the Icon (if there is one) and add it the the image list...
					int iImageIndex;
					// The returned index goes into ImageIndex only when GetIcon succeeds;
					// otherwise the row has no icon. Services without a PathName pass an empty
					// path.
					if( winfortress.GetIcon(sFullPath, Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_USEFILEATTRIBUTES, out iImageIndex) ){
						ServiceItem.ImageIndex = iImageIndex;
					}
					ListviewManagerThreadSafe.AddListViewItem(this, LV_Services, ServiceItem);
					// Each management object is released after its row is built; the collection
					// and class are released after the loop.
					MO.Dispose();
				}
				// Sorting happens before EndUpdate, so the list redraws once.
				ListviewManagerThreadSafe.Sort(this, LV_Services);
			ListviewManagerThreadSafe.EndUpdate(this, LV_Services);
			
			// Re-Select the previously selected item if there was one...
			ListviewManagerThreadSafe.SetSelectedItem(this, LV_Services, selectedItemIndex);
			// Clean up!!
			MOC.Dispose();
			if( MC != null ){ MC.Dispose(); }
	}
		
		#endregion
		/// <summary>
		/// Fires every minute. A tick that arrives while a load is still running is ignored by
		/// ServicesInit.
		/// </summary>
		private void timerStatus_Tick(object sender, System.EventArgs e) {
			Init();
		}
		// Handles Callback...
		private void ShowServicesCount( int iServicesCount ){
			// Is InvokeRequired?
			if( this.InvokeRequired ){
				// Is so, create a callback and call invoke...
				ShowServicesCountCallback cb = new FrameServices.ShowServicesCountCallback(ShowServicesCount);
				// Invoke runs this method again on the UI thread and blocks the worker until it
				// finishes. The return stops the label from being set twice.
				this.Invoke(cb, new object[] { iServicesCount });
				return;
			}
			// Grab the current statusbaritem and set the text...
			WinFortress winFortress = (WinFortress)this.ParentForm;
			ToolStripStatusLabel statusStrip = winFortress.tsslService;
			statusStrip.Text = string.Format( "Services: {0}", iServicesCount );
		}
		/// <summary>
		/// Sets the status-bar count to zero without starting a load.
		/// </summary>
		public void PreInit(){
			// Get the current status strip...
			WinFortress winFortress = (WinFortress)this.ParentForm;
			ToolStripStatusLabel statusStrip = winFortress.tsslService;
			statusStrip.Text = string.Format( "Services: {0}", 0 );
		}
	
		public void Init(){ ServicesInit(); }
		/// <summary>
		/// The service that gets deleted comes from WinFortress.GetCurrentService_Path. The
		/// selected row's text is used only in the confirmation prompt.
		/// </summary>
		private void btn_Service_Delete_Click(object sender, System.EventArgs e) {
			if( LV_Services.SelectedItems.Count == 0 ){ return; }
			string sProcName = LV_Services.SelectedItems[0].Text;

			//	Get current item details...
			string	sFullPath;
			string	sServiceName;
			ManagementObject	currentService;
			WinFortress winFortress = (WinFortress)this.ParentForm;
			winFortress.GetCurrentService_Path( out sFullPath, out sServiceName, out currentService );
			DialogResult result = MessageBox.Show( 
				string.Format("Are you sure that you want to delete '{0}'?", sProcName),
				"Delete Service", MessageBoxButtons.YesNo, MessageBoxIcon.Question );
			// With YesNo buttons, No is the only way to cancel.
			if( result == DialogResult.No )
				{ return; }
			// Call the delete method and check the result...
			int	iResult = (int)(UInt32)currentService.InvokeMethod("Delete",null);

			// Clean up object memory...
			if( currentService != null ){ currentService.Dispose(); currentService = null; }
			// Every nonzero return code from the WMI Delete method is shown as the same message.
			if( iResult != 0 ){ MessageBox.Show( "Access Denied","Delete Service"); }
		
			// The list reloads after any confirmed delete, whether it succeeded or not.
			Init();
		}
		/// <summary>
		/// Details and Delete are enabled only while a row is selected. Refresh stays enabled.
		/// </summary>
		private void LV_Services_SelectedIndexChanged(object sender, System.EventArgs e) {
			bool bEnabled = true;
			if( LV_Services.SelectedItems.Count == 0 ) { bEnabled = false; }
			// Lock or unlock the buttons...
			btn_Service_Details.Enabled = bEnabled;
			btn_Service_Delete.Enabled = bEnabled;
		}
		private void FrameServices_Load(object sender, System.EventArgs e){
			// Attaches the parent's shared small image list by handle, so the ImageIndex values
			// set during loading refer to it.
			Win32.SendMessage(LV_Services.Handle, Win32.LVM_SETIMAGELIST, Win32.LVSIL_SMALL, WinFortress.m_ipImageListSmall);
		}
		private void FrameServices_Resize(object sender, EventArgs e) {
			WinFortress winFortress = (WinFortress)this.ParentForm;
			// Column widths are worked out by the parent window.
			winFortress.ChangeListViewColumnWidth(LV_Services);
		}
		/// <summary>
		/// Only the list background and the three buttons take colours from the parent's
		/// SkinConfig. The heading label is left as it is.
		/// </summary>
		public void LoadSkin(){
			WinFortress winfortress = (WinFortress)this.ParentForm;

			Color colBack		= Color.FromArgb((int)winfortress.SkinConfig.iColBk);

			LV_Services.BackColor = colBack;
			
			// Get and assign colors for the buttons...
			Color colButtonBackColor = Color.FromArgb((int)winfortress.SkinConfig.iColButtonBk);

			btn_Service_Details.BackColor = colButtonBackColor;
			btn_Service_Refresh.BackColor = colButtonBackColor;
			btn_Service_Delete.BackColor = colButtonBackColor;
		}

		/// <summary>
		/// Only right-clicks are handled. The process ids kept in each selected row's Tag are
		/// passed to m_FrameProcList's context menu. Because MultiSelect is off, at most one id is
		/// sent.
		/// </summary>
		private void LV_Services_MouseUp(object sender, MouseEventArgs e) {
			// Do we have a right-click?
			if( e.Button != MouseButtons.Right ){ return; }
			// Create a selected item list to send to the winfortress method...
			ArrayList selectedItems = new ArrayList();
			for( int i=0; i < LV_Services.SelectedItems.Count; i++ ){
				int iProcId = (int)LV_Services.SelectedItems[i].Tag;
				selectedItems.Add(iProcId);
			}
			// Show the context menu...
			WinFortress winFortress = (WinFortress)this.ParentForm;
			winFortress.m_FrameProcList.ShowContextMenu( (Control)sender, 
														selectedItems );
		}
		
		#endregion

		#region Delegates

		/// <summary>
		/// Matches the signature of ShowServicesCount so the worker thread can marshal the call
		/// through Invoke.
		/// </summary>
		private delegate void ShowServicesCountCallback( int iServCount );
		
		#endregion
	}
}
