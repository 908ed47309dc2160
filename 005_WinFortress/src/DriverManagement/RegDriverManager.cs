using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace DriverManagement
{
	/// <summary>
	/// Talks to the RegHook device: the filter is the protected key prefixes, the waiting
	/// requests are indexed by EN_REG_FUNCTION.
	/// </summary>
	public class RegDriverManager : HookDriverManager
	{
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

		public RegDriverManager()
			: base(FILE_DEVICE_REGHOOK, (int)EN_REG_FUNCTION.RF_COUNT, typeof(RECORD_REG_WAIT), typeof(RECORD))
		{
		}

		/// <summary>
		/// The protected key prefixes; a request under one of them waits for a verdict.
		/// </summary>
		public bool SetFilter(ArrayList arrKeys)
		{
			return SetFilter(MultiString(arrKeys));
		}

		public void IsLocked(out bool bLocked, out ArrayList arrWait)
		{
			IsLocked(out bLocked, out arrWait, delegate (object record) { return ((RECORD_REG_WAIT)record).access == EN_REG_ACCESS.RA_UNDEFINED; });
		}

		public bool ClearLock(EN_REG_FUNCTION function, EN_REG_ACCESS access)
		{
			return ClearLock((int)function, (int)access);
		}
	}
}
