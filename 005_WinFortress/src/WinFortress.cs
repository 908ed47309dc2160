using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Security.Permissions;

using Microsoft.Win32;

using ObveVik;

namespace WinFortress
{
	internal class ShortCuts
	{
		[DllImport("ShortCuts.dll")]
		public static extern bool CreateShortcut(string lpszFileName, string lpszShortcutPath);
	 
		[DllImport("ShortCuts.dll")]
		public static extern bool ResolveShortcut(string lpszShortcutPath, StringBuilder stbFilePath, uint uiMaxPath);
	}

	/// <summary>
	/// The link demand lets only assemblies signed with this public key link to this class.
	/// </summary>
	[StrongNameIdentityPermission(SecurityAction.LinkDemand, PublicKey = "0024000004800000940000000602000000240000525341310004000001000100ab9bf8a87463c713705a83eec8a6f6f5eeac2578ced901c02a5458ecfc79b2fe18043caebb55ac9a722e8b20201cb098a399cd09037e939620dd058e0ccfee106dce1f616a9f3d7cbfb8f171495ac546cc9369cecfa1f47fb38b317ad42ad821aa7a086e1b9199cf4d26950c5612a7f1bcd36102c0baaac23ed5e7d19c70d3b9")]
	public class AutorunData
	{
		private RegistryKey	m_regKey;
		private bool		m_disabled;
		private string	m_stPath			= string.Empty;
		private string	m_stRegSubKey	= string.Empty;
		private string	m_stRegValue	= string.Empty;
		private string	m_Description	= string.Empty;

		public AutorunData()	{	}

		public string Path
		{
			set { m_stPath = value; }
			get { return m_stPath; }
		}
		public RegistryKey RegKeyRoot
		{
			set { m_regKey = value; }
			get { return m_regKey; }
		}
		public string RegSubKey
		{
			set { m_stRegSubKey = value; }
			get { return m_stRegSubKey; }
		}

		public string RegSubKeyValue
		{
			set { m_stRegValue = value; }
			get { return m_stRegValue; }
		}
		public bool Disabled
		{
			set { m_disabled = value; }
			get { return m_disabled; }
		}
		public string Description
		{
			set { m_Description = value; }
			get { return m_Description; }
		}
	};

	public class IEData
	{
		private string			m_Description;
		private RegistryKey		m_regKey;
		private FrameIE.IE_Type	m_IEType;

		private string			m_stRegSubKey			= string.Empty;
		private string			m_stRegValue			= string.Empty;
		private string			m_stRegSubKeyFull	= string.Empty;
		private string			m_stFilePath			= string.Empty;

	public IEData()
	{
	}

	public string Description
	{
		set { m_Description = value; }
		get { return m_Description; }
	}

	public RegistryKey RegKeyRoot
	{
		set { m_regKey = value; }
		get { return m_regKey; }
	}

	public string stRegSubKey
	{
		set { m_stRegSubKey = value; }
		get { return m_stRegSubKey; }
	}

	public string stRegValue
	{
		set { m_stRegValue = value; }
		get { return m_stRegValue; }
	}

	public string stRegSubKeyFull
	{
		set { m_stRegSubKeyFull = value; }
		get { return m_stRegSubKeyFull; }
	}

	public string stFilePath
	{
		set { m_stFilePath = value; }
		get { return m_stFilePath; }
	}

	public FrameIE.IE_Type enIEType
	{
		set { m_IEType = value; }
		get { return m_IEType; }
	}
	};

	public class ProcessData
	{
		private int m_iPID;
		private string m_stPath			= string.Empty;
		private string m_stExe			= string.Empty;
		private string m_Description	= string.Empty;

		public ProcessData()	{	}

		public string Path
		{
			set { m_stPath = value; }
			get { return m_stPath; }
		}

		public int PID
		{
			set { m_iPID = value; }
			get { return m_iPID; }
		}

		public string Exe
		{
			set { m_stExe = value; }
			get { return m_stExe; }
		}

