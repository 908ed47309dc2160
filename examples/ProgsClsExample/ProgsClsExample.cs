// ProgsCls's example: a form whose MainMenu ProgsClass.Init fills with the product menu.
using System;
using System.Windows.Forms;
using ProgsCls;

namespace Examples
{
	internal class ProgsClsExample : Form
	{
		private ProgsClass m_progs = new ProgsClass();

		private ProgsClsExample()
		{
			Menu = new MainMenu();
			m_progs.Init(Menu, "1.0");
			Text = "ProgsCls Example";
			ClientSize = new System.Drawing.Size(420, 160);
		}

		[STAThread]
		private static void Main()
		{
			Application.Run(new ProgsClsExample());
		}
	}
}
