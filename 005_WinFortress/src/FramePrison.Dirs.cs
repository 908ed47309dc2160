using System;
using System.IO;

namespace WinFortress
{
	public partial class FramePrison
	{
		/// <summary>
		/// Removes the per-program folders under Data\Prison\ that no listed program uses
		/// (PrisonContainer.AppItem creates one named after each program).
		/// </summary>
		private void DeleteNotUsedDirs()
		{
			if (!Directory.Exists(m_stConfigDir))
				return;
			foreach (string stDir in Directory.GetDirectories(m_stConfigDir))
			{
				string stName = Path.GetFileName(stDir.TrimEnd('\\', '/'));
				bool bUsed = false;
				foreach (PrisonContainer.AppItem item in m_prisonContainer.List)
				{
					if (string.Compare(item.m_stAppName, stName, true) == 0)
					{
						bUsed = true;
						break;
					}
				}
				if (!bUsed)
					Directory.Delete(stDir, true);
			}
		}
	}
}
