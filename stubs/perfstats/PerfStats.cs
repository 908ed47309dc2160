// Stand-in for the Windows 9x kernel's performance data (DESIGN.md item 10): on Mono,
// SystemManager.GetCPUUsage reads HKEY_DYN_DATA\PerfStats\StatData, value KERNEL\CPUUsage, as
// that kernel kept it (four bytes of binary data). This keeps the value current, once a second,
// from /proc/stat, through Mono's registry. Start it beside the program; it runs until it is stopped.
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace StandIn
{
	internal class PerfStats
	{
		private static void Main()
		{
			long lLastBusy = 0, lLastTotal = 0;
			while (true)
			{
				string[] fields = File.ReadAllLines("/proc/stat")[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				long lTotal = 0, lIdle = 0;
				for (int i = 1; i < fields.Length && i <= 8; i++)
				{
					long lValue = long.Parse(fields[i]);
					lTotal += lValue;
					if (i == 4 || i == 5) // idle, iowait
						lIdle += lValue;
				}
				long lBusy = lTotal - lIdle;
				int iPercent = lTotal > lLastTotal ? (int)((lBusy - lLastBusy) * 100 / (lTotal - lLastTotal)) : 0;
				lLastBusy = lBusy;
				lLastTotal = lTotal;
				using (RegistryKey key = Registry.DynData.CreateSubKey(@"PerfStats\StatData"))
					key.SetValue(@"KERNEL\CPUUsage", BitConverter.GetBytes(iPercent), RegistryValueKind.Binary);
				Thread.Sleep(1000);
			}
		}
	}
}
