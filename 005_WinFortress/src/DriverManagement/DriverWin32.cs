/*
 * Declares the Kernel32 DeviceIoControl call and builds I/O control codes from their four fields,
 * so managed code can send requests to a driver handle; a LinkDemand admits only direct callers
 * signed with the given strong-name key.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace DriverManagement

{
	[StrongNameIdentityPermissionAttribute(SecurityAction.LinkDemand, PublicKey="0024000004800000940000000602000000240000525341310004000001000100ab9bf8a87463c713705a83eec8a6f6f5eeac2578ced901c02a5458ecfc79b2fe18043caebb55ac9a722e8b20201cb098a399cd09037e939620dd058e0ccfee106dce1f616a9f3d7cbfb8f171495ac546cc9369cecfa1f47fb38b317ad42ad821aa7a086e1b9199cf4d26950c5612a7f1bcd36102c0baaac23ed5e7d19c70d3b9")]
	public class DriverWin32

	{
		/// <summary>
		/// SetLastError lets Marshal.GetLastWin32Error report the cause when the call returns
		/// false.
		/// </summary>
		[DllImport("Kernel32.dll", SetLastError=true, CallingConvention=CallingConvention.Winapi)]
		public static extern bool DeviceIoControl(IntPtr hDevice,
								uint dwIoControlCode,
								IntPtr lpInBuffer,
								uint nInBufferSize,
								IntPtr lpOutBuffer,
								uint nOutBufferSize,
								out uint lpBytesReturned,
								IntPtr lpOverlapped);

		public static uint METHOD_BUFFERED = 0;
		public static uint METHOD_NEITHER = 3;

		public static uint FILE_ANY_ACCESS = 0;
		public static uint FILE_READ_DATA = 0x0001;
		public static uint FILE_WRITE_DATA = 0x0002;

		public static uint CTL_CODE(uint DeviceType, uint Function, uint Method, uint Access)
		{
			// The fields are packed without masking, so each must fit its slot: Method in bits
			// 0-1, Function in bits 2-13, Access in bits 14-15, DeviceType above; e.g. DeviceType
			// 1, Function 2, Method 3, Access 0 gives 0x10000 | 0x8 | 0x3 = 0x1000B.
			uint ctl_code = ( DeviceType << 16 ) | ( Access << 14 ) | ( Function << 2 ) | Method;
			return ctl_code;
		}

	}
}
