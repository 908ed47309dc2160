// Stand-in for the Windows shell's logon step: Explorer keeps the user's and all users' startup
// folders under "Explorer\Shell Folders" in the registry, where FrameAutorun reads them. This
// writes them into Mono's registry, in the profiles %USERPROFILE% and %ALLUSERSPROFILE%
// (stubs/windows-env.sh), and creates the folders. Run once before the program (the README's
// start command and the tests do).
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
			Write(Registry.CurrentUser, "Startup", Path.Combine(Profile("USERPROFILE"), "Start Menu/Programs/Startup"));
			Write(Registry.LocalMachine, "Common Startup", Path.Combine(Profile("ALLUSERSPROFILE"), "Start Menu/Programs/Startup"));
		}

		private static string Profile(string stVariable)
		{
			string stProfile = Environment.GetEnvironmentVariable(stVariable);
			if (string.IsNullOrEmpty(stProfile))
				throw new InvalidOperationException(stVariable + " is not set: source stubs/windows-env.sh first");
			return stProfile;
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
