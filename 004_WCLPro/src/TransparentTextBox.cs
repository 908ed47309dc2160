using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WCLPro
{
	public class TransparentTextBox : System.Windows.Forms.TextBox
	{
		private bool m_bTransparent = false;
		private int m_iBackAlpha = 255;

		public TransparentTextBox()
		{
		}

		/// <summary>
		/// Sets transparent background by setting styles
		/// </summary>
		private void SetTransparent(bool bSet)
		{
			// Both styles must be set before BackColor becomes Transparent, or WinForms rejects
			// that color.
			// The edit control paints its own text, so only the back colour goes see-through, by
			// BackAlpha.
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, bSet);
			this.BackColor = Color.FromArgb(bSet ? m_iBackAlpha : 255, this.BackColor);
			this.UpdateStyles();
		}

		[Category("Appearance")]
		[Browsable(true)]
		[DefaultValue(false)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Description("Transparent background")]
		public bool TransparentBk
		{
			get
			{
				return m_bTransparent;
			}
			set
			{
				m_bTransparent = value;
				SetTransparent(m_bTransparent);
			}
		}

		[Category("Appearance")]
		[DefaultValue(255)]
		[Description("Opacity (0..255) of the background while TransparentBk is set")]
		public int BackAlpha
		{
			get
			{
				return m_iBackAlpha;
			}
			set
			{
				m_iBackAlpha = value;
				if (m_bTransparent)
					SetTransparent(true);
			}
		}
	}
}
