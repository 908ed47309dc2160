using System.Drawing;
using System.Windows.Forms;


namespace WCLPro {
		/// <summary>
		/// Color Code accessible by number (index).
		/// </summary>
		public enum RtfColor {
			/// <summary>
			/// Each number is a palette index, so renumbering changes which color a stored value
			/// picks.
			/// </summary>
			Black = 0, Maroon = 1, Green = 2, Olive = 3, 
			Navy = 4, Purple = 5, Teal = 6, Gray = 7, 
			Silver = 8, Red = 9, Lime = 10, Yellow = 11, 
			Blue = 12, Fuchsia = 13, Aqua = 14, White = 15 
		}

		/// <summary>
		/// Icons Size
		/// </summary>
		public enum IconSize {Large, Small, Shell}
}
