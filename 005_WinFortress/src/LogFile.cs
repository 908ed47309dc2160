/*
 * Writes an HTML report table to a file. The constructor creates the directory and rewrites the
 * file with a styled page head, the title and a header row, and each Append call adds one table
 * row built from TableCell objects. Every write opens and closes its own stream with read sharing,
 * so the file can be viewed while logging goes on. If the file cannot be opened, the call silently
 * does nothing. Closing table and page tags are never written, so appended rows land inside the
 * open table.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Collections;
using System.Security.Permissions;

namespace WinFortress
{
	[StrongNameIdentityPermissionAttribute(SecurityAction.LinkDemand, PublicKey="0024000004800000940000000602000000240000525341310004000001000100ab9bf8a87463c713705a83eec8a6f6f5eeac2578ced901c02a5458ecfc79b2fe18043caebb55ac9a722e8b20201cb098a399cd09037e939620dd058e0ccfee106dce1f616a9f3d7cbfb8f171495ac546cc9369cecfa1f47fb38b317ad42ad821aa7a086e1b9199cf4d26950c5612a7f1bcd36102c0baaac23ed5e7d19c70d3b9")]
	public class LogFile
	{
		/// <summary>
		/// Attribute strings meant for a TableCell's params; a cell given colGreenParam renders as
		/// &lt;TD bgcolor="#99FFCC"&gt;.
		/// </summary>
		public class Colors
		{
			private Colors()
			{}
			
			public static string colGreenParam = "bgcolor=\"#99FFCC\"";
			public static string colRedParam = "bgcolor=\"#FFCCFF\"";
		}
		
		string m_stTitle;
		string[] m_stHeader;
		string m_stFilename;
		// **********************************************************
		public LogFile(string stDir, string stFilename, string stTitle, string[] stHeader)
		{
			if(!Directory.Exists(stDir))
			{
				Directory.CreateDirectory(stDir);
			}
			
			// Plain concatenation adds no separator, so stDir must end with one, as in "logs\"
			// plus "scan.htm".
			m_stFilename = stDir+stFilename;
			
			m_stTitle = stTitle;
			m_stHeader = stHeader;
			
			SetHeader();
		}
		// **********************************************************
		void SetHeader()
		{
			Stream oStream = null;
			try
			{
				// OpenOrCreate keeps existing content, which is why the length is set to zero
				// below before the header is written.
				oStream = new FileStream(m_stFilename, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
			}
			catch
			{}
			
			if(oStream == null)
			{
				return;
			}
			
			// **************************************************
			string stBegin = @"<html>
<HEAD>
<style type""text/css"">
BODY{
	MARGIN:0px;
	padding:0px;
	color: Black;
	FONT-FAMILY:Verdana,Geneva,Arial,Helvetica;
	background-color: #FFFFEE;
	BACKGROUND-POSITION: right top; 
	BACKGROUND-ATTACHMENT: fixed;
	BACKGROUND-REPEAT: no-repeat;
}
H2 
{ FONT-SIZE:160%; font-weight : normal; color : black;	} 
tr.header 
{ background-color: #99CCFF; color: Black; } 
</style>
</HEAD>
<BODY topmargin=0 leftmargin=0 rightmargin=0 bottommargin=0>
<BR><BR>
<div align=center>
<table width=100% style=""border-collapse: collapse"">
<tr><td align = ""middle""><h2>REPORT_TITLE</h2></td></tr>
<tr><td align=""middle"">
<TABLE width=100% cellspacing=0 border=1 style=""border-collapse: collapse"" bgcolor=#CCFFFF bordercolor=#C0C0C0>
<TBODY>
";
			// **************************************************
			
			StringBuilder oSB = new StringBuilder(stBegin);
			// The title and header texts go in verbatim without HTML escaping, so they may carry
			// markup.
			oSB.Replace("REPORT_TITLE", m_stTitle);
			
			oSB.Append("<THEAD style=\"DISPLAY: table-header-group\">\r\n");
			oSB.Append("<TR class=header align=middle>\r\n");
			for(int i=0; i<m_stHeader.Length; i++)
			{
				oSB.Append("<TD>");
				oSB.Append(m_stHeader[i]);
				oSB.Append("</TD>");
			}
			oSB.Append("</TR></THEAD>\r\n");
			

			// Append encodes with the same Encoding.Default, so the whole file shares one code
			// page.
			byte[] obuf = System.Text.Encoding.Default.GetBytes(oSB.ToString());
			oStream.SetLength(0);
			oStream.Seek(0, SeekOrigin.Begin);
			oStream.Write(obuf, 0, obuf.Length);
			oStream.Close();
			
		}
		// **********************************************************
		public void Append(ArrayList list)
		{
			Stream oStream = null;
			try
			{
				oStream = new FileStream(m_stFilename, FileMode.Append, FileAccess.Write, FileShare.Read);
			}
			catch
			{}
			
			if(oStream == null)
			{
				return;
			}
			
			// *********************************************
			if(oStream.Length > 30000000)
			{
				// The file starts again with its header, and this row follows it.
				oStream.Close();
				Clear();
				// Clear has rewritten the file, so this stream appends right after the fresh
				// header.
				oStream = new FileStream(m_stFilename, FileMode.Append, FileAccess.Write, FileShare.Read);
			}

			// **************************************************
			
			StringBuilder oSB = new StringBuilder();
			oSB.Append("<TR>\r\n");
			for(int i=0; i<list.Count; i++)
			{
				// Each element must be a TableCell; any other type throws InvalidCastException
				// here.
				TableCell oCell = (TableCell)list[i];
				oSB.Append("<TD ");
				// The params become raw attributes of the opening tag; an empty string gives "<TD
				// >".
				oSB.Append(oCell.m_stParams);
				oSB.Append(">");
				oSB.Append(oCell.m_stText);
				oSB.Append("</TD>");
			}
			oSB.Append("</TR>\r\n");

			byte[] obuf = System.Text.Encoding.Default.GetBytes(oSB.ToString());
			oStream.Write(obuf, 0, obuf.Length);
			oStream.Close();
			
		}
		// **********************************************************
		public void Clear()
		{
			SetHeader();
		}
		// **********************************************************
		public void View()
		{
			if(m_stFilename == null)
			{
				return;
			}
			
			if(m_stFilename.Length == 0)
			{
				return;
			}

			// The path goes to the shell, which opens it with the program registered for its
			// extension, typically a browser for an HTML file.
			Process.Start(m_stFilename, "");
		}
		// **********************************************************
		internal class TableCell
		{
			public string m_stText = string.Empty;
			public string m_stParams = string.Empty;
			
			public TableCell(string stText, string stParams)
			{
				m_stText = stText;
				m_stParams = stParams;
			}
		}
	}
}