		public string Description
		{
			set { m_Description = value; }
			get { return m_Description; }
		}
	};

	/// <summary>
	/// The link demand lets only assemblies signed with this public key link to this class.
	/// </summary>
	[StrongNameIdentityPermission(SecurityAction.LinkDemand, PublicKey = "0024000004800000940000000602000000240000525341310004000001000100ab9bf8a87463c713705a83eec8a6f6f5eeac2578ced901c02a5458ecfc79b2fe18043caebb55ac9a722e8b20201cb098a399cd09037e939620dd058e0ccfee106dce1f616a9f3d7cbfb8f171495ac546cc9369cecfa1f47fb38b317ad42ad821aa7a086e1b9199cf4d26950c5612a7f1bcd36102c0baaac23ed5e7d19c70d3b9")]
	public class CacheContainer
	{
		private CacheData m_data;
		public CacheData Data
		{
			get { return m_data; }
		}
		
		private string m_stFilename = string.Empty;
		private string m_stExtProgram	= "_Prog";
		private string m_stExtItem		= "_Item";

		public CacheContainer(string stDir, string stFilename)
		{
			// The file name is joined by plain concatenation, so stDir must end with a separator.
			// For example, "C:\Cache\" and "cache.xml" give "C:\Cache\cache.xml".
			Directory.CreateDirectory(stDir);
			m_stFilename = stDir + stFilename;
			Init();
		}

		public void AddProgram(string stProgram, bool bAllow)
		{
			CacheItem item = new CacheItem(stProgram, bAllow);
			// The lists must stay sorted with CacheItemComparer for BinarySearch to work, hence
			// the Sort after each Add. An entry already present (case-insensitively) keeps its old
			// allow flag.
			if (m_data.m_listPrograms.BinarySearch(stProgram, new CacheItemComparer()) >= 0)
			{
				return;
			}
			m_data.m_listPrograms.Add(item);
			m_data.m_listPrograms.Sort(new CacheItemComparer());
			// Save returns false only when the serializer cannot be built. The entry is then
			// appended to the side file as "flag path", for example "1 C:\App\a.exe", which Init
			// replays on the next load.
			if (false == Save())
			{
				// The side file's name is the cache file name plus "_Prog", for example
				// "C:\Cache\cache.xml_Prog".
				FileInfo	theFile = new FileInfo(m_stFilename + m_stExtProgram);
				if (theFile != null)
				{
					StreamWriter	TextWriter = theFile.AppendText();
					if (TextWriter != null)
					{
						TextWriter.WriteLine("{0} {1}", (bAllow == true) ? 1 : 0, stProgram);
						TextWriter.Close();
					}
				}
			}
		}

		public void AddValue(string stValue, bool bAllow)
		{
			CacheItem item = new CacheItem(stValue, bAllow);
			if (m_data.m_listValues.BinarySearch(stValue, new CacheItemComparer()) >= 0)
			{
				return;
			}
			m_data.m_listValues.Add(item);
			m_data.m_listValues.Sort(new CacheItemComparer());
			Save();
		}

		public bool FindProgram(string stFilename, out bool bAllow)
		{
			bAllow = false;
			int iIndex = m_data.m_listPrograms.BinarySearch(stFilename, new CacheItemComparer());
			if (iIndex < 0)
			{
				return false;
			}
			CacheItem item = (CacheItem)m_data.m_listPrograms[iIndex];
			bAllow = item.m_bAllow;
			return true;
		}

		public bool FindValue(string stValue, out bool bAllow)
		{
			bAllow = false;
			int iIndex = m_data.m_listValues.BinarySearch(stValue, new CacheItemComparer());
			if (iIndex < 0)
			{
				return false;
			}
			CacheItem item = (CacheItem)m_data.m_listValues[iIndex];
			bAllow = item.m_bAllow;
			return true;
		}

