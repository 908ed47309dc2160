using System.Drawing;
using System.Windows.Forms;

namespace WCLPro {
	public partial class TransparentFrame : UserControl {
		public TransparentFrame() {
			InitializeComponent();
		}

		public void SetTransparent( bool bSet ) {
			// Make the control draw itself transparently onto its background.
			this.SetStyle( ControlStyles.DoubleBuffer, bSet );
			this.SetStyle( ControlStyles.SupportsTransparentBackColor, bSet );
			this.SetStyle( ControlStyles.UserPaint, bSet );

			// Ensure the background colour is transparent.
			if( bSet ) {
				// Must follow enabling SupportsTransparentBackColor, or the BackColor setter
				// rejects a transparent colour.
				this.BackColor = Color.Transparent;
			}
			// Applies the changed styles to the existing window.
			this.UpdateStyles();
		}
	}
}
