/*
 * Checks that, with a named library file absent, Main shows a message box naming that file and,
 * once OK is clicked, returns within ten seconds without leaving a main form open.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Security.Tests
{
	public class StartTests
	{
		[Fact]
		public void RefusesWithoutItsLicenceLibrary() => Child.Run(delegate
		{
			Assert.False(System.IO.File.Exists(Host.Out("sys012k.dll")));
			MethodInfo main = typeof(WinFortress.WinFortress).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
			// Main blocks until the box is closed, so it runs on its own STA thread while this
			// thread finds the box and clicks it.
			Thread start = new Thread(() => main.Invoke(null, null));
			start.SetApartmentState(ApartmentState.STA);
			start.Start();

			Form message = Ui.WaitForm("WinFortress");
			// Mono's message box draws its text itself; the text is one of its fields.
			string stText = string.Join(" ", message.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
				.Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(message)));
			Assert.Contains("sys012k.dll", stText);
			Ui.Click(message, "OK");
			Assert.True(start.Join(10000));
			Assert.Empty(Ui.OpenForms().OfType<WinFortress.WinFortress>());
		});
	}
}