		/// <summary>
		/// Exceptions from opening or writing the file are not caught here and reach the caller.
		/// </summary>
		public bool Save()
		{
			XmlSerializer serializer = null;
			try
			{
				// CacheItem is listed as an extra type because the ArrayList fields hold untyped
				// objects the serializer must recognise.
				serializer = new XmlSerializer(typeof(CacheData), new Type[] { typeof(CacheItem)});
			}
			catch {}
			if (serializer == null)
			{
				return false;
			}
			
			StreamWriter stream = new StreamWriter(m_stFilename);
			serializer.Serialize(stream, m_data);
			stream.Close();
			return true;
		}

		private void InitUnSavedItems(bool bProgs)
		{
			string stExt = string.Empty;
			if (bProgs)
			{
				stExt = m_stFilename + m_stExtProgram;
			}
			else
			{
				stExt = m_stFilename + m_stExtItem;
			}

			if (File.Exists(stExt))
			{
				FileInfo	theFile = new FileInfo(stExt);
				if (theFile != null)
				{
					StreamReader	TextReader = theFile.OpenText();
					// Each line is "1 text" or "0 text". Any first character other than '1' means
					// blocked, and the first two characters (flag and space) are dropped to leave
					// the text.
					while (TextReader.Peek() >= 0)
					{
						StringBuilder str = new StringBuilder(TextReader.ReadLine());
						bool bAllow = false;
						if (str.ToString()[0] == '1')
						{
							bAllow = true;
						}
						str.Remove(0, 2);
						if (bProgs)
						{
							// Each replayed entry goes through AddProgram or AddValue, which
							// sorts, skips duplicates and saves the XML before the side file is
							// deleted below.
							AddProgram(str.ToString(), bAllow);
						}
						else
						{
							AddValue(str.ToString(), bAllow);
						}
					}
					TextReader.Close();
					File.Delete(stExt);
				}
			}
		}

		private void Init()
		{
			// A file that fails to deserialize leaves m_data null and is replaced by an empty
			// cache.
			if (File.Exists(m_stFilename))
			{
				StreamReader stream = new StreamReader(m_stFilename);
				XmlSerializer serializer = new XmlSerializer(typeof(CacheData), new Type[] { typeof(CacheItem)});
				try
				{
					m_data = (CacheData)serializer.Deserialize(stream);
				}
				catch (Exception) {}
				stream.Close();
			}
			if (m_data == null)
			{
				m_data = new CacheData();
			}

			// The XML is loaded before the side files so replayed entries merge into the saved
			// ones instead of being lost when Save rewrites the file.
			InitUnSavedItems(true);
			InitUnSavedItems(false);
		}

		[Serializable]
		public class CacheItem
		{
			public string m_stValue	= string.Empty;
			public bool	  m_bAllow	= true;
			public CacheItem() {}
			public CacheItem(string stValue, bool bAllow)
			{
				m_stValue = stValue;
				m_bAllow = bAllow;
			}
		}

		/// <summary>
		/// Array and ArrayList binary searches pass the list element as x and the searched value as
		/// y, so x is always a CacheItem, while y is a CacheItem when sorting and a plain string
		/// when searching.
		/// </summary>
		internal class CacheItemComparer : IComparer
		{
			int IComparer.Compare(object x,  object y)
			{
				CacheItem itemX = (CacheItem)x;
				if (y is CacheItem)
				{
					CacheItem itemY = (CacheItem)y;
					// Comparison ignores case, so "App.exe" and "app.exe" are one entry.
					return new CaseInsensitiveComparer().Compare(itemX.m_stValue, itemY.m_stValue);
				}
				return new CaseInsensitiveComparer().Compare(itemX.m_stValue, y);
			}
		}

		[Serializable]
		public class CacheData
		{
			/// <summary>
			/// IsNullable lets a null list be written as an element instead of being left out.
			/// </summary>
			[XmlArray(ElementName="ProgramsList", IsNullable=true)]
			public ArrayList m_listPrograms;
			
			[XmlArray(ElementName="ValuesList", IsNullable=true)]
			public ArrayList m_listValues;

			public CacheData()
			{
				m_listPrograms = new ArrayList();
				m_listValues = new ArrayList();
			}
		}
	}
}
