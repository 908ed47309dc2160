using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace DriverManagement
{
	/// <summary>
	/// What RegDriverManager and FileDriverManager share: they talk to their hook device (RegHook,
	/// FileHook) through DriverWin32.DeviceIoControl, with buffered codes from CTL_CODE and
	/// fixed-layout records: hooking, logging, the filter, the prisoners, the requests waiting
	/// for a verdict (one slot per hooked function) and the log of decided requests. Without a
	/// device (driver not loaded) the queries return empty lists.
	/// </summary>
	public abstract class HookDriverManager
	{
		public delegate void Handler();
		/// <summary>
		/// Fires when a request starts waiting for a verdict.
		/// </summary>
		public event Handler OnAskedEvent;

		public const int MAX_RECORDS = 64;

		private const uint IOCTL_HOOK = 0x800;
		private const uint IOCTL_UNHOOK = 0x801;
		private const uint IOCTL_LOGGING = 0x802;
		private const uint IOCTL_SET_FILTER = 0x803;
		private const uint IOCTL_PRISON_SET = 0x804;
		private const uint IOCTL_GET_WAIT = 0x805;
		private const uint IOCTL_GET_INFO = 0x806;
		private const uint IOCTL_CLEAR_LOCK = 0x807;

		private IntPtr m_hDevice = IntPtr.Zero;
		private readonly uint m_uiDeviceType;
		private readonly Type m_typeWait;
		private readonly Type m_typeRecord;
		private readonly bool[] m_bAsked;

		protected HookDriverManager(uint uiDeviceType, int iSlots, Type typeWait, Type typeRecord)
		{
			m_uiDeviceType = uiDeviceType;
			m_bAsked = new bool[iSlots];
			m_typeWait = typeWait;
			m_typeRecord = typeRecord;
		}

		public void Init(IntPtr hDevice)
		{
			m_hDevice = hDevice;
		}

		public bool Hook()
		{
			return Control(IOCTL_HOOK, null, null);
		}

		public bool UnHook()
		{
			return Control(IOCTL_UNHOOK, null, null);
		}

		public bool EnableLogging(bool bEnable)
		{
			return Control(IOCTL_LOGGING, BitConverter.GetBytes(bEnable ? 1 : 0), null);
		}

		/// <summary>
		/// The prisoners' program names; their requests come flagged with bPrison.
		/// </summary>
		public bool PrisonSet(ArrayList arrNames)
		{
			return Control(IOCTL_PRISON_SET, MultiString(arrNames), null);
		}

		/// <summary>
		/// The requests decided since the last call.
		/// </summary>
		public void GetInfo(out ArrayList arrInfo)
		{
			arrInfo = Records(IOCTL_GET_INFO, m_typeRecord, MAX_RECORDS, true);
		}

		protected bool SetFilter(byte[] filter)
		{
			return Control(IOCTL_SET_FILTER, filter, null);
		}

		/// <summary>
		/// Every wait slot, indexed by function; bLocked tells whether one is waiting.
		/// </summary>
		protected void IsLocked(out bool bLocked, out ArrayList arrWait, Predicate<object> isWaiting)
		{
			bLocked = false;
			arrWait = Records(IOCTL_GET_WAIT, m_typeWait, m_bAsked.Length, false);
			for (int i = 0; i < arrWait.Count; i++)
			{
				bool bWaiting = isWaiting(arrWait[i]);
				bLocked |= bWaiting;
				if (bWaiting && !m_bAsked[i] && OnAskedEvent != null)
					OnAskedEvent();
				m_bAsked[i] = bWaiting;
			}
		}

		protected bool ClearLock(int iFunction, int iAccess)
		{
			byte[] buffer = new byte[8];
			BitConverter.GetBytes(iFunction).CopyTo(buffer, 0);
			BitConverter.GetBytes(iAccess).CopyTo(buffer, 4);
			// The slot's next request is a new one to ask about.
			m_bAsked[iFunction] = false;
			return Control(IOCTL_CLEAR_LOCK, buffer, null);
		}

		/// <summary>
		/// Strings one after another, each ended by a zero, the list by another zero.
		/// </summary>
		protected static byte[] MultiString(ArrayList arrStrings)
		{
			StringBuilder sb = new StringBuilder();
			if (arrStrings != null)
				foreach (object item in arrStrings)
					sb.Append(item.ToString()).Append('\0');
			sb.Append('\0');
			return Encoding.UTF8.GetBytes(sb.ToString());
		}

		private bool Control(uint uiFunction, byte[] input, byte[] output)
		{
			if (m_hDevice == IntPtr.Zero)
				return false;
			uint uiCode = DriverWin32.CTL_CODE(m_uiDeviceType, uiFunction, DriverWin32.METHOD_BUFFERED, DriverWin32.FILE_ANY_ACCESS);
			int iIn = input == null ? 0 : input.Length;
			int iOut = output == null ? 0 : output.Length;
			IntPtr pIn = Marshal.AllocHGlobal(Math.Max(iIn, 1));
			IntPtr pOut = Marshal.AllocHGlobal(Math.Max(iOut, 1));
			try
			{
				if (iIn > 0)
					Marshal.Copy(input, 0, pIn, iIn);
				uint uiReturned;
				bool bResult = DriverWin32.DeviceIoControl(m_hDevice, uiCode, pIn, (uint)iIn, pOut, (uint)iOut, out uiReturned, IntPtr.Zero);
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
		/// Reads an array of fixed records; bCounted: the buffer starts with the number of records
		/// filled, otherwise all iMax are returned.
		/// </summary>
		private ArrayList Records(uint uiFunction, Type type, int iMax, bool bCounted)
		{
			ArrayList arr = new ArrayList();
			int iSize = Marshal.SizeOf(type);
			int iHeader = bCounted ? 4 : 0;
			byte[] output = new byte[iHeader + iSize * iMax];
			if (!Control(uiFunction, null, output))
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
