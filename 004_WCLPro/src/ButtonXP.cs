using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WCLPro
{
	/// <summary>
	/// A flat button drawing its background colour, ImageNormal and text, each placed by
	/// ImageAlign and TextAlign inside Padding pixels of margin.
	/// </summary>
	[ToolboxBitmapAttribute(typeof(System.Windows.Forms.Button))]
	public class ButtonXP : System.Windows.Forms.Button
	{
		private Image m_imNormal = null;
		private int m_iPadding = 0;
		private bool m_bHot = false;

		public ButtonXP()
		{
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		}

		[Category("Appearance")]
		[Description("The image drawn on the button.")]
		public Image ImageNormal
		{
			get
			{
				return m_imNormal;
			}
			set
			{
				m_imNormal = value;
				Invalidate();
			}
		}

		[Category("Layout")]
		[DefaultValue(0)]
		[Description("Margin in pixels between the border and the image or text.")]
		public new int Padding
		{
			get
			{
				return m_iPadding;
			}
			set
			{
				m_iPadding = value;
				Invalidate();
			}
		}

		protected override void OnMouseEnter(System.EventArgs e)
		{
			m_bHot = true;
			Invalidate();
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(System.EventArgs e)
		{
			m_bHot = false;
			Invalidate();
			base.OnMouseLeave(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle rcBounds = ClientRectangle;
			Color clrBack = Enabled ? (m_bHot ? ControlPaint.Light(BackColor) : BackColor) : ControlPaint.LightLight(BackColor);
			using (SolidBrush brush = new SolidBrush(clrBack))
				g.FillRectangle(brush, rcBounds);
			using (Pen pen = new Pen(ControlPaint.Dark(BackColor)))
				g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);

			Rectangle rcContent = Rectangle.Inflate(rcBounds, -m_iPadding, -m_iPadding);
			if (m_imNormal != null)
			{
				Rectangle rcImage = Place(rcContent, m_imNormal.Size, ImageAlign);
				if (Enabled)
					g.DrawImage(m_imNormal, rcImage);
				else
					ControlPaint.DrawImageDisabled(g, m_imNormal, rcImage.X, rcImage.Y, clrBack);
				// The text keeps clear of an image standing at either side.
				if (Text.Length > 0 && ImageAlign != ContentAlignment.MiddleCenter)
				{
					if (rcImage.Left <= rcContent.Left)
						rcContent = Rectangle.FromLTRB(rcImage.Right + 2, rcContent.Top, rcContent.Right, rcContent.Bottom);
					else if (rcImage.Right >= rcContent.Right)
						rcContent = Rectangle.FromLTRB(rcContent.Left, rcContent.Top, rcImage.Left - 2, rcContent.Bottom);
				}
			}
			if (Text.Length > 0)
			{
				TextFormatFlags flags = TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | Horizontal(TextAlign) | Vertical(TextAlign);
				TextRenderer.DrawText(g, Text, Font, rcContent, Enabled ? ForeColor : SystemColors.GrayText, flags);
			}
			if (Focused && ShowFocusCues)
				ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(rcBounds, -2, -2));
		}

		private static Rectangle Place(Rectangle rc, Size size, ContentAlignment align)
		{
			int x = rc.Left + (rc.Width - size.Width) / 2;
			int y = rc.Top + (rc.Height - size.Height) / 2;
			if ((align & (ContentAlignment.TopLeft | ContentAlignment.MiddleLeft | ContentAlignment.BottomLeft)) != 0)
				x = rc.Left;
			else if ((align & (ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight)) != 0)
				x = rc.Right - size.Width;
			if ((align & (ContentAlignment.TopLeft | ContentAlignment.TopCenter | ContentAlignment.TopRight)) != 0)
				y = rc.Top;
			else if ((align & (ContentAlignment.BottomLeft | ContentAlignment.BottomCenter | ContentAlignment.BottomRight)) != 0)
				y = rc.Bottom - size.Height;
			return new Rectangle(x, y, size.Width, size.Height);
		}

		private static TextFormatFlags Horizontal(ContentAlignment align)
		{
			if ((align & (ContentAlignment.TopLeft | ContentAlignment.MiddleLeft | ContentAlignment.BottomLeft)) != 0)
				return TextFormatFlags.Left;
			if ((align & (ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight)) != 0)
				return TextFormatFlags.Right;
			return TextFormatFlags.HorizontalCenter;
		}

		private static TextFormatFlags Vertical(ContentAlignment align)
		{
			if ((align & (ContentAlignment.TopLeft | ContentAlignment.TopCenter | ContentAlignment.TopRight)) != 0)
				return TextFormatFlags.Top;
			if ((align & (ContentAlignment.BottomLeft | ContentAlignment.BottomCenter | ContentAlignment.BottomRight)) != 0)
				return TextFormatFlags.Bottom;
			return TextFormatFlags.VerticalCenter;
		}
	}
}
