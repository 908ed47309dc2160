using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;

namespace ObveVik {
	/// <summary>
	/// Only callers signed with this public key may link to this class.
	/// </summary>
	[System.Security.Permissions.StrongNameIdentityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand,PublicKey="00240000048000009400000006020000002400005253413100040000010001003fad2d4f83c90547cba7d1e24573ad7b6c3c06dc2a274238462d57176437b27d72b01e2a72e0f36a6742af61b0e5063a6ea864edbd5229eb7d2c17ab4701a124dc83fb132daf4d926d5b1592787bb09f2f758dc0eb48cabb4b9cb7bff5c64e8f7f0e5a8f244bc973212529013e11c224ed0a799b8a5b7eab2a9c65468d794aa0")]
	public class ThemeManager {

		public const int TABP_BODY = 10;

		/// <summary>
		/// Sent to windows when the user changes or toggles the theme; cached theme handles should
		/// be closed and reopened then.
		/// </summary>
		public const int WM_THEMECHANGED = 0x031A;

		[DllImport("uxTheme.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = false)]
		public static extern void GetThemeColor(IntPtr hTheme, int partID, int stateID, int propID, out int color);

		[DllImport("uxtheme.dll", ExactSpelling = false, CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = false)]
		public static extern IntPtr OpenThemeData(IntPtr hwnd, String classes);

		[DllImport("uxtheme.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = false)]
		public static extern int CloseThemeData(IntPtr hwnd);

		[DllImport("uxtheme.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = false)]
		public static extern IntPtr GetWindowTheme(IntPtr hWnd);

		[DllImport("uxtheme.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = false)]
		private extern static bool IsThemeActive();

		[DllImport("shell32.dll", ExactSpelling = true)]
		private extern static int DllGetVersion(ref Win32.DLLVERSIONINFO pdvi);

		/// <summary>
		/// Interop for the GetThemeBackgroundContentRect API.  See the MSDN
		/// documentation for details on this function
		/// </summary>
		[DllImport("uxtheme", ExactSpelling = true, CharSet = CharSet.Unicode)]
		public extern static int GetThemeBackgroundContentRect(IntPtr hTheme,
		   IntPtr hdc,
		   int iPartId,
		   int iStateId,
		   ref Win32.RECT pBoundingRect,
		   out Win32.RECT pContentRect);


		/// <summary>
		/// Interop for the DrawThemeBackground API.  See the MSDN
		/// documentation for details on this function
		/// </summary>
		[DllImport("uxtheme", ExactSpelling = true, CharSet = CharSet.Unicode)]
		public extern static int DrawThemeBackground(IntPtr hTheme,
		   IntPtr hdc,
		   int iPartId,
		   int iStateId,
		   ref Win32.RECT pRect,
		   ref Win32.RECT pClipRect);


		/// <summary>
		/// Interop for the DrawThemeBackground API.  See the MSDN
		/// documentation for details on this function
		/// </summary>
		[DllImport("uxtheme", ExactSpelling = true, CharSet = CharSet.Unicode)]
		public extern static int DrawThemeBackground(IntPtr hTheme,
		   IntPtr hdc,
		   int iPartId,
		   int iStateId,
		   ref Win32.RECT pRect,
		   nint pClipRect);


		/// <summary>
		/// Interop for the DrawThemeParentBackground API.  See the MSDN
		/// documentation for details on this function
		/// </summary>
		[DllImport("uxtheme", ExactSpelling = true, CharSet = CharSet.Unicode)]
		public extern static int DrawThemeParentBackground(nint hWnd,
		   nint hdc,
		   ref Win32.RECT pRect);

		/// <summary>
		/// Interop for the DrawThemeParentBackground API.  See the MSDN
		/// documentation for details on this function
		/// </summary>
		[DllImport("uxtheme", ExactSpelling = true, CharSet = CharSet.Unicode)]
		public extern static int DrawThemeParentBackground(nint hWnd,
		   nint hdc,
		   int pRect);


		/// <summary>
		/// Interop for the IsThemeBackgroundPartiallyTransparent API.  See the MSDN
		/// documentation for details on this function
		/// </summary>
		[DllImport("uxtheme", ExactSpelling = true, CharSet = CharSet.Unicode)]
		public extern static bool IsThemeBackgroundPartiallyTransparent(IntPtr hTheme,
		   int iPartId,
		   int iStateId);
		public static bool IsThemesPresent() {
			Win32.DLLVERSIONINFO pdvi = new Win32.DLLVERSIONINFO();
			// cbSize must be set before the call; the DLL reads it to tell which structure version
			// the caller passed.
			pdvi.cbSize = Marshal.SizeOf(typeof(Win32.DLLVERSIONINFO));
			// The return value is ignored, so if the call fails the version fields stay zero and
			// the check below reports no themes.
			DllGetVersion(ref pdvi);

			// Only shell32 major version 6 or later counts as supporting visual styles; version 5
			// and below always return false here.
			if (5 < pdvi.dwMajorVersion) {
				// A new enough shell is not enough on its own: the user can still have visual
				// styles switched off, so the current state is checked too.
				return IsThemeActive();
			}
			else {
				return false;
			}
		}

		public Color GetThemeColor(IntPtr hTheme, int partID, int stateID, int propID) {
			int colorVal;
			// The result code is not checked; if the call fails, colorVal keeps whatever the
			// native side left in it.
			GetThemeColor(hTheme, partID, stateID, propID, out colorVal);
			// Theme colours come back as a Win32 COLORREF with red in the low byte, so FromWin32
			// is used rather than FromArgb.
			return System.Drawing.ColorTranslator.FromWin32(colorVal);
		}
	}
}
