// Stand-in for the maker's web site (DESIGN.md item 6): a small HTTP server on 127.0.0.1 that
// the program reaches through the system proxy setting (http_proxy=http://127.0.0.1:PORT/).
//   website PORT VERSION
// It keeps each mail posted to send_mail.php (submit, version, from, to, subject, message, and
// the form as it came) as a file in $WINAPI_STANDIN_DIR/website/mail/, and serves the product
// pages, whose update tag announces VERSION as the last version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIn
{
	internal class Website
	{
		private static string m_stVersion;
		private static string m_stMailDir;

		private static void Main(string[] args)
		{
			int iPort = args.Length > 0 ? int.Parse(args[0]) : 8080;
			m_stVersion = args.Length > 1 ? args[1] : "1.0";
			string stRoot = Environment.GetEnvironmentVariable("WINAPI_STANDIN_DIR");
			if (string.IsNullOrEmpty(stRoot))
				stRoot = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/tmp", ".winapi-standin");
			m_stMailDir = Path.Combine(Path.Combine(stRoot, "website"), "mail");
			Directory.CreateDirectory(m_stMailDir);

			TcpListener listener = new TcpListener(IPAddress.Loopback, iPort);
			listener.Start();
			Console.WriteLine("website on 127.0.0.1:{0}, last version {1}, mail in {2}", iPort, m_stVersion, m_stMailDir);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				ThreadPool.QueueUserWorkItem(delegate
				{
					try
					{
						Serve(client);
					}
					catch (IOException)
					{
						// The client went away before the answer was written.
					}
				});
			}
		}

		private static void Serve(TcpClient client)
		{
			using (client)
			using (NetworkStream stream = client.GetStream())
			{
				stream.ReadTimeout = 10000;
				string stRequestLine = ReadLine(stream);
				if (stRequestLine == null)
					return;
				// Only a Content-Length body is read; a chunked request body leaves iLength at 0,
				// so the form reaches KeepMail empty.
				int iLength = 0;
				string stHeader;
				while (!string.IsNullOrEmpty(stHeader = ReadLine(stream)))
					if (stHeader.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
						iLength = int.Parse(stHeader.Substring(15).Trim());
				byte[] body = new byte[iLength];
				for (int iRead = 0; iRead < iLength; )
				{
					int n = stream.Read(body, iRead, iLength - iRead);
					if (n <= 0)
						break;
					iRead += n;
				}

				string[] parts = stRequestLine.Split(' ');
				string stTarget = parts.Length > 1 ? parts[1] : "/";
				// Through a proxy the target is the whole URL.
				Uri uri = new Uri(stTarget.StartsWith("/") ? "http://localhost" + stTarget : stTarget);
				string stStatus = "200 OK", stPage;
				if (parts[0] == "POST" && uri.AbsolutePath == "/send_mail.php")
					stPage = KeepMail(Encoding.ASCII.GetString(body));
				else if (parts[0] == "GET")
					stPage = string.Format("<html><body><h1>{0}</h1>\n<!-- TALLATROTAG LAST_VERSION = {1} -->\n</body></html>\n", WebUtility.HtmlEncode(uri.PathAndQuery), m_stVersion);
				else
				{
					stStatus = "404 Not Found";
					stPage = "<html><body>Not found</body></html>\n";
				}
				byte[] page = Encoding.UTF8.GetBytes(stPage);
				byte[] head = Encoding.ASCII.GetBytes(string.Format("HTTP/1.0 {0}\r\nContent-Type: text/html\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n", stStatus, page.Length));
				stream.Write(head, 0, head.Length);
				stream.Write(page, 0, page.Length);
			}
		}

		private static string KeepMail(string stForm)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (string stPair in stForm.Split('&'))
			{
				int i = stPair.IndexOf('=');
				if (i > 0)
					fields[stPair.Substring(0, i)] = WebUtility.UrlDecode(stPair.Substring(i + 1));
			}
			StringBuilder sb = new StringBuilder();
			foreach (string stField in new string[] { "submit", "version", "from", "to", "subject", "message" })
			{
				string stValue;
				fields.TryGetValue(stField, out stValue);
				sb.Append(stField).Append(": ").Append(stValue ?? string.Empty).Append('\n');
			}
			sb.Append("raw: ").Append(stForm).Append('\n');
			string stFile = Path.Combine(m_stMailDir, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt");
			File.WriteAllText(stFile, sb.ToString());
			return "<html><body>Message sent</body></html>\n";
		}

		private static string ReadLine(Stream stream)
		{
			StringBuilder sb = new StringBuilder();
			int c;
			while ((c = stream.ReadByte()) >= 0 && c != '\n')
				if (c != '\r')
					sb.Append((char)c);
			return c < 0 && sb.Length == 0 ? null : sb.ToString();
		}
	}
}
