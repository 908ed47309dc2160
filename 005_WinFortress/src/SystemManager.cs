/*
 * Reports CPU usage, physical RAM and page-file usage as percentages and megabyte counts. On
 * NT-family Windows, CPU usage comes from native processor time totals compared with the totals
 * kept from the previous call, so each reading covers the interval since the last successful
 * sample. Other platforms read a kernel counter from the dynamic registry. Memory figures come
 * from one GlobalMemoryStatus snapshot per call.
 */
using System;
using System.Data;
using Microsoft.Win32;
using System.Management;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace WinFortress
{
    [StrongNameIdentityPermission(SecurityAction.LinkDemand, PublicKey = "0024000004800000940000000602000000240000525341310004000001000100ab9bf8a87463c713705a83eec8a6f6f5eeac2578ced901c02a5458ecfc79b2fe18043caebb55ac9a722e8b20201cb098a399cd09037e939620dd058e0ccfee106dce1f616a9f3d7cbfb8f171495ac546cc9369cecfa1f47fb38b317ad42ad821aa7a086e1b9199cf4d26950c5612a7f1bcd36102c0baaac23ed5e7d19c70d3b9")]
    class SystemManager
    {
        public SystemManager() {}

        /// <summary>
        /// The previous sample's totals start at zero, so the first NT reading covers all time
        /// counted so far rather than an interval.
        /// </summary>
        long m_sIdleTime = 0, m_sTotTime = 0;
        int m_sPercent = 0;

        public int GetCPUUsage()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                //win9x, me uses
                RegistryKey key = Registry.DynData.OpenSubKey(@"PerfStats\StatData", false);
                // The kernel keeps the value as four bytes of binary data.
                object oValue = key.GetValue(@"KERNEL\CPUUsage");
                // The counter may be stored as bytes or as an int; bytes are read as a 32-bit
                // integer from the first four.
                int retValue = oValue is byte[] ? BitConverter.ToInt32((byte[])oValue, 0) : (int)oValue;
                key.Close();
                key = null;
                return retValue;
            }
            else
            {
                Win32.SYSTEM_PROCESSOR_TIMES sysPT = new Win32.SYSTEM_PROCESSOR_TIMES();
                
                int dwStatus = Win32.NtQuerySystemInformation(
                                                                Convert.ToUInt32(Win32.SYSTEM_INFORMATION_CLASS.SystemProcessorTimes),  
                                                                ref sysPT, 
                                                                Marshal.SizeOf(sysPT),
                                                                0	// optional
                );

                // A nonzero status means the query failed; 0 is returned and the stored sample
                // stays as it was.
                if (dwStatus != 0)
                    return 0;

                long tot = sysPT.DpcTime + sysPT.InterruptTime + sysPT.KernelTime + sysPT.UserTime;

                // Subtract the old total time to get the total time over the sample period
                long totDiff = tot - m_sTotTime;
                // Check to ensure the time difference is not zero, to avoid DivideByZero exception
                if (totDiff != 0)
                {
                    long idle = (sysPT.IdleTime - m_sIdleTime);
                    // Adding half of totDiff rounds to the nearest percent: totDiff 1000 and idle
                    // 255 give (74500 + 500) / 1000 = 75.
                    m_sPercent = (int)(((totDiff - idle) * 100 + totDiff / 2) / totDiff);
                    // We store the CPU time for the next time
                    m_sIdleTime = sysPT.IdleTime;
                    m_sTotTime = tot;
                }
                // When no time has passed, the previous percentage is returned again.
                return m_sPercent;
            }
            
        }

        public void GetRAM(out int iPercUsed, out int iUsed, out int iTotal)
        {
            iPercUsed = 0;
            iUsed = 0;
            iTotal = 0;

            Win32.MEMORYSTATUS mStats = new Win32.MEMORYSTATUS();
            Win32.GlobalMemoryStatus(ref mStats);

            // Dividing by 1048576 converts bytes to whole megabytes, dropping the remainder.
            iTotal = (int)(mStats.dwTotalPhys/1048576);
            int iAvail = (int)(mStats.dwAvailPhys/1048576);
            iUsed = iTotal - iAvail;
            // Integer division truncates: 8192 MB total with 2048 available gives 6144 used and 75
            // percent.
            iPercUsed = (100 * iUsed) / iTotal;
        }

        public void GetPageFileMem(out int iPercUsed, out int iUsed, out int iTotal)
        {
            iPercUsed = 0;
            iUsed = 0;
            iTotal = 0;

            Win32.MEMORYSTATUS mStats = new Win32.MEMORYSTATUS();
            Win32.GlobalMemoryStatus(ref mStats);

            iTotal = (int)(mStats.dwTotalPageFile/1048576);
            int iAvail = (int)(mStats.dwAvailPageFile/1048576);
            iUsed = iTotal - iAvail;
            iPercUsed = (100 * iUsed) / iTotal;
        }
    }
}
