using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WCLPro
{
	public class TransparentLabel : System.Windows.Forms.Label
	{
		private bool m_bTransparent = false;

		public TransparentLabel()
		{
		}

		/// <summary>
		/// Sets transparent background by setting styles
		/// </summary>
		private void SetTransparent(bool bSet)
		{
			// Both styles must be set before BackColor becomes Transparent, or WinForms rejects
			// that color.
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, bSet);
			this.SetStyle(ControlStyles.UserPaint, bSet);
			if (bSet)
				this.BackColor = Color.Transparent;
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
	}
}
