/*
 * A dialog that shows registry keys as a checked list and hands the user's edits back to its
 * caller. The caller sets FormType and RegistryKeyItems, and shows the form with a WinFortress
 * instance as Owner. That Owner is cast and used for skinning and for column resizing. On Load the
 * form picks which edit controls to show, applies the skin, and fills the list view from
 * RegistryKeyItems. All edits change only the list view items. Ok rebuilds RegistryKeyItems from
 * the list and returns DialogResult.OK. Cancel closes the form without touching RegistryKeyItems.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using WCLPro;

namespace WinFortress
{
	/// <summary>
	/// Dialog listing startup or custom registry keys to protect.
	/// </summary>
	public class FormStartupEnties : System.Windows.Forms.Form
	{
		#region wclpro.dll controls

		private System.Windows.Forms.ToolTip toolTips;
		private WCLPro.ListViewPro listViewRegistryFilter;
		private System.Windows.Forms.ColumnHeader colRegKey;
		private WCLPro.TransparentSkin tSkin;
		private WCLPro.ButtonXP buttonXPSave;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private WCLPro.TransparentLabel transparentLabel6;

		private WCLPro.ButtonXP btnRegistryRemoveKey;
		private WCLPro.ButtonXP btnRegistryAddKey;
		private WCLPro.ButtonXP btnRegistryUpdateKey;
		private System.Windows.Forms.TextBox TBRegistryKey;
		/// <summary>
		/// Holds RegistryItemsManager.RegistryKeyItem entries. They are read once on Load, and the
		/// list is refilled in place when Ok is pressed.
		/// </summary>
		private System.Collections.ArrayList	m_arrListRegItem;
		private WCLPro.ButtonXP buttonXPCancel;

		#endregion wclpro.dll controls

		/// <summary>
		/// Startup lets the user only tick or untick keys. Custom also shows the text box and the
		/// add, change and remove buttons.
		/// </summary>
		public enum EType
		{
			Startup	= 0,
			Custom	= 1
		};

		private EType m_FormType = EType.Startup;
		public EType FormType
		{
			get { return m_FormType; }
			set { m_FormType = value; } 
		}
		
		public System.Collections.ArrayList RegistryKeyItems
		{
			get { return m_arrListRegItem; }
			set { m_arrListRegItem = value; } 
		}
		private string m_stFilename = string.Empty;

		public FormStartupEnties()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing )
		{
			if (disposing)
			{
				// Releases the skin images held by tSkin before the designer components are
				// disposed.
				UnLoadSkin();
				if (components != null) 
				{ 
					components.Dispose(); 
				} 
			} 

			base.Dispose(disposing);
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
			this.btnRegistryRemoveKey = new WCLPro.ButtonXP();
			this.btnRegistryAddKey = new WCLPro.ButtonXP();
			this.btnRegistryUpdateKey = new WCLPro.ButtonXP();
			this.buttonXPSave = new WCLPro.ButtonXP();
			this.buttonXPCancel = new WCLPro.ButtonXP();
			this.listViewRegistryFilter = new WCLPro.ListViewPro();
			this.colRegKey = new System.Windows.Forms.ColumnHeader();
			this.tSkin = new WCLPro.TransparentSkin();
			this.transparentLabel6 = new WCLPro.TransparentLabel();
			this.TBRegistryKey = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// btnRegistryRemoveKey
			// 
			this.btnRegistryRemoveKey.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRegistryRemoveKey.BackColor = System.Drawing.Color.LightSteelBlue;
			this.btnRegistryRemoveKey.Image = null;
			this.btnRegistryRemoveKey.Location = new System.Drawing.Point(364, 288);
			this.btnRegistryRemoveKey.Name = "btnRegistryRemoveKey";
			this.btnRegistryRemoveKey.Padding = 5;
			this.btnRegistryRemoveKey.Size = new System.Drawing.Size(20, 20);
			this.btnRegistryRemoveKey.TabIndex = 30;
			this.toolTips.SetToolTip(this.btnRegistryRemoveKey, "Delete [Del]");
			this.btnRegistryRemoveKey.Click += new System.EventHandler(this.btnRegistryRemoveKey_Click);
			// 
			// btnRegistryAddKey
			// 
			this.btnRegistryAddKey.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRegistryAddKey.BackColor = System.Drawing.Color.LightSteelBlue;
			this.btnRegistryAddKey.Image = null;
			this.btnRegistryAddKey.Location = new System.Drawing.Point(316, 288);
			this.btnRegistryAddKey.Name = "btnRegistryAddKey";
			this.btnRegistryAddKey.Padding = 5;
			this.btnRegistryAddKey.Size = new System.Drawing.Size(20, 20);
			this.btnRegistryAddKey.TabIndex = 28;
			this.toolTips.SetToolTip(this.btnRegistryAddKey, "Add [Enter]");
			this.btnRegistryAddKey.Click += new System.EventHandler(this.btnRegistryAddKey_Click);
			// 
			// btnRegistryUpdateKey
			// 
			this.btnRegistryUpdateKey.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRegistryUpdateKey.BackColor = System.Drawing.Color.LightSteelBlue;
			this.btnRegistryUpdateKey.Image = null;
			this.btnRegistryUpdateKey.Location = new System.Drawing.Point(340, 288);
			this.btnRegistryUpdateKey.Name = "btnRegistryUpdateKey";
			this.btnRegistryUpdateKey.Padding = 5;
			this.btnRegistryUpdateKey.Size = new System.Drawing.Size(20, 20);
			this.btnRegistryUpdateKey.TabIndex = 29;
			this.toolTips.SetToolTip(this.btnRegistryUpdateKey, "Change [CTRL+Enter]");
			this.btnRegistryUpdateKey.Click += new System.EventHandler(this.btnRegistryUpdateKey_Click);
			// 
			// buttonXPSave
			// 
			this.buttonXPSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonXPSave.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXPSave.Image = null;
			this.buttonXPSave.Location = new System.Drawing.Point(416, 288);
			this.buttonXPSave.Name = "buttonXPSave";
			this.buttonXPSave.Padding = 5;
			this.buttonXPSave.Size = new System.Drawing.Size(55, 20);
			this.buttonXPSave.TabIndex = 24;
			this.buttonXPSave.Text = "Ok";
			this.toolTips.SetToolTip(this.buttonXPSave, "Save and close");
			this.buttonXPSave.Click += new System.EventHandler(this.buttonXPSave_Click);
			// 
			// buttonXPCancel
			// 
			this.buttonXPCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonXPCancel.BackColor = System.Drawing.Color.LightSteelBlue;
			this.buttonXPCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonXPCancel.Image = null;
			this.buttonXPCancel.Location = new System.Drawing.Point(476, 288);
			this.buttonXPCancel.Name = "buttonXPCancel";
			this.buttonXPCancel.Padding = 5;
			this.buttonXPCancel.Size = new System.Drawing.Size(55, 20);
			this.buttonXPCancel.TabIndex = 32;
			this.buttonXPCancel.Text = "Cancel";
			this.toolTips.SetToolTip(this.buttonXPCancel, "Cancel");
			this.buttonXPCancel.Click += new System.EventHandler(this.buttonXPCancel_Click);
			// 
			// listViewRegistryFilter
			// 
			this.listViewRegistryFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listViewRegistryFilter.BackColor = System.Drawing.Color.WhiteSmoke;
			this.listViewRegistryFilter.CheckBoxes = true;
			this.listViewRegistryFilter.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																									  this.colRegKey});
			this.listViewRegistryFilter.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.listViewRegistryFilter.FullRowSelect = true;
			this.listViewRegistryFilter.HideSelection = false;
			this.listViewRegistryFilter.Location = new System.Drawing.Point(22, 36);
			this.listViewRegistryFilter.MultiSelect = false;
			this.listViewRegistryFilter.Name = "listViewRegistryFilter";
			this.listViewRegistryFilter.Size = new System.Drawing.Size(508, 232);
			this.listViewRegistryFilter.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewRegistryFilter.TabIndex = 21;
			this.listViewRegistryFilter.View = System.Windows.Forms.View.Details;
			this.listViewRegistryFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewRegistryFilter_KeyDown);
			this.listViewRegistryFilter.SelectedIndexChanged += new System.EventHandler(this.listViewRegistryFilter_SelectedIndexChanged);
			// 
			// colRegKey
			// 
			this.colRegKey.Text = "Registry keys";
			this.colRegKey.Width = 487;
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
			this.tSkin.Size = new System.Drawing.Size(552, 320);
			this.tSkin.TabIndex = 23;
			this.tSkin.TabStop = false;
			this.tSkin.TransparentBk = true;
			// 
			// transparentLabel6
			// 
			this.transparentLabel6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.transparentLabel6.BackColor = System.Drawing.Color.Transparent;
			this.transparentLabel6.Font = new System.Drawing.Font("Tahoma", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.transparentLabel6.Location = new System.Drawing.Point(29, 16);
			this.transparentLabel6.Name = "transparentLabel6";
			this.transparentLabel6.Size = new System.Drawing.Size(494, 16);
			this.transparentLabel6.TabIndex = 27;
			this.transparentLabel6.Text = "Following registry keys will be protected from changes...";
			this.transparentLabel6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.transparentLabel6.TransparentBk = true;
			// 
			// TBRegistryKey
			// 
			this.TBRegistryKey.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.TBRegistryKey.BackColor = System.Drawing.Color.WhiteSmoke;
			this.TBRegistryKey.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.TBRegistryKey.Location = new System.Drawing.Point(28, 288);
			this.TBRegistryKey.Name = "TBRegistryKey";
			this.TBRegistryKey.Size = new System.Drawing.Size(280, 21);
			this.TBRegistryKey.TabIndex = 31;
			this.TBRegistryKey.Text = "";
			this.TBRegistryKey.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TBRegistryKey_KeyDown);
			// 
			// FormStartupEnties
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonXPCancel;
			this.ClientSize = new System.Drawing.Size(552, 318);
			this.Controls.Add(this.buttonXPCancel);
			this.Controls.Add(this.btnRegistryRemoveKey);
			this.Controls.Add(this.btnRegistryAddKey);
			this.Controls.Add(this.btnRegistryUpdateKey);
			this.Controls.Add(this.TBRegistryKey);
			this.Controls.Add(this.listViewRegistryFilter);
			this.Controls.Add(this.transparentLabel6);
			this.Controls.Add(this.buttonXPSave);
			this.Controls.Add(this.tSkin);
			this.Name = "FormStartupEnties";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Startup Enties";
			this.Resize += new System.EventHandler(this.FormStartupEnties_Resize);
			this.Load += new System.EventHandler(this.FormStartupEnties_Load);
			this.ResumeLayout(false);

		}
		#endregion



		private void LoadSkin()
		{
			// Drops any images loaded earlier, so calling this again does not keep two sets.
			UnLoadSkin();
			// Owner must be a WinFortress. A null Owner gives null here, and the next member
			// access throws.
			WinFortress parent	= (WinFortress) this.Owner;

			// transparent background skin images	
			ArrayList imList = new ArrayList();
			// The file name is appended directly to the path, so stSkinCurrentPath must end with a
			// separator. Image.FromFile throws if any of the eight files is missing.
			imList.Add(System.Drawing.Image.FromFile(parent.Config.stSkinCurrentPath + "cache1.png"));
			imList.Add(System.Drawing.Image.FromFile(parent.Config.stSkinCurrentPath + "cache2.png"));
			imList.Add(System.Drawing.Image.FromFile(parent.Config.stSkinCurrentPath + "cache3.png"));
			imList.Add(System.Drawing.Image.FromFile(parent.Config.stSkinCurrentPath + "cache4.png"));
			imList.Add(System.Drawing.Image.FromFile(parent.Config.stSkinCurrentPath + "cache5.png"));
			imList.Add(System.Drawing.Image.FromFile(parent.Config.stSkinCurrentPath + "cache6.png"));
			imList.Add(System.Drawing.Image.FromFile(parent.Config.stSkinCurrentPath + "cache7.png"));
			imList.Add(System.Drawing.Image.FromFile(parent.Config.stSkinCurrentPath + "cache8.png"));
			tSkin.ImList = imList;

			// FromArgb(int) keeps alpha in the top byte. For example, 0xFFF5F5F5 gives an opaque
			// WhiteSmoke.
			Color tColBk				= Color.FromArgb((int)parent.SkinConfig.iColBk);
			listViewRegistryFilter.BackColor		= tColBk;
			TBRegistryKey.BackColor							= tColBk;

			Color tColButtonBk			= Color.FromArgb((int)parent.SkinConfig.iColButtonBk);
			buttonXPSave.BackColor		= tColButtonBk;
			btnRegistryAddKey.BackColor		= tColButtonBk;
			btnRegistryUpdateKey.BackColor		= tColButtonBk;
			btnRegistryRemoveKey.BackColor		= tColButtonBk;
			buttonXPCancel.BackColor		= tColButtonBk;

			// Parenting the label to tSkin lets its transparent background draw over the skin
			// images instead of the form.
			transparentLabel6.Parent	= tSkin;

			this.BackgroundImage	= parent.BackgroundImage;
			this.Icon				= parent.Icon;
			return;
		}

		private void UnLoadSkin()
		{
			tSkin.UnloadImages();
		}


		private void FormStartupEnties_Load(object sender, System.EventArgs e)
		{
			// assign images to buttons
			System.Reflection.Assembly thisAssembly = this.GetType().Assembly;
			System.IO.Stream imageFile;
			// Resource names follow namespace.folder.file. An unknown name returns a null stream,
			// and FromStream then throws.
			imageFile		= thisAssembly.GetManifestResourceStream("WinFortress.images.plus.png");
			this.btnRegistryAddKey.ImageNormal	= System.Drawing.Bitmap.FromStream(imageFile);
			imageFile		= thisAssembly.GetManifestResourceStream("WinFortress.images.change.png");
			this.btnRegistryUpdateKey.ImageNormal	= System.Drawing.Bitmap.FromStream(imageFile);
			imageFile		= thisAssembly.GetManifestResourceStream("WinFortress.images.minus.png");
			this.btnRegistryRemoveKey.ImageNormal	= System.Drawing.Bitmap.FromStream(imageFile);

			// The edit controls appear only in Custom mode. In Startup mode the check boxes are
			// the only thing the user can change.
			bool bVisible = false;
			if (FormType == EType.Custom)
			{
				bVisible = true;
			}

			this.TBRegistryKey.Visible		= bVisible;
			this.btnRegistryAddKey.Visible		= bVisible;
			this.btnRegistryUpdateKey.Visible		= bVisible;
			this.btnRegistryRemoveKey.Visible		= bVisible;

			
			// LoadSkin reads Owner, so it runs at Load, after the caller has assigned it.
			LoadSkin();

			// list records
			InitRecords();		
		}

		private void InitRecords()
		{
			// fill listview records
			if (RegistryKeyItems == null)
			{
				// A null list leaves the view empty. Pressing Ok would later create a new list.
				return;
			}

			for (int i=0; i < RegistryKeyItems.Count; i++)
			{
				RegistryItemsManager.RegistryKeyItem item = (RegistryItemsManager.RegistryKeyItem) RegistryKeyItems[i];
				ListViewItem lvItem = new ListViewItem(item.m_stKey);
				lvItem.Checked		= item.m_bFilter;
				lvItem.ImageIndex	= 0;
				// The list view sorts ascending, so items appear, and are later saved, in
				// alphabetical order rather than input order.
				this.listViewRegistryFilter.Items.Add(lvItem);
			}
		}

		private void FormStartupEnties_Resize(object sender, System.EventArgs e)
		{
			WinFortress parent	= (WinFortress) this.Owner;
			parent.ChangeListViewColumnWidth(this.listViewRegistryFilter);
		}

		private void UpdateRecordsFromList()
		{
			if (RegistryKeyItems == null)
			{
				// If the caller passed in a list, that same ArrayList is cleared and refilled, so
				// any reference the caller holds sees the new contents.
				RegistryKeyItems = new System.Collections.ArrayList();
			}
			
			RegistryKeyItems.Clear();

			for (int i=0; i < this.listViewRegistryFilter.Items.Count; i++)
			{
				RegistryItemsManager.RegistryKeyItem item = new RegistryItemsManager.RegistryKeyItem(this.listViewRegistryFilter.Items[i].Text, this.listViewRegistryFilter.Items[i].Checked);
				RegistryKeyItems.Add(item);
			}
		}


		private void buttonXPSave_Click(object sender, System.EventArgs e)
		{
			UpdateRecordsFromList();
			// Setting DialogResult on a modal form closes it.
			this.DialogResult	= DialogResult.OK;
		}

		private void btnRegistryAddKey_Click(object sender, System.EventArgs e)
		{
			if (this.FormType != EType.Custom) return;
			// Empty text is ignored. Duplicate keys are not rejected, and new keys start checked,
			// so they are protected.
			if (this.TBRegistryKey.Text.Length == 0) return;

			// add new entry
			ListViewItem lvItem = new ListViewItem(this.TBRegistryKey.Text);
			lvItem.Checked		= true;
			lvItem.ImageIndex	= 0;
			this.listViewRegistryFilter.Items.Add(lvItem);
			this.TBRegistryKey.Text = string.Empty;
		}

		private void btnRegistryUpdateKey_Click(object sender, System.EventArgs e)
		{
			if (this.FormType != EType.Custom) return;
			if (this.TBRegistryKey.Text.Length == 0) return;
			if (this.listViewRegistryFilter.SelectedItems.Count == 0) return;

			// MultiSelect is off, so at most one item is selected. Only the text changes, and its
			// check state is kept.
			ListViewItem lvItem = this.listViewRegistryFilter.SelectedItems[0];
			lvItem.Text = this.TBRegistryKey.Text;
			this.TBRegistryKey.Text = string.Empty;
		}

		private void btnRegistryRemoveKey_Click(object sender, System.EventArgs e)
		{
			if (this.FormType != EType.Custom) return;

			if (this.listViewRegistryFilter.SelectedItems.Count == 0) return;

			// Indices follow the sorted display order. Removing index 2 of 5 leaves 4 items and
			// selects the new Items[2]. Removing index 4 of 5 leaves 4 items, and nothing is
			// selected.
			int itemIndex = this.listViewRegistryFilter.SelectedItems[0].Index;
			this.listViewRegistryFilter.Items.RemoveAt(itemIndex);

			if (this.listViewRegistryFilter.Items.Count > itemIndex)
			{
				// Selecting an item raises SelectedIndexChanged, which copies its text into the
				// text box.
				this.listViewRegistryFilter.Items[itemIndex].Selected = true;
			}

			return;
		}

		private void listViewRegistryFilter_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.FormType != EType.Custom) return;

			if (this.listViewRegistryFilter.SelectedItems.Count > 0)
			{
				// Copies the selection into the text box so that Ctrl+Enter edits that key in
				// place.
				this.TBRegistryKey.Text = this.listViewRegistryFilter.SelectedItems[0].Text;
			}
			else this.TBRegistryKey.Text = string.Empty;

			return;
		}

		private void listViewRegistryFilter_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// The Delete key reaches the remove handler in both modes. The handler's own FormType
			// check keeps Startup lists unchanged.
			if ((e.KeyCode == Keys.Delete) && (e.Modifiers == 0))
			{
				this.btnRegistryRemoveKey_Click(null, null);
			}
		}

		private void TBRegistryKey_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Ctrl+Enter changes the selected key and plain Enter adds a new one. The modifier
			// checks exclude each other, so only one of them fires.
			if ((e.KeyCode == Keys.Return) && (e.Modifiers == Keys.Control))
			{
				this.btnRegistryUpdateKey_Click(null, null);
			}
			if ((e.KeyCode == Keys.Return) && (e.Modifiers == 0))
			{
				this.btnRegistryAddKey_Click(null, null);
			}

		}

		private void buttonXPCancel_Click(object sender, System.EventArgs e)
		{
			// CancelButton supplies DialogResult.Cancel. RegistryKeyItems is left as it was.
			this.Close();
		}
	}
}
