// Stand-in for the Windows service control manager's database (DESIGN.md item 2):
// one file a service, $WINAPI_STANDIN_DIR/services/NAME, Key=Value lines.
// Shared by the System.Management and System.ServiceProcess stand-ins.
using System;
using System.Collections.Generic;
using System.IO;

namespace StandIn
{
	internal static class ServiceStore
	{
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
			return values;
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
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in values)
				lines.Add(kv.Key + "=" + kv.Value);
			File.WriteAllLines(Path.Combine(Folder, stName), lines.ToArray());
			return true;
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
