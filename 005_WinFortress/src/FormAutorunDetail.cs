/*
 * Builds a fixed-size dialog in code, takes its icon, background and skin from its owner when it
 * loads, and fills its fields from whichever row the owner reports as current. The owner must be
 * the WinFortress form, because the load handler, ShowCurrentItem and every button handler cast
 * Owner to it. Prev and Next move the owner's cursor and then call ShowCurrentItem, which reads
 * the row back. Locate and the search buttons hand the displayed file path back to the owner.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using WCLPro;

namespace WinFortress
{
	/// <summary>
	/// Details of the startup entry selected in the Startup tab: its file, version and where it
	/// is registered, with Prev/Next through the owner's list, Locate and the web searches.
	/// </summary>
	public class FormAutorunDetail : System.Windows.Forms.Form
	{
		private WCLPro.TransparentPictureBox tpSkinFull;
		private System.Windows.Forms.PictureBox Pict_Process;
		private WCLPro.TransparentLabel L_Description;
		private System.Windows.Forms.TextBox TB_Source;
		private System.Windows.Forms.TextBox TB_State;
		private System.Windows.Forms.TextBox TB_FilePath;
		private System.Windows.Forms.TextBox TB_FileVersion;
		private System.Windows.Forms.TextBox TB_Company;
		private WCLPro.ButtonXP But_Locate;
		private WCLPro.ButtonXP Btn_Prev;
		private WCLPro.ButtonXP Btn_Next;
		private WCLPro.ButtonXP B_Close;
		/// <summary>
		/// Holds one button per SearchSite value, in the enum's order; each button carries its site
		/// in Tag, which buttonXP_Search_Click reads back.
		/// </summary>
		private WCLPro.ButtonXP[] m_btnSearch;

		public FormAutorunDetail()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.tpSkinFull = new WCLPro.TransparentPictureBox();
			this.tpSkinFull.Location = new Point(0, 0);
			this.tpSkinFull.Dock = DockStyle.Fill;
			this.tpSkinFull.SizeMode = PictureBoxSizeMode.StretchImage;

			this.Pict_Process = new PictureBox();
			this.Pict_Process.Location = new Point(12, 12);
			this.Pict_Process.Size = new Size(32, 32);
			this.Pict_Process.SizeMode = PictureBoxSizeMode.CenterImage;
			this.Pict_Process.BackColor = Color.Transparent;

			this.L_Description = new WCLPro.TransparentLabel();
			this.L_Description.Location = new Point(56, 20);
			this.L_Description.Size = new Size(420, 18);
			this.L_Description.TransparentBk = true;

			string[] labels = { "Registered in:", "State:", "File:", "Version:", "Company:" };
			TextBox[] boxes = new TextBox[labels.Length];
			for (int i = 0; i < labels.Length; i++)
			{
				WCLPro.TransparentLabel label = new WCLPro.TransparentLabel();
				label.Text = labels[i];
				label.Location = new Point(12, 59 + i * 26);
				label.Size = new Size(90, 16);
				label.TransparentBk = true;
				this.tpSkinFull.Controls.Add(label);
				boxes[i] = new TextBox();
				boxes[i].ReadOnly = true;
				boxes[i].Location = new Point(106, 56 + i * 26);
				boxes[i].Size = new Size(370, 20);
				this.tpSkinFull.Controls.Add(boxes[i]);
			}
			this.TB_Source = boxes[0];
			this.TB_State = boxes[1];
			this.TB_FilePath = boxes[2];
			this.TB_FileVersion = boxes[3];
			this.TB_Company = boxes[4];

			this.But_Locate = NewButton("Locate", new Point(12, 192), 70);
			this.But_Locate.Click += new EventHandler(But_Locate_Click);
			this.Btn_Prev = NewButton(string.Empty, new Point(332, 192), 32);
			this.Btn_Prev.Click += new EventHandler(Btn_Prev_Click);
			this.Btn_Next = NewButton(string.Empty, new Point(368, 192), 32);
			this.Btn_Next.Click += new EventHandler(Btn_Next_Click);
			this.B_Close = NewButton("Close", new Point(406, 192), 70);
			this.B_Close.Click += new EventHandler(B_Close_Click);

			WinFortress.SearchSite[] sites = (WinFortress.SearchSite[])Enum.GetValues(typeof(WinFortress.SearchSite));
			this.m_btnSearch = new WCLPro.ButtonXP[sites.Length];
			for (int i = 0; i < sites.Length; i++)
			{
				this.m_btnSearch[i] = NewButton(string.Empty, new Point(100 + i * 36, 192), 32);
				this.m_btnSearch[i].Tag = sites[i];
				this.m_btnSearch[i].Click += new EventHandler(buttonXP_Search_Click);
			}

			this.tpSkinFull.Controls.Add(this.Pict_Process);
			this.tpSkinFull.Controls.Add(this.L_Description);
			this.Controls.Add(this.tpSkinFull);
			this.ClientSize = new Size(488, 228);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Startup Item Details";
			this.CancelButton = this.B_Close;
			this.Load += new EventHandler(FormAutorunDetail_Load);
		}

		/// <summary>
		/// Makes every button 24 pixels high and adds it to tpSkinFull rather than to the form, so
		/// it sits on the skin picture.
		/// </summary>
		private WCLPro.ButtonXP NewButton(string stText, Point location, int iWidth)
		{
			WCLPro.ButtonXP button = new WCLPro.ButtonXP();
			button.Text = stText;
			button.Location = location;
			button.Size = new Size(iWidth, 24);
			button.Padding = 3;
			button.BackColor = Color.LightSteelBlue;
			this.tpSkinFull.Controls.Add(button);
			return button;
		}

		private void FormAutorunDetail_Load(object sender, EventArgs e)
		{
			WinFortress m = (WinFortress)Owner;
			this.Icon = m.Icon;
			this.BackgroundImage = m.BackgroundImage;
			// The skin path is used as a folder prefix with popup1.png appended directly, so it
			// must end with a separator. A missing file makes Image.FromFile throw and stops the
			// rest of the load handler.
			this.tpSkinFull.Image = Image.FromFile(m.Config.stSkinCurrentPath + "popup1.png");

			Assembly myAssembly = this.GetType().Assembly;
			Btn_Prev.ImageNormal = Image.FromStream(myAssembly.GetManifestResourceStream("WinFortress.images.leftarrow.png"));
			Btn_Next.ImageNormal = Image.FromStream(myAssembly.GetManifestResourceStream("WinFortress.images.rightarrow.png"));
			// These names are matched to m_btnSearch by position, which follows the SearchSite
			// enum's order. The enum must therefore have no more than these five values, or
			// icons[i] runs past the array.
			string[] icons = { "yandex", "google", "pspitstop", "yahoo", "msn" };
			Color c = Color.FromArgb(m.SkinConfig.iColButtonBk);
			for (int i = 0; i < m_btnSearch.Length; i++)
			{
				m_btnSearch[i].ImageNormal = Image.FromStream(myAssembly.GetManifestResourceStream("WinFortress.images.icons." + icons[i] + ".png"));
				m_btnSearch[i].BackColor = c;
			}
			But_Locate.BackColor = Btn_Prev.BackColor = Btn_Next.BackColor = B_Close.BackColor = c;
		}

		/// <summary>
		/// Shows the owner's current row; with none selected the fields are emptied.
		/// </summary>
		public void ShowCurrentItem()
		{
			WinFortress m = (WinFortress)Owner;
			object obj;
			m.GetCurrentItemData(out obj);
			AutorunData data = obj as AutorunData;

			// Clears every field first, so a row without AutorunData, or no row at all, shows
			// nothing left over from the previous one.
			this.Pict_Process.Image = null;
			this.TB_Source.Text = string.Empty;
			this.TB_State.Text = string.Empty;
			this.L_Description.Text = string.Empty;
			this.TB_FilePath.Text = string.Empty;
			this.TB_FileVersion.Text = string.Empty;
			this.TB_Company.Text = string.Empty;
			if (data != null)
			{
				string stPath = data.Path;
				// The owner may rewrite stPath through the ref argument. The file box, the icon
				// and the version lookup use the result, while TB_Source still shows data.Path
				// unchanged.
				m.RetrieveExePath(ref stPath);
				this.L_Description.Text = data.Description;
				this.TB_State.Text = data.Disabled ? "Disabled" : "Enabled";
				// Registry entries show root name, a backslash, then RegSubKey and RegSubKeyValue
				// joined with no separator between them. For example, root HKEY_CURRENT_USER,
				// subkey A\ and value B give HKEY_CURRENT_USER\A\B.
				this.TB_Source.Text = data.RegKeyRoot != null
					? data.RegKeyRoot.Name + "\\" + data.RegSubKey + data.RegSubKeyValue
					: data.Path;
				this.TB_FilePath.Text = stPath;
				System.Drawing.Icon icon;
				if (m.GetIcon(stPath, Win32.SHGFI_ICON, out icon))
					this.Pict_Process.Image = icon.ToBitmap();
				// Only a missing file is caught, which leaves version and company empty; any other
				// exception from GetVersionInfo reaches the caller.
				try
				{
					FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(stPath);
					this.TB_FileVersion.Text = fvi.FileVersion;
					this.TB_Company.Text = fvi.CompanyName;
				}
				catch (System.IO.FileNotFoundException) {}
			}
			// Locate and the searches need a path. After the clearing above, they are enabled only
			// for a row whose resolved path is not empty.
			bool bEnable = this.TB_FilePath.Text.Length > 0;
			this.But_Locate.Enabled = bEnable;
			foreach (WCLPro.ButtonXP button in m_btnSearch)
				button.Enabled = bEnable;
		}

		private void Btn_Next_Click(object sender, EventArgs e)
		{
			// The owner's cursor moves first; the row it lands on is read back.
			((WinFortress)Owner).SetNextItem();
			ShowCurrentItem();
		}

		private void Btn_Prev_Click(object sender, EventArgs e)
		{
			((WinFortress)Owner).SetPrevItem();
			ShowCurrentItem();
		}

		private void But_Locate_Click(object sender, EventArgs e)
		{
			((WinFortress)Owner).Locate(TB_FilePath.Text);
		}

		private void buttonXP_Search_Click(object sender, EventArgs e)
		{
			((WinFortress)Owner).SearchOnWeb(TB_FilePath.Text, (WinFortress.SearchSite)((Control)sender).Tag);
		}

		private void B_Close_Click(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
