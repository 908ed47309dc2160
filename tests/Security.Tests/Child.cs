using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

namespace Security.Tests
{
	/// <summary>
	/// The program keeps its data beside its executable (Application.StartupPath, the folder of
	/// the process's first argument), so tests of the main window run in a process of their own
	/// started from out/: "mono out/Security.Tests.exe CLASS METHOD" runs that test's body.
	/// </summary>
	public static class Child
	{
		private static bool s_bInChild;

		/// <summary>
		/// Mono's GDI+ (libgdiplus) is not safe to use from two UI threads at once, and the program
		/// shows its alerts and its mail progress on threads of their own; a child that dies of a
		/// native crash there is run once more, as is one that found the display resetting after
		/// the child before it left (Xvfb resets when its last client goes).
		/// </summary>
		public static void Run(Action body, [CallerMemberName] string stMethod = null)
		{
			if (s_bInChild)
			{
				body();
				return;
			}
			string stClass = new StackTrace().GetFrame(1).GetMethod().DeclaringType.FullName;
			for (int iTry = 1; ; iTry++)
			{
				string stOutput;
				if (RunChild(stClass, stMethod, out stOutput))
					return;
				Assert.True(iTry < 3 && (stOutput.Contains("Got a SIGSEGV while executing native code") || stOutput.Contains("Could not open display")), stOutput);
			}
		}

		private static bool RunChild(string stClass, string stMethod, out string stOutput)
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono", string.Format("--debug \"{0}\" {1} {2}", Host.Out("Security.Tests.exe"), stClass, stMethod));
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			// Programs the test starts may keep the output open after the child ends, so the output
			// is collected as it comes rather than read to its end.
			System.Text.StringBuilder sbOut = new System.Text.StringBuilder();
			using (Process p = new Process())
			{
				p.StartInfo = psi;
				p.OutputDataReceived += delegate (object sender, DataReceivedEventArgs e) { lock (sbOut) sbOut.AppendLine(e.Data); };
				p.ErrorDataReceived += delegate (object sender, DataReceivedEventArgs e) { lock (sbOut) sbOut.AppendLine(e.Data); };
				p.Start();
				p.BeginOutputReadLine();
				p.BeginErrorReadLine();
				bool bExited = p.WaitForExit(180000);
				if (!bExited)
				{
					// Mono prints every thread's stack on SIGQUIT: the report shows where it hangs.
					Process.Start("kill", "-QUIT " + p.Id).WaitForExit();
					System.Threading.Thread.Sleep(3000);
					p.Kill();
				}
				lock (sbOut)
					stOutput = sbOut.ToString();
				return bExited && p.ExitCode == 0;
			}
		}

		/// <summary>
		/// Ends the process as soon as the body is done: the frames' worker threads are not waited
		/// for.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			s_bInChild = true;
			int iResult = 0;
			try
			{
				Type type = typeof(Child).Assembly.GetType(args[0]);
				type.GetMethod(args[1]).Invoke(Activator.CreateInstance(type), null);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				iResult = 1;
			}
			Console.Out.Flush();
			Environment.Exit(iResult);
		}
	}
}
