/*
 * Declares the P/Invoke entry points and constants for list-view image lists, window focus, shell
 * file icons, drive and volume queries, memory status and per-processor times, as static members
 * with no state. The shell and kernel32 string functions bind their ANSI variants by EntryPoint,
 * so strings are marshalled as ANSI. Handles these calls hand out belong to the caller, such as
 * the icon in SHFILEINFO, which DestroyIcon releases.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WinFortress
{
	/// <summary>
	/// The Windows declarations the frames, the gauges and the main form call.
	/// </summary>
	public class Win32
	{
		#region user32

		public const uint LVM_FIRST			= 0x1000;
		/// <summary>
		/// Sent with LVSIL_NORMAL or LVSIL_SMALL as wParam and the image list handle as lParam; for
		/// example, LVM_FIRST plus 3 gives 0x1003.
		/// </summary>
		public const uint LVM_SETIMAGELIST	= LVM_FIRST + 3;
		public const int LVSIL_NORMAL		= 0;
		public const int LVSIL_SMALL		= 1;

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern bool DestroyIcon(IntPtr hIcon);

		#endregion

		#region shell32

		/// <summary>
		/// These are bit flags combined with OR. SHGFI_LARGEICON is zero, so a large icon is what
		/// comes back unless SHGFI_SMALLICON is set. With SHGFI_USEFILEATTRIBUTES and
		/// FILE_ATTRIBUTE_NORMAL, the shell answers from the name alone, without the file existing.
		/// </summary>
		public const uint SHGFI_ICON				= 0x000000100;
		public const uint SHGFI_LARGEICON			= 0x000000000;
		public const uint SHGFI_SMALLICON			= 0x000000001;
		public const uint SHGFI_SYSICONINDEX		= 0x000004000;
		public const uint SHGFI_USEFILEATTRIBUTES	= 0x000000010;

		public const uint FILE_ATTRIBUTE_NORMAL = 0x80;

		/// <summary>
		/// cbFileInfo must be this struct's marshalled size; the fixed buffers of 260 and 80
		/// characters give it the ANSI layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}

		[DllImport("shell32.dll", EntryPoint = "SHGetFileInfoA", CharSet = CharSet.Ansi)]
		public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

		#endregion

		#region kernel32

		/// <summary>
		/// Expects a root path with a trailing backslash, such as C:\.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "GetDriveTypeA", CharSet = CharSet.Ansi)]
		public static extern uint GetDriveType(string lpRootPathName);

		/// <summary>
		/// The size arguments are in characters and must not exceed the capacities of the
		/// StringBuilders passed.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "GetVolumeInformationA", CharSet = CharSet.Ansi)]
		public static extern long GetVolumeInformation(string lpRootPathName, StringBuilder lpVolumeNameBuffer, int nVolumeNameSize,
			out long lpVolumeSerialNumber, out long lpMaximumComponentLength, out long lpFileSystemFlags,
			StringBuilder lpFileSystemNameBuffer, int nFileSystemNameSize);

		/// <summary>
		/// dwLength must be set to this struct's marshalled size before it is passed to
		/// GlobalMemoryStatus.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct MEMORYSTATUS
		{
			public uint dwLength;
			public uint dwMemoryLoad;
			public ulong dwTotalPhys;
			public ulong dwAvailPhys;
			public ulong dwTotalPageFile;
			public ulong dwAvailPageFile;
			public ulong dwTotalVirtual;
			public ulong dwAvailVirtual;
		}

		[DllImport("kernel32.dll")]
		public static extern void GlobalMemoryStatus(ref MEMORYSTATUS lpBuffer);

		#endregion

		#region ntdll

		public enum SYSTEM_INFORMATION_CLASS : uint
		{
			SystemProcessorTimes = 8
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SYSTEM_PROCESSOR_TIMES
		{
			/// <summary>
			/// All times are counts of 100-nanosecond units, and KernelTime includes IdleTime, so
			/// busy time is KernelTime plus UserTime minus IdleTime.
			/// </summary>
			public long IdleTime;
			public long KernelTime;
			public long UserTime;
			public long DpcTime;
			public long InterruptTime;
			public uint InterruptCount;
		}

		[DllImport("ntdll.dll")]
		public static extern int NtQuerySystemInformation(uint SystemInformationClass, ref SYSTEM_PROCESSOR_TIMES SystemInformation, int SystemInformationLength, int ReturnLength);

		#endregion
	}
}
