using System;
using System.Collections;
using Microsoft.Win32;

namespace WinFortress
{
	/// <summary>
	/// The "File Associations" editor: the protected extensions, checked or not, as
	/// FormStartupEnties shows the startup keys.
	/// </summary>
	public class FormEntiesAssociations : FormStartupEnties
	{
		public FormEntiesAssociations()
		{
			this.Text = "File Associations";
			this.FormType = EType.Startup;
		}

		/// <summary>
		/// Turns extensions ("exe") into the registry keys that hold their associations: the
		/// extension's key and the key of the file type it names, under HKEY_CLASSES_ROOT and
		/// its source HKEY_LOCAL_MACHINE\SOFTWARE\Classes.
		/// </summary>
		public static void RetrieveRegItemsForFilter(ArrayList arrExtensions, out ArrayList arrKeys)
		{
			arrKeys = new ArrayList();
			foreach (string stExtension in arrExtensions)
			{
				string stExt = "." + stExtension.TrimStart('.');
				ArrayList arrClasses = new ArrayList();
				arrClasses.Add(stExt);
				using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(stExt))
				{
					object oType = key == null ? null : key.GetValue(string.Empty);
					if (oType != null && oType.ToString().Length > 0)
						arrClasses.Add(oType.ToString());
				}
				foreach (string stClass in arrClasses)
				{
					arrKeys.Add("HKEY_CLASSES_ROOT\\" + stClass + "\\");
					arrKeys.Add("HKEY_LOCAL_MACHINE\\SOFTWARE\\Classes\\" + stClass + "\\");
				}
			}
		}
	}
}
