using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using DriverManagement;
using Xunit;

namespace Security.Tests
{
	/// <summary>
	/// The program's own classes over the Windows API: SystemManager's gauges and DriverBase's
	/// driver services. Mono finds libwinapi.so beside the process's executable, so these run in
	/// a child process from out/ too.
	/// </summary>
	public class HostApiTests
	{
		/// <summary>
		/// /proc/meminfo gives kB, so "MemTotal: 16318432 kB" yields 15935.
		/// </summary>
		private static long MeminfoMb(string stKey)
		{
			string stLine = File.ReadAllLines("/proc/meminfo").First(l => l.StartsWith(stKey + ":"));
			return long.Parse(stLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) / 1024;
		}

		/// <summary>
		/// The method fills three out ints; Invoke writes them back into args, and the nulls unbox
		/// as ints only if it set them all.
		/// </summary>
		private static int[] Reading(object manager, string stMethod)
		{
			object[] args = new object[3];
			manager.GetType().GetMethod(stMethod).Invoke(manager, args);
			return args.Cast<int>().ToArray();
		}

		[Fact]
		public void SystemManagerReadsTheMachine() => Child.Run(delegate
		{
			// The true argument lets a non-public constructor be used.
			object manager = Activator.CreateInstance(typeof(WinFortress.WinFortress).Assembly.GetType("WinFortress.SystemManager"), true);

			int[] ram = Reading(manager, "GetRAM");
			// A tolerance of ±1 absorbs rounding to whole MB.
			Assert.InRange(ram[2], MeminfoMb("MemTotal") - 1, MeminfoMb("MemTotal") + 1);
			Assert.InRange(ram[1], 1, ram[2]);
			Assert.Equal(100 * ram[1] / ram[2], ram[0]);

			int[] page = Reading(manager, "GetPageFileMem");
			long lPageTotal = MeminfoMb("MemTotal") + MeminfoMb("SwapTotal");
			// Two rounded figures are summed, so the range is ±2.
			Assert.InRange(page[2], lPageTotal - 2, lPageTotal + 2);

			using (StandInDir dir = new StandInDir())
			{
				Process perfstats = Process.Start(new ProcessStartInfo("mono", Host.Out("perfstats.exe")) { UseShellExecute = false });
				try
				{
					// Gives perfstats, which writes once a second, time to store the value before
					// it is read.
					System.Threading.Thread.Sleep(2500);
					int iCpu = (int)manager.GetType().GetMethod("GetCPUUsage").Invoke(manager, null);
					Assert.InRange(iCpu, 0, 100);
				}
				finally
				{
					perfstats.Kill();
				}
			}
		});

		[Fact]
		public void DriverBaseLoadsItsDriverOnceAndUnloadsIt() => Child.Run(delegate
		{
			using (StandInDir dir = new StandInDir())
			{
				string stService = Path.Combine(dir.Path, "services", "RegHook");
				DriverBase driver = new DriverBase("RegHook", "/work/RegHook.dll");
				Assert.True(driver.LoadDeviceDriver());
				Assert.NotEqual(IntPtr.Zero, driver.Device);
				Assert.Contains("State=Running", File.ReadAllText(stService));
				Assert.Contains("ServiceType=Kernel Driver", File.ReadAllText(stService));

				IntPtr manager = OpenSCManagerA(null, null, 0xF003F);
				// The first install still holds the name, so a second must fail.
				Assert.False(driver.InstallDriver(manager), "a second install of the same name");
				CloseServiceHandle(manager);

				Assert.True(driver.UnloadDeviceDriver());
				Assert.Equal(IntPtr.Zero, driver.Device);
				// Unloading removes the service's entry from the store.
				Assert.False(File.Exists(stService));
			}
		});

		[System.Runtime.InteropServices.DllImport("Advapi32.dll")]
		private static extern IntPtr OpenSCManagerA(string lpMachineName, string lpDatabaseName, uint dwDesiredAccess);
		[System.Runtime.InteropServices.DllImport("Advapi32.dll")]
		private static extern bool CloseServiceHandle(IntPtr hSCObject);
	}
}
