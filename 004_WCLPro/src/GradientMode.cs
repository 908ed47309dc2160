/*
 * Declares five integer-backed gradient directions, from Vertical (0) to Diagonal (4).
 */
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace WCLPro
{
	public enum GradientMode : int
	{
		Vertical,
		VerticalCenter,
		Horizontal,
		HorizontalCenter,
		Diagonal
	}
}
