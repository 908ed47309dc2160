using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace DriverManagement
{
	/// <summary>
	/// Talks to the FileHook device: the filter is the protected folders (drive roots) and
	/// extensions, the waiting requests are indexed by EN_FILE_FUNCTION.
	/// </summary>
	public class FileDriverManager : HookDriverManager
	{
		/// <summary>
		/// The hooked functions, in the order of the device's wait slots.
		/// </summary>
		public enum EN_FILE_FUNCTION
		{
			FF_READ = 0,
			FF_WRITE,
			FF_DELETE,
			FF_COUNT
		}

		public enum EN_ACCESS
		{
			AC_ALLOW = 0,
			AC_DENY,
			AC_UNDEFINED
		}

		public const int MAX_PATH = 520;

		/// <summary>
		/// A request waiting in its slot; an empty slot reads AC_ALLOW.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct RECORD_FILE_WAIT
		{
			public int iPID;
			public EN_ACCESS access;
			public int bPrison;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
			public string chFilePath;
		}

		/// <summary>
		/// A decided request from the device's log.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct RECORD
		{
			public int iPID;
			public EN_ACCESS access;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
			public string chPath;
		}

		private const uint FILE_DEVICE_FILEHOOK = 0x8302;

		public FileDriverManager()
			: base(FILE_DEVICE_FILEHOOK, (int)EN_FILE_FUNCTION.FF_COUNT, typeof(RECORD_FILE_WAIT), typeof(RECORD))
		{
		}

		/// <summary>
		/// A request for a file under one of the folders with one of the extensions waits for a
		/// verdict.
		/// </summary>
		public bool SetFilter(ArrayList arrDirs, ArrayList arrExt)
		{
			byte[] dirs = MultiString(arrDirs);
			byte[] ext = MultiString(arrExt);
			byte[] buffer = new byte[dirs.Length + ext.Length];
			dirs.CopyTo(buffer, 0);
			ext.CopyTo(buffer, dirs.Length);
			return SetFilter(buffer);
		}

		public void IsLocked(out bool bLocked, out ArrayList arrWait)
		{
			IsLocked(out bLocked, out arrWait, delegate (object record) { return ((RECORD_FILE_WAIT)record).access == EN_ACCESS.AC_UNDEFINED; });
		}

		public bool ClearLock(EN_FILE_FUNCTION function, EN_ACCESS access)
		{
			return ClearLock((int)function, (int)access);
		}
	}
}
