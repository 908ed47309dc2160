/*
 * Checks that nativegen.exe hands its command line on unchanged to ngen.exe in the runtime
 * directory, by reading back ngen.log from the test directory. Two launches are compared: one with
 * arguments, one with no arguments from a path containing a space.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Security.Tests
{
	public class NativegenTests
	{
		[Fact]
		public void HandsItsArgumentsToNgen()
		{
			using (StandInDir dir = new StandInDir())
			{
				string stNgen = Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(), "ngen.exe");
				Assert.True(File.Exists(stNgen), "the install step puts the ngen stand-in at " + stNgen);

				// The quoted argument "a b" must arrive with its quotes and not split into two
				// words.
				Host.Run(Host.Out("nativegen.exe") + " /show \"a b\"", dir);

				string stLog = Path.Combine(dir.Path, "ngen.log");
				Assert.True(Host.WaitFor(() => File.Exists(stLog) && File.ReadAllText(stLog).Length > 0));
				Assert.Equal("/show \"a b\"", File.ReadAllText(stLog).Trim());

				// Started by its quoted path alone, it hands that command line on.
				string stCopy = Path.Combine(dir.Path, "a b", "nativegen.exe");
				Directory.CreateDirectory(Path.GetDirectoryName(stCopy));
				File.Copy(Host.Out("nativegen.exe"), stCopy);
				// The log from the first run is deleted so the wait below sees only the second
				// run's text.
				File.Delete(stLog);
				Host.Run("\"" + stCopy + "\"", dir);
				Assert.True(Host.WaitFor(() => File.Exists(stLog) && File.ReadAllText(stLog).Length > 0));
				Assert.Equal("\"" + stCopy + "\"", File.ReadAllText(stLog).Trim());
			}
		}
	}
}
