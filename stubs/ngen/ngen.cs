// Stand-in for the framework's ngen.exe (DESIGN.md item 9), which nativegen starts from the
// runtime directory: it prints the arguments it received, as one command line, and appends that
// line to $WINAPI_STANDIN_DIR/ngen.log.
using System;
using System.IO;

namespace StandIn
{
	internal class Ngen
	{
		private static int Main(string[] args)
		{
			string[] quoted = new string[args.Length];
			for (int i = 0; i < args.Length; i++)
				quoted[i] = args[i].Length == 0 || args[i].IndexOf(' ') >= 0 ? "\"" + args[i] + "\"" : args[i];
			string stLine = string.Join(" ", quoted);
			Console.WriteLine(stLine);

			string stRoot = Environment.GetEnvironmentVariable("WINAPI_STANDIN_DIR");
			if (string.IsNullOrEmpty(stRoot))
				stRoot = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/tmp", ".winapi-standin");
			Directory.CreateDirectory(stRoot);
			File.AppendAllText(Path.Combine(stRoot, "ngen.log"), stLine + Environment.NewLine);
			return 0;
		}
	}
}
