using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace DriverManagement
{
	/// <summary>
	/// Talks to the FileHook device as RegDriverManager does to RegHook: the filter is the
	/// protected drives and extensions, the waiting requests are indexed by EN_FILE_FUNCTION.
	/// </summary>
	public class FileDriverManager
	{
		public delegate void Handler();
		/// <summary>
		/// Fires when a request starts waiting for a verdict.
		/// </summary>
		public event Handler OnAskedEvent;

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
		public const int MAX_RECORDS = 64;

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
		private static readonly uint IOCTL_HOOK = Code(0x800);
		private static readonly uint IOCTL_UNHOOK = Code(0x801);
		private static readonly uint IOCTL_LOGGING = Code(0x802);
		private static readonly uint IOCTL_SET_FILTER = Code(0x803);
		private static readonly uint IOCTL_PRISON_SET = Code(0x804);
		private static readonly uint IOCTL_GET_WAIT = Code(0x805);
		private static readonly uint IOCTL_GET_INFO = Code(0x806);
		private static readonly uint IOCTL_CLEAR_LOCK = Code(0x807);

		private IntPtr m_hDevice = IntPtr.Zero;
		private bool[] m_bAsked = new bool[(int)EN_FILE_FUNCTION.FF_COUNT];

		private static uint Code(uint uiFunction)
		{
			return DriverWin32.CTL_CODE(FILE_DEVICE_FILEHOOK, uiFunction, DriverWin32.METHOD_BUFFERED, DriverWin32.FILE_ANY_ACCESS);
		}

		public void Init(IntPtr hDevice)
		{
			m_hDevice = hDevice;
		}

		public bool Hook()
		{
			return DriverIo.Control(m_hDevice, IOCTL_HOOK, null, null);
		}

		public bool UnHook()
		{
			return DriverIo.Control(m_hDevice, IOCTL_UNHOOK, null, null);
		}

		public bool EnableLogging(bool bEnable)
		{
			return DriverIo.Control(m_hDevice, IOCTL_LOGGING, BitConverter.GetBytes(bEnable ? 1 : 0), null);
		}

		/// <summary>
		/// The protected folders (drive roots) and extensions: a request for a file under one of
		/// the folders with one of the extensions waits for a verdict.
		/// </summary>
		public bool SetFilter(ArrayList arrDirs, ArrayList arrExt)
		{
			byte[] dirs = DriverIo.MultiString(arrDirs);
			byte[] ext = DriverIo.MultiString(arrExt);
			byte[] buffer = new byte[dirs.Length + ext.Length];
			dirs.CopyTo(buffer, 0);
			ext.CopyTo(buffer, dirs.Length);
			return DriverIo.Control(m_hDevice, IOCTL_SET_FILTER, buffer, null);
		}

		/// <summary>
		/// The prisoners' program names; their requests come flagged with bPrison.
		/// </summary>
		public bool PrisonSet(ArrayList arrNames)
		{
			return DriverIo.Control(m_hDevice, IOCTL_PRISON_SET, DriverIo.MultiString(arrNames), null);
		}

		/// <summary>
		/// Every wait slot, indexed by EN_FILE_FUNCTION; bLocked tells whether one is waiting.
		/// </summary>
		public void IsLocked(out bool bLocked, out ArrayList arrWait)
		{
			bLocked = false;
			arrWait = DriverIo.Records(m_hDevice, IOCTL_GET_WAIT, typeof(RECORD_FILE_WAIT), (int)EN_FILE_FUNCTION.FF_COUNT, false);
			for (int i = 0; i < arrWait.Count; i++)
			{
				bool bWaiting = ((RECORD_FILE_WAIT)arrWait[i]).access == EN_ACCESS.AC_UNDEFINED;
				bLocked |= bWaiting;
				if (bWaiting && !m_bAsked[i] && OnAskedEvent != null)
					OnAskedEvent();
				m_bAsked[i] = bWaiting;
			}
		}

		/// <summary>
		/// The requests decided since the last call.
		/// </summary>
		public void GetInfo(out ArrayList arrInfo)
		{
			arrInfo = DriverIo.Records(m_hDevice, IOCTL_GET_INFO, typeof(RECORD), MAX_RECORDS, true);
		}

		public bool ClearLock(EN_FILE_FUNCTION function, EN_ACCESS access)
		{
			byte[] buffer = new byte[8];
			BitConverter.GetBytes((int)function).CopyTo(buffer, 0);
			BitConverter.GetBytes((int)access).CopyTo(buffer, 4);
			// The slot's next request is a new one to ask about.
			m_bAsked[(int)function] = false;
			return DriverIo.Control(m_hDevice, IOCTL_CLEAR_LOCK, buffer, null);
		}
	}
}
