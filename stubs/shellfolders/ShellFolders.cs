// Stand-in for the Windows shell's logon step: Explorer keeps the user's and all users' startup
// folders under "Explorer\Shell Folders" in the registry, where FrameAutorun reads them. This
// writes them into Mono's registry, as folders under $WINAPI_STANDIN_DIR, and creates the
// folders. Run once before the program (the README's start command and the tests do).
using System;
using System.IO;
using Microsoft.Win32;

namespace StandIn
{
	internal class ShellFolders
	{
		private const string m_cstKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";

		private static void Main()
		{
			string stRoot = Environment.GetEnvironmentVariable("WINAPI_STANDIN_DIR");
			if (string.IsNullOrEmpty(stRoot))
				stRoot = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/tmp", ".winapi-standin");
			Write(Registry.CurrentUser, "Startup", Path.Combine(stRoot, "Start Menu/Programs/Startup"));
			Write(Registry.LocalMachine, "Common Startup", Path.Combine(stRoot, "All Users/Start Menu/Programs/Startup"));
		}

		private static void Write(RegistryKey root, string stName, string stFolder)
		{
			Directory.CreateDirectory(stFolder);
			using (RegistryKey key = root.CreateSubKey(m_cstKey))
				key.SetValue(stName, stFolder);
			Console.WriteLine("{0}\\{1}\\{2} = {3}", root.Name, m_cstKey, stName, stFolder);
		}
	}
}
