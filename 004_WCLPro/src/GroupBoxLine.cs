/*
 * A group box that draws its caption and one line beside it, plus a designer that outlines the
 * control with a dashed rectangle while it sits in the designer. The constructor calls
 * SetTransparent with the default true, which turns on user painting and a transparent back color,
 * so OnPaint handles drawing with the LineColor and TextColor fields. The LineColor, TextColor and
 * CenterText setters invalidate the control so the next paint uses the new value, while
 * TransparentBk reapplies the control styles instead.
 */
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Security.Permissions;

namespace WCLPro
{
	internal class GroupBoxLineDesigner : ParentControlDesigner
	{
		protected override void PostFilterProperties(IDictionary id)
		{
			// Removes FlatStyle from the properties shown for this control at design time.
			id.Remove("FlatStyle");
			base.PostFilterProperties(id);
		}

		protected override void OnPaintAdornments(PaintEventArgs pe)
		{
			DrawBorder(pe.Graphics);
			base.OnPaintAdornments(pe);
		}
		
		private void DrawBorder(Graphics graphics)
		{
			Control control = Control;
			Rectangle controlBounds = control.ClientRectangle;

			Color clrPen;
			// On a dark background the outline is lightened and on a light one darkened, so it
			// stays visible either way.
			if (control.BackColor.GetBrightness() < 0.5)
				clrPen = ControlPaint.Light(control.BackColor);
			else
				clrPen = ControlPaint.Dark(control.BackColor);
			
			Pen pen = new Pen(clrPen);
			pen.DashPattern = new float[]{3,1};
			// DrawRectangle with a one-pixel pen covers Width+1 by Height+1 pixels, so shrinking
			// by one keeps the right and bottom edges inside the client area.
			controlBounds.Width -= 1;
			controlBounds.Height -= 1;
			graphics.DrawRectangle(pen, controlBounds);
			pen.Dispose();
		}
	}

	[ToolboxBitmapAttribute(typeof(System.Windows.Forms.GroupBox))]
	[Designer(typeof(GroupBoxLineDesigner))]
	public class TransparentGroupBoxXP : System.Windows.Forms.GroupBox
	{
		private System.ComponentModel.Container components = null;
		private Color lineColor = Color.FromArgb(0, 70, 213);
		private Color textColor = Color.FromArgb(208, 208, 191);
		private bool m_centerText = false;
		private bool m_bTransparent = true;

		[Description("The line color.")]
		[Category("Appearance")]
		public Color LineColor
		{
			get
			{
				return lineColor;
			}
			set
			{
				lineColor = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		[Description("The text color.")]
		public Color TextColor
		{
			get
			{
				return textColor;
			}
			set
			{
				textColor = value;
				Invalidate();
			}
		}

		public TransparentGroupBoxXP()
		{
			SetTransparent(m_bTransparent);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			SolidBrush textBrush = new SolidBrush(textColor);
			Pen topLine = new Pen(lineColor, 1);

			SizeF textSize = g.MeasureString(this.Text, this.Font);
			int offset = 2;

			if (CenterText)
			{
				// For Width 200 and text width 60, x is 100-30-2 = 68. The left line runs from 0
				// to 68, the right line from 130 to 198, and the text starts at 72. Width/2 uses
				// integer division.
				float x = this.Width / 2 - textSize.Width / 2 - offset;
				g.DrawLine(topLine, 0, textSize.Height / 2, x, textSize.Height / 2);
				g.DrawLine(topLine, x + textSize.Width + offset, textSize.Height / 2,
					this.Width - offset, textSize.Height / 2);
				
				PointF pf = new PointF(x + 2*offset, 0);
				g.DrawString(this.Text, this.Font, textBrush, pf);
			}
			else
			{
				// The line begins where the caption ends and sits at half the text height, level
				// with the caption's middle.
				g.DrawLine(topLine, textSize.Width, textSize.Height / 2,
					this.Width, textSize.Height / 2);
				PointF pf = new PointF(0, 0);
				g.DrawString(this.Text, this.Font, textBrush, pf);
			}

			textBrush.Dispose();
			topLine.Dispose();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		[Category("Appearance")]
		[DefaultValue(false)]
		[Description("Center vertically")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Browsable(true)]
		public bool CenterText
		{
			get
			{
				return m_centerText;
			}
			set
			{
				m_centerText = value;
				Invalidate();
			}
		}
        
		/// <summary>
		/// Sets transparent background by setting styles
		/// </summary>
		private void SetTransparent(bool bSet)
		{
			// SupportsTransparentBackColor must be on before BackColor can be set to
			// Color.Transparent, or WinForms rejects the value.
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, bSet);
			this.SetStyle(ControlStyles.UserPaint, bSet);
			if (bSet)
				this.BackColor = Color.Transparent;
			// Applies the changed style bits to the control.
			this.UpdateStyles();
		}

		[Category("Appearance")]
		[Browsable(true)]
		[DefaultValue(true)]
		[RefreshProperties(RefreshProperties.Repaint)]	// obligatory to update the component during design-time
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
