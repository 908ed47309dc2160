// ObveVik's ThemeManager example: prints whether visual styles are present and a theme colour
// (the fill colour of the "BUTTON" theme, through uxtheme).
using System;
using ObveVik;

namespace Examples
{
	internal class ThemeExample
	{
		private const int TMT_FILLCOLOR = 3802;

		private static void Main()
		{
			Console.WriteLine("Themes present: {0}", ThemeManager.IsThemesPresent());
			IntPtr hTheme = ThemeManager.OpenThemeData(IntPtr.Zero, "BUTTON");
			Console.WriteLine("BUTTON theme: {0}", hTheme == IntPtr.Zero ? "none" : "open");
			Console.WriteLine("Theme fill colour: {0}", new ThemeManager().GetThemeColor(hTheme, 1, 1, TMT_FILLCOLOR));
			ThemeManager.CloseThemeData(hTheme);
		}
	}
}
