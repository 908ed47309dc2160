// Stand-in for the Windows service control manager's database (DESIGN.md item 2):
// one file a service, $WINAPI_STANDIN_DIR/services/NAME, Key=Value lines.
// Shared by the System.Management and System.ServiceProcess stand-ins. A started service runs
// its PathName as a process of its own; one whose process has ended reads as Stopped.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace StandIn
{
	internal static class ServiceStore
	{
		public const int SIGTERM = 15, SIGCONT = 18, SIGSTOP = 19;

		[DllImport("libc")]
		private static extern int kill(int iPID, int iSignal);

		public static string Root
		{
			get
			{
				string stDir = Environment.GetEnvironmentVariable("WINAPI_STANDIN_DIR");
				if (string.IsNullOrEmpty(stDir))
					stDir = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/tmp", ".winapi-standin");
				return stDir;
			}
		}

		public static string Folder { get { return Path.Combine(Root, "services"); } }

		public static string[] Names()
		{
			if (!Directory.Exists(Folder))
				return new string[0];
			string[] names = Directory.GetFiles(Folder);
			for (int i = 0; i < names.Length; i++)
				names[i] = Path.GetFileName(names[i]);
			Array.Sort(names, StringComparer.OrdinalIgnoreCase);
			return names;
		}

		public static Dictionary<string, string> Read(string stName)
		{
			string stFile = Path.Combine(Folder, stName);
			if (!File.Exists(stFile))
				return null;
			Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string stLine in File.ReadAllLines(stFile))
			{
				int i = stLine.IndexOf('=');
				if (i > 0)
					values[stLine.Substring(0, i).Trim()] = stLine.Substring(i + 1).Trim();
			}
			string stState, stPID;
			int iPID;
			if (values.TryGetValue("State", out stState) && stState != "Stopped" && values.TryGetValue("ProcessId", out stPID)
				&& int.TryParse(stPID, out iPID) && iPID > 0 && !Alive(iPID))
			{
				values["State"] = "Stopped";
				values["ProcessId"] = "0";
				Write(stName, values);
			}
			return values;
		}

		// A process that has ended, or is left as a zombie, is not alive.
		private static bool Alive(int iPID)
		{
			try
			{
				string stStat = File.ReadAllText("/proc/" + iPID + "/stat");
				return stStat.Substring(stStat.LastIndexOf(')') + 2, 1) != "Z";
			}
			catch (IOException)
			{
				return false;
			}
		}

		// Runs the service's PathName (a program, quoted or up to the first space, and its
		// arguments) as a process of its own and keeps its PID; false where it cannot start.
		public static bool Run(string stName)
		{
			string stPath = (Get(stName, "PathName") ?? "").Trim();
			int i = stPath.StartsWith("\"") ? stPath.IndexOf('"', 1) + 1 : stPath.IndexOf(' ');
			if (i <= 0)
				i = stPath.Length;
			ProcessStartInfo info = new ProcessStartInfo(stPath.Substring(0, i).Trim('"'), stPath.Substring(i).Trim());
			info.UseShellExecute = false;
			try
			{
				using (Process process = Process.Start(info))
					return Set(stName, "ProcessId", process.Id.ToString());
			}
			catch (System.ComponentModel.Win32Exception)
			{
				return false;
			}
		}

		// Sends the service's process a signal: SIGTERM ends it, SIGSTOP and SIGCONT pause and
		// resume it.
		public static void Signal(string stName, int iSignal)
		{
			int iPID;
			if (int.TryParse(Get(stName, "ProcessId"), out iPID) && iPID > 0)
				kill(iPID, iSignal);
		}

		public static string Get(string stName, string stKey)
		{
			Dictionary<string, string> values = Read(stName);
			string stValue;
			return values != null && values.TryGetValue(stKey, out stValue) ? stValue : null;
		}

		public static bool Set(string stName, string stKey, string stValue)
		{
			Dictionary<string, string> values = Read(stName);
			if (values == null)
				return false;
			values[stKey] = stValue;
			Write(stName, values);
			return true;
		}

		private static void Write(string stName, Dictionary<string, string> values)
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in values)
				lines.Add(kv.Key + "=" + kv.Value);
			File.WriteAllLines(Path.Combine(Folder, stName), lines.ToArray());
		}

		public static bool Delete(string stName)
		{
			string stFile = Path.Combine(Folder, stName);
			if (!File.Exists(stFile))
				return false;
			File.Delete(stFile);
			return true;
		}
	}
}
