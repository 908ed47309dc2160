// Stand-in for a running program's registry or file request as the RegHook/FileHook kernel
// drivers see it (DESIGN.md item 5):
//   hookclient reg PID KEY [VALUE]                 creates KEY, or sets VALUE under it
//   hookclient file PID PATH [read|write|delete]   (write where none is given)
// The request is dropped into $WINAPI_STANDIN_DIR/devices/RegHook|FileHook/ for the device in
// libwinapi.so; hookclient waits for its verdict, prints "allowed" or "denied" and exits 0 or 1.
// With no device hooked, or when no verdict comes within $HOOKCLIENT_TIMEOUT seconds (60), the
// request goes through, as the call would without the driver.
using System;
using System.IO;
using System.Threading;

namespace StandIn
{
	internal class HookClient
	{
		private static int Main(string[] args)
		{
			if (args.Length < 3 || (args[0] != "reg" && args[0] != "file"))
			{
				Console.Error.WriteLine("usage: hookclient reg PID KEY [VALUE] | hookclient file PID PATH [read|write|delete]");
				return 2;
			}
			bool bFile = args[0] == "file";
			int iFunction;
			string stPath = args[2], stValue = string.Empty;
			if (bFile)
			{
				string stOp = args.Length > 3 ? args[3] : "write";
				iFunction = Array.IndexOf(new string[] { "read", "write", "delete" }, stOp);
				if (iFunction < 0)
					return Main(new string[0]);
				stPath = Path.GetFullPath(stPath);
			}
			else
			{
				stValue = args.Length > 3 ? args[3] : string.Empty;
				iFunction = stValue.Length > 0 ? 1 : 0;
			}

			string stRoot = Environment.GetEnvironmentVariable("WINAPI_STANDIN_DIR");
			if (string.IsNullOrEmpty(stRoot))
				stRoot = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/tmp", ".winapi-standin");
			string stDevice = Path.Combine(Path.Combine(stRoot, "devices"), bFile ? "FileHook" : "RegHook");
			if (!File.Exists(Path.Combine(stDevice, "hooked")))
				return Verdict(true);

			string stName = Path.Combine(stDevice, string.Format("{0}-{1}", args[1], Guid.NewGuid().ToString("N")));
			File.WriteAllText(stName + ".tmp", string.Format("{0}\n{1}\n{2}\n{3}\n", iFunction, args[1], stPath, stValue));
			File.Move(stName + ".tmp", stName + ".req");

			int iTimeout;
			if (!int.TryParse(Environment.GetEnvironmentVariable("HOOKCLIENT_TIMEOUT"), out iTimeout))
				iTimeout = 60;
			DateTime end = DateTime.Now.AddSeconds(iTimeout);
			while (!File.Exists(stName + ".verdict") && DateTime.Now < end)
				Thread.Sleep(20);
			File.Delete(stName + ".req");
			if (!File.Exists(stName + ".verdict"))
				return Verdict(true);
			string stVerdict = File.ReadAllText(stName + ".verdict").Trim();
			File.Delete(stName + ".verdict");
			return Verdict(stVerdict != "denied");
		}

		private static int Verdict(bool bAllowed)
		{
			Console.WriteLine(bAllowed ? "allowed" : "denied");
			return bAllowed ? 0 : 1;
		}
	}
}
