using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
	/// <summary>
	/// A fresh $WINAPI_STANDIN_DIR for one test, set in this process's environment.
	/// </summary>
	public sealed class StandInDir : IDisposable
	{
		public readonly string Path;
		private readonly System.Collections.Generic.Dictionary<string, string> m_old = new System.Collections.Generic.Dictionary<string, string>();

		/// <summary>
		/// Also lays out the Windows host's environment in it, as stubs/windows-env.sh does.
		/// </summary>
		public StandInDir()
		{
			Path = System.IO.Path.Combine("/tmp", "standin-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(System.IO.Path.Combine(Path, "services"));
			SetFolder("WINAPI_STANDIN_DIR", Path);
			string stProfile = System.IO.Path.Combine(Path, "Users/user");
			SetFolder("USERPROFILE", stProfile);
			SetFolder("ALLUSERSPROFILE", System.IO.Path.Combine(Path, "Users/All Users"));
			SetFolder("APPDATA", System.IO.Path.Combine(stProfile, "Application Data"));
			SetFolder("ProgramFiles", System.IO.Path.Combine(Path, "Program Files"));
			SetFolder("TEMP", System.IO.Path.Combine(Path, "Temp"));
		}

		private void SetFolder(string stVariable, string stFolder)
		{
			Directory.CreateDirectory(stFolder);
			m_old[stVariable] = Environment.GetEnvironmentVariable(stVariable);
			Environment.SetEnvironmentVariable(stVariable, stFolder);
		}

		public void Service(string stName, string stLines)
		{
			File.WriteAllText(System.IO.Path.Combine(Path, "services", stName), stLines.Replace(";", "\n") + "\n");
		}

		public void Dispose()
		{
			foreach (System.Collections.Generic.KeyValuePair<string, string> variable in m_old)
				Environment.SetEnvironmentVariable(variable.Key, variable.Value);
			try { Directory.Delete(Path, true); } catch (IOException) { }
		}
	}

	public static class Host
	{
		public static string Out(string stFile)
		{
			return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, stFile);
		}

		/// <summary>
		/// Runs "mono ARGS" to its end and returns what it printed.
		/// </summary>
		public static string Run(string stArgs, StandInDir dir)
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono", stArgs);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.EnvironmentVariables["WINAPI_STANDIN_DIR"] = dir.Path;
			using (Process p = Process.Start(psi))
			{
				string stOut = p.StandardOutput.ReadToEnd();
				Assert.True(p.WaitForExit(60000));
				return stOut;
			}
		}

		public static bool WaitFor(Func<bool> condition, int iMilliseconds = 20000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(iMilliseconds);
			while (!condition())
			{
				if (DateTime.Now > end)
					return false;
				Thread.Sleep(50);
			}
			return true;
		}
	}
}

namespace Security.Tests
{
	/// <summary>
	/// A running program's requests through the hook drivers, as hookclient makes them.
	/// </summary>
	public static class Hook
	{
		public const string RunKey = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

		/// <summary>
		/// Starts hookclient; its verdict is the task's result.
		/// </summary>
		public static System.Threading.Tasks.Task<string> Request(string stArgs)
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Host.Out("hookclient.exe") + "\" " + stArgs);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.EnvironmentVariables["HOOKCLIENT_TIMEOUT"] = "30";
			Process p = Process.Start(psi);
			return p.StandardOutput.ReadToEndAsync().ContinueWith(t => t.Result.Trim());
		}

		public static System.Threading.Tasks.Task<string> Reg(int iPID, string stKey)
		{
			// Single quotes keep the backslashes through Mono's argument splitting.
			return Request(string.Format("reg {0} '{1}'", iPID, stKey));
		}

		public static System.Threading.Tasks.Task<string> File(int iPID, string stPath)
		{
			return Request(string.Format("file {0} '{1}' write", iPID, stPath));
		}

		/// <summary>
		/// A process of its own program file, to make the requests.
		/// </summary>
		public static Process Requester(string stName)
		{
			string stExe = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), stName);
			System.IO.File.Copy("/bin/sleep", stExe, true);
			Process.Start("chmod", "+x \"" + stExe + "\"").WaitForExit();
			return Process.Start(new ProcessStartInfo(stExe, "600") { UseShellExecute = false });
		}

		/// <summary>
		/// A process whose program file has been deleted since it started.
		/// </summary>
		public static Process Gone(string stName)
		{
			Process p = Hook.Requester(stName);
			Assert.True(Host.WaitFor(() => System.IO.File.ReadAllText("/proc/" + p.Id + "/comm").Trim() == stName));
			System.IO.File.Delete(Path.Combine(Environment.GetEnvironmentVariable("TEMP"), stName));
			return p;
		}
	}
}
