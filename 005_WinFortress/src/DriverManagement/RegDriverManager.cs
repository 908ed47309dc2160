using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace DriverManagement
{
	/// <summary>
	/// Talks to the RegHook device: hooking, logging, the filter of protected keys, the prisoners,
	/// the requests waiting for a verdict (one slot per hooked function) and the log of decided
	/// requests. Every call goes through DriverWin32.DeviceIoControl; without a device (driver not
	/// loaded) the queries return empty lists.
	/// </summary>
	public class RegDriverManager
	{
		public delegate void Handler();
		/// <summary>
		/// Fires when a request starts waiting for a verdict.
		/// </summary>
		public event Handler OnAskedEvent;

		/// <summary>
		/// The hooked functions, in the order of the device's wait slots.
		/// </summary>
		public enum EN_REG_FUNCTION
		{
			RF_CREATEKEY = 0,
			RF_SETVALUE,
			RF_COUNT
		}

		public enum EN_REG_ACCESS
		{
			RA_ALLOW = 0,
			RA_DENY,
			RA_UNDEFINED
		}

		public const int MAX_KEY = 520;
		public const int MAX_VALUE = 260;
		public const int MAX_RECORDS = 64;

		/// <summary>
		/// A request waiting in its slot; an empty slot reads RA_ALLOW.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct RECORD_REG_WAIT
		{
			public int iPID;
			public EN_REG_ACCESS access;
			public int bPrison;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_KEY)]
			public string stRegKey;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_VALUE)]
			public string stRegValue;
		}

		/// <summary>
		/// A decided request from the device's log.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct RECORD
		{
			public int iPID;
			public EN_REG_ACCESS access;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_KEY)]
			public string chRegKey;
		}

		private const uint FILE_DEVICE_REGHOOK = 0x8301;
		private static readonly uint IOCTL_HOOK = Code(0x800);
		private static readonly uint IOCTL_UNHOOK = Code(0x801);
		private static readonly uint IOCTL_LOGGING = Code(0x802);
		private static readonly uint IOCTL_SET_FILTER = Code(0x803);
		private static readonly uint IOCTL_PRISON_SET = Code(0x804);
		private static readonly uint IOCTL_GET_WAIT = Code(0x805);
		private static readonly uint IOCTL_GET_INFO = Code(0x806);
		private static readonly uint IOCTL_CLEAR_LOCK = Code(0x807);

		private IntPtr m_hDevice = IntPtr.Zero;
		private bool[] m_bAsked = new bool[(int)EN_REG_FUNCTION.RF_COUNT];

		private static uint Code(uint uiFunction)
		{
			return DriverWin32.CTL_CODE(FILE_DEVICE_REGHOOK, uiFunction, DriverWin32.METHOD_BUFFERED, DriverWin32.FILE_ANY_ACCESS);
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
		/// The protected key prefixes; a request under one of them waits for a verdict.
		/// </summary>
		public bool SetFilter(ArrayList arrKeys)
		{
			return DriverIo.Control(m_hDevice, IOCTL_SET_FILTER, DriverIo.MultiString(arrKeys), null);
		}

		/// <summary>
		/// The prisoners' program names; their requests come flagged with bPrison.
		/// </summary>
		public bool PrisonSet(ArrayList arrNames)
		{
			return DriverIo.Control(m_hDevice, IOCTL_PRISON_SET, DriverIo.MultiString(arrNames), null);
		}

		/// <summary>
		/// Every wait slot, indexed by EN_REG_FUNCTION; bLocked tells whether one is waiting.
		/// </summary>
		public void IsLocked(out bool bLocked, out ArrayList arrWait)
		{
			bLocked = false;
			arrWait = DriverIo.Records(m_hDevice, IOCTL_GET_WAIT, typeof(RECORD_REG_WAIT), (int)EN_REG_FUNCTION.RF_COUNT, false);
			for (int i = 0; i < arrWait.Count; i++)
			{
				bool bWaiting = ((RECORD_REG_WAIT)arrWait[i]).access == EN_REG_ACCESS.RA_UNDEFINED;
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

		public bool ClearLock(EN_REG_FUNCTION function, EN_REG_ACCESS access)
		{
			byte[] buffer = new byte[8];
			BitConverter.GetBytes((int)function).CopyTo(buffer, 0);
			BitConverter.GetBytes((int)access).CopyTo(buffer, 4);
			// The slot's next request is a new one to ask about.
			m_bAsked[(int)function] = false;
			return DriverIo.Control(m_hDevice, IOCTL_CLEAR_LOCK, buffer, null);
		}
	}

	/// <summary>
	/// The buffered DeviceIoControl calls the hook managers share.
	/// </summary>
	internal class DriverIo
	{
		public static bool Control(IntPtr hDevice, uint uiCode, byte[] input, byte[] output)
		{
			if (hDevice == IntPtr.Zero)
				return false;
			int iIn = input == null ? 0 : input.Length;
			int iOut = output == null ? 0 : output.Length;
			IntPtr pIn = Marshal.AllocHGlobal(Math.Max(iIn, 1));
			IntPtr pOut = Marshal.AllocHGlobal(Math.Max(iOut, 1));
			try
			{
				if (iIn > 0)
					Marshal.Copy(input, 0, pIn, iIn);
				uint uiReturned;
				bool bResult = DriverWin32.DeviceIoControl(hDevice, uiCode, pIn, (uint)iIn, pOut, (uint)iOut, out uiReturned, IntPtr.Zero);
				if (bResult && iOut > 0)
					Marshal.Copy(pOut, output, 0, iOut);
				return bResult;
			}
			finally
			{
				Marshal.FreeHGlobal(pIn);
				Marshal.FreeHGlobal(pOut);
			}
		}

		/// <summary>
		/// Strings one after another, each ended by a zero, the list by another zero.
		/// </summary>
		public static byte[] MultiString(ArrayList arrStrings)
		{
			StringBuilder sb = new StringBuilder();
			if (arrStrings != null)
				foreach (object item in arrStrings)
					sb.Append(item.ToString()).Append('\0');
			sb.Append('\0');
			return Encoding.UTF8.GetBytes(sb.ToString());
		}

		/// <summary>
		/// Reads an array of fixed records; bCounted: the buffer starts with the number of records
		/// filled, otherwise all iMax are returned.
		/// </summary>
		public static ArrayList Records(IntPtr hDevice, uint uiCode, Type type, int iMax, bool bCounted)
		{
			ArrayList arr = new ArrayList();
			int iSize = Marshal.SizeOf(type);
			int iHeader = bCounted ? 4 : 0;
			byte[] output = new byte[iHeader + iSize * iMax];
			if (!Control(hDevice, uiCode, null, output))
				return arr;
			int iCount = bCounted ? BitConverter.ToInt32(output, 0) : iMax;
			GCHandle handle = GCHandle.Alloc(output, GCHandleType.Pinned);
			try
			{
				for (int i = 0; i < iCount && i < iMax; i++)
					arr.Add(Marshal.PtrToStructure(new IntPtr(handle.AddrOfPinnedObject().ToInt64() + iHeader + i * iSize), type));
			}
			finally
			{
				handle.Free();
			}
			return arr;
		}
	}
}
