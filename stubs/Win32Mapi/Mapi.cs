// Stand-in for the MAPI mail client behind the Win32Mapi.Mapi wrapper (DESIGN.md item 8):
// only the members ProgsCls calls. Send writes the message with its recipients as an .eml
// file into $WINAPI_STANDIN_DIR/outbox/.
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Win32Mapi
{
	public class Mapi
	{
		private readonly ArrayList m_alRecips = new ArrayList();
		private bool m_bLoggedOn;

		public bool Logon(IntPtr hwnd)
		{
			m_bLoggedOn = true;
			return true;
		}

		public void Logoff()
		{
			m_bLoggedOn = false;
		}

		public void Reset()
		{
			m_alRecips.Clear();
		}

		// bCc puts the recipient on the Cc line instead of To.
		public void AddRecip(string stName, string stAddress, bool bCc)
		{
			m_alRecips.Add(new string[] { bCc ? "Cc" : "To", string.Format("\"{0}\" <{1}>", stName, stAddress) });
		}

		public bool Send(string stSubject, string stBody)
		{
			if (!m_bLoggedOn || m_alRecips.Count == 0)
				return false;
			string stRoot = Environment.GetEnvironmentVariable("WINAPI_STANDIN_DIR");
			if (string.IsNullOrEmpty(stRoot))
				stRoot = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/tmp", ".winapi-standin");
			string stOutbox = Path.Combine(stRoot, "outbox");
			Directory.CreateDirectory(stOutbox);

			StringBuilder sb = new StringBuilder();
			foreach (string[] recip in m_alRecips)
				sb.Append(recip[0]).Append(": ").Append(recip[1]).Append("\r\n");
			sb.Append("Subject: ").Append(stSubject).Append("\r\n");
			sb.Append("Date: ").Append(DateTime.Now.ToString("r")).Append("\r\n");
			sb.Append("Content-Type: text/plain; charset=utf-8\r\n\r\n");
			sb.Append(stBody);
			string stFile = Path.Combine(stOutbox, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".eml");
			File.WriteAllText(stFile, sb.ToString(), new UTF8Encoding(false));
			return true;
		}
	}
}
