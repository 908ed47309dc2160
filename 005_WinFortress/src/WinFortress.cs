/*
 * Hosts the main window of a system-inspection tool, the data holders its lists use, and a store
 * of allow or deny decisions. Main checks and loads a native library, hooks two exception
 * reporters and runs the form. The constructor reads XML settings and the skin files and builds
 * the menu, status strip and seven tab frames. Load then starts those frames in a fixed order and
 * runs a one-second timer that refreshes two frames' history and the RAM and CPU labels. The
 * frames reach back into the form for WMI process lookup and killing, shell icons, command-line
 * parsing, list selection and filter files. CacheContainer keeps two sorted lists in an XML file
 * and replays pending text lines when it loads.
 */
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
	/// <summary>
	/// Native entry points in ShortCuts.dll for making and reading shortcut files.
	/// </summary>
	internal class ShortCuts
	{
		[DllImport("ShortCuts.dll")]
		public static extern bool CreateShortcut(string lpszFileName, string lpszShortcutPath);
	 
		/// <summary>
		/// The StringBuilder passed in must already have at least uiMaxPath capacity, because the
		/// native side writes the resolved target into that buffer.
		/// </summary>
		[DllImport("ShortCuts.dll")]
		public static extern bool ResolveShortcut(string lpszShortcutPath, StringBuilder stbFilePath, uint uiMaxPath);
	}

	/// <summary>
	/// Holds one startup entry: the registry root, subkey and value name it comes from, the file it
	/// starts, a description and whether it is disabled. The LinkDemand means an immediate caller
	/// must be signed with the strong-name key given here.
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

	/// <summary>
	/// Holds one browser entry found in the registry: the root key, the subkey and value, the full
	/// subkey path, the file it loads and its FrameIE.IE_Type category.
	/// </summary>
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

	public partial class ProcessData
	{
		/// <summary>
		/// Process id. With Path, Exe and Description it forms a plain holder whose members are
		/// only these accessors.
		/// </summary>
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
	/// Keeps two sorted lists of allow or deny decisions, one for programs and one for values, in
	/// an XML file. The lists stay sorted so that adding and lookup can use binary search. The
	/// class carries the same strong-name LinkDemand as AutorunData.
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
		// This serializer's constructor builds a new assembly each time, so one is kept for all.
		private static XmlSerializer m_serializer;

		/// <summary>
		/// stDir is joined to the file name by plain concatenation, so it must end with a
		/// separator. For example, "C:\WF\Data\" + "cache.xml" gives "C:\WF\Data\cache.xml".
		/// </summary>
		public CacheContainer(string stDir, string stFilename)
		{
			Directory.CreateDirectory(stDir);
			m_stFilename = stDir + stFilename;
			Init();
		}

		public void AddProgram(string stProgram, bool bAllow)
		{
			CacheItem item = new CacheItem(stProgram, bAllow);
			// A name already in the list is left alone, even when bAllow differs, so the first
			// decision recorded for a name is kept.
			if (m_data.m_listPrograms.BinarySearch(stProgram, new CacheItemComparer()) >= 0)
			{
				return;
			}
			m_data.m_listPrograms.Add(item);
			// The list is sorted again after each Add, because BinarySearch only gives correct
			// results on a list sorted by the same comparer.
			m_data.m_listPrograms.Sort(new CacheItemComparer());
			// Save returns false only when the serializer cannot be built. In that case the
			// decision is appended as a line "flag name" to the "_Prog" side file, and Init
			// replays that file on the next load.
			if (false == Save())
			{
				FileInfo	theFile = new FileInfo(m_stFilename + m_stExtProgram);
				if (theFile != null)
				{
					StreamWriter	TextWriter = theFile.AppendText();
					if (TextWriter != null)
					{
						// The line format is "1 C:\x.exe" for allow and "0 C:\x.exe" for deny.
						// InitUnSavedItems relies on this exact layout of a flag, one space and
						// then the name.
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

		/// <summary>
		/// Returns true when the name is in the list and puts its stored decision in bAllow. When
		/// the name is missing, it returns false and bAllow stays false.
		/// </summary>
		public bool FindProgram(string stFilename, out bool bAllow)
		{
			bAllow = false;
			// The comparer accepts a bare string as its second argument, so the list can be
			// searched by the key without building a CacheItem first.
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
		/// Overwrites the whole file with both lists. It builds the shared serializer on first use,
		/// and any failure to build it returns false.
		/// </summary>
		public bool Save()
		{
			XmlSerializer serializer = null;
			try
			{
				if (m_serializer == null)
					m_serializer = new XmlSerializer(typeof(CacheData), new Type[] { typeof(CacheItem)});
				serializer = m_serializer;
			}
			catch {}
			if (serializer == null)
			{
				return false;
			}
			
			// File errors here are not caught, so they reach the caller instead of being turned
			// into a false result.
			StreamWriter stream = new StreamWriter(m_stFilename);
			serializer.Serialize(stream, m_data);
			stream.Close();
			return true;
		}

		/// <summary>
		/// Takes back edits not saved: the rules are read again from the file.
		/// </summary>
		public void Reload()
		{
			m_data = null;
			Init();
		}

		/// <summary>
		/// Replays one side file through AddProgram or AddValue. Each replayed line goes through
		/// that method's duplicate check and Save, and the side file is deleted once it has been
		/// read.
		/// </summary>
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
					while (TextReader.Peek() >= 0)
					{
						StringBuilder str = new StringBuilder(TextReader.ReadLine());
						bool bAllow = false;
						// The first character is the flag: '1' means allow and anything else means
						// deny.
						if (str.ToString()[0] == '1')
						{
							bAllow = true;
						}
						// Removing the first two characters drops the flag and the space. For
						// example, "1 C:\a.exe" becomes "C:\a.exe".
						str.Remove(0, 2);
						if (bProgs)
						{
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

		/// <summary>
		/// A file that is missing or fails to deserialize leaves m_data unchanged. When m_data is
		/// null, which is how Reload calls this, the lists start empty. Any pending lines from both
		/// side files are then merged in.
		/// </summary>
		private void Init()
		{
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

			InitUnSavedItems(true);
			InitUnSavedItems(false);
		}

		[Serializable]
		public class CacheItem
		{
			/// <summary>
			/// The fields are public so that XmlSerializer writes and reads them. m_bAllow defaults
			/// to true when the element is absent from the file.
			/// </summary>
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
		/// Orders items by their value, ignoring case.
		/// </summary>
		internal class CacheItemComparer : IComparer
		{
			int IComparer.Compare(object x,  object y)
			{
				CacheItem itemX = (CacheItem)x;
				// The second argument is either another item during Sort, or the raw search key
				// during BinarySearch.
				if (y is CacheItem)
				{
					CacheItem itemY = (CacheItem)y;
					return new CaseInsensitiveComparer().Compare(itemX.m_stValue, itemY.m_stValue);
				}
				return new CaseInsensitiveComparer().Compare(itemX.m_stValue, y);
			}
		}

		[Serializable]
		public class CacheData
		{
			/// <summary>
			/// The element names fix the XML layout, so renaming them would stop older files from
			/// loading into these lists.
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

	/// <summary>
	/// The main window: the seven frames on tabs, the status strip with their counts and the
	/// CPU and memory gauges, the Help menu of ObveVik, and the services the frames and dialogs
	/// call on their ParentForm/Owner.
	/// </summary>
	public class WinFortress : System.Windows.Forms.Form
	{
		#region Nested types

		/// <summary>
		/// A process as found by GetProcessByID: its WMI name, its executable path (empty when WMI
		/// gives none) and its Process object.
		/// </summary>
		public class CProcessID
		{
			public string m_stName = string.Empty;
			public string m_stFilename = string.Empty;
			public System.Diagnostics.Process m_process;
		}

		public enum SearchSite
		{
			Yandex,
			Google,
			PCPitStop,
			Yahoo,
			MSN
		}

		/// <summary>
		/// Three on/off switches, all on by default, that are stored under Reg in the settings
		/// file.
		/// </summary>
		public class CConfigReg
		{
			public bool bProtectStartup = true;
			public bool bProtectAssociations = true;
			public bool bProtectCustom = true;
		}

		/// <summary>
		/// The settings, kept in Data\Settings.xml.
		/// </summary>
		public class CConfig
		{
			/// <summary>
			/// This path is worked out from stSkin by LoadSettings each time the settings load, so
			/// it is never saved.
			/// </summary>
			[XmlIgnore]
			public string stSkinCurrentPath = string.Empty;
			public string stSkin = "Default";
			public bool bAutoAllow = false;
			public bool bLogFiles = true;
			public bool bLogRegistry = true;
			public CConfigReg Reg = new CConfigReg();
		}

		/// <summary>
		/// The skin's colours (packed ARGB), kept in skin.xml of the skin folder.
		/// </summary>
		public class CSkinConfig
		{
			public int iColBk = System.Drawing.Color.FromArgb(32, 40, 56).ToArgb();
			public int iColButtonBk = System.Drawing.Color.FromArgb(56, 72, 104).ToArgb();
		}

		#endregion

		#region Data members

		/// <summary>
		/// Handle to the system small-icon image list, set once in the constructor and shared
		/// through this static field.
		/// </summary>
		public static IntPtr m_ipImageListSmall = IntPtr.Zero;

		public CConfig Config = new CConfig();
		public CSkinConfig SkinConfig = new CSkinConfig();
		public System.Drawing.Image AlertImage;

		public ToolStripStatusLabel tsslProcesses;
		public ToolStripStatusLabel tsslStartup;
		public ToolStripStatusLabel tsslIE;
		public ToolStripStatusLabel tsslService;
		public ToolStripStatusLabel tsslRegistry;
		public ToolStripStatusLabel tsslFiles;
		private ToolStripStatusLabel tsslCPU;
		private ToolStripStatusLabel tsslRAM;

		public FrameProcessList m_FrameProcList;
		public FrameAutorun m_FrameAutorun;
		public FrameIE m_FrameIE;
		public FrameServices m_FrameServices;
		public FrameRegistry m_FrameRegistry;
		public FrameFiles m_FrameFiles;
		public FramePrison m_FramePrison;

		private TabControl m_tabMain;
		private MenuStrip m_menuMain;
		private StatusStrip m_statusMain;
		private Timer m_timerStatus;
		private SystemManager m_sysManager = new SystemManager();
		private OnlineSupport m_onlineSupport = new OnlineSupport();
		/// <summary>
		/// Serializes GetProcessByID, which is called from timers and from other threads.
		/// </summary>
		private readonly object m_lockProcess = new object();

		/// <summary>
		/// This path is relative to the executable's folder, and Application.StartupPath is
		/// prepended to it.
		/// </summary>
		private const string m_cstSettingsFile = "\\Data\\Settings.xml";

		#endregion

		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			// The native library is checked before LoadDLL, so a missing or damaged copy ends the
			// program with a message instead of failing later.
			if (!sys012k.IsDLLValid())
			{
				MessageBox.Show("The program's library sys012k.dll is missing or damaged. Please reinstall WinFortress.", "WinFortress",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			sys012k.LoadDLL();
			// Exceptions on the UI thread go to ThreadException, and those on other threads reach
			// UnhandledException. Both handlers hand the exception to
			// OnlineSupport.ExceptionReport.
			Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
			Application.Run(new WinFortress());
		}

		private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			OnlineSupport.ExceptionReport(e.Exception);
		}

		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			OnlineSupport.ExceptionReport((Exception)e.ExceptionObject);
		}

		public WinFortress()
		{
			// The settings must load first, because LoadSkinFiles takes its folder from
			// Config.stSkinCurrentPath.
			LoadSettings();
			LoadSkinFiles();
			Win32.SHFILEINFO shfi = new Win32.SHFILEINFO();
			// With SHGFI_SYSICONINDEX, SHGetFileInfo returns the handle of the system image list
			// rather than an icon, and SHGFI_SMALLICON selects the small list.
			m_ipImageListSmall = Win32.SHGetFileInfo(string.Empty, 0, ref shfi, (uint)Marshal.SizeOf(shfi), Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_SMALLICON);
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			m_menuMain = new MenuStrip();
			ToolStripMenuItem tsmiFile = new ToolStripMenuItem("&File");
			tsmiFile.DropDownItems.Add("E&xit", null, delegate { Close(); });
			ToolStripMenuItem tsmiHelp = new ToolStripMenuItem("&Help");
			m_menuMain.Items.AddRange(new ToolStripItem[] { tsmiFile, tsmiHelp });

			m_statusMain = new StatusStrip();
			tsslProcesses = new ToolStripStatusLabel();
			tsslStartup = new ToolStripStatusLabel();
			tsslIE = new ToolStripStatusLabel();
			tsslService = new ToolStripStatusLabel();
			tsslRegistry = new ToolStripStatusLabel();
			tsslFiles = new ToolStripStatusLabel();
			tsslCPU = new ToolStripStatusLabel();
			tsslRAM = new ToolStripStatusLabel();
			m_statusMain.Items.AddRange(new ToolStripItem[] { tsslProcesses, tsslStartup, tsslIE, tsslService, tsslRegistry, tsslFiles, tsslCPU, tsslRAM });

			m_FrameProcList = new FrameProcessList();
			m_FrameAutorun = new FrameAutorun();
			m_FrameIE = new FrameIE();
			m_FrameServices = new FrameServices();
			m_FrameRegistry = new FrameRegistry();
			m_FrameFiles = new FrameFiles();
			m_FramePrison = new FramePrison();

			// The frames' Resize handlers cast ParentForm, so each frame joins the form's tree
			// before it is sized.
			m_tabMain = new TabControl();
			m_tabMain.Dock = DockStyle.Fill;
			Controls.Add(m_tabMain);
			AddTab("Processes", m_FrameProcList);
			AddTab("Startup", m_FrameAutorun);
			AddTab("IE Plugins", m_FrameIE);
			AddTab("Services", m_FrameServices);
			AddTab("Registry", m_FrameRegistry);
			AddTab("Files", m_FrameFiles);
			AddTab("Prison", m_FramePrison);

			m_timerStatus = new Timer();
			m_timerStatus.Interval = 1000;
			m_timerStatus.Tick += new EventHandler(timerStatus_Tick);

			Controls.Add(m_statusMain);
			Controls.Add(m_menuMain);
			MainMenuStrip = m_menuMain;
			ClientSize = new System.Drawing.Size(800, 560);
			MinimumSize = new System.Drawing.Size(640, 480);
			StartPosition = FormStartPosition.CenterScreen;
			Text = "WinFortress";
			Load += new EventHandler(WinFortress_Load);

			m_onlineSupport.Init(tsmiHelp);
		}

		private void AddTab(string stText, WCLPro.TransparentFrame frame)
		{
			TabPage page = new TabPage(stText);
			// The page joins the tab control, which is already on the form, before the frame is
			// added, so the frame can reach ParentForm at once.
			m_tabMain.TabPages.Add(page);
			page.Controls.Add(frame);
			frame.Dock = DockStyle.Fill;
		}

		/// <summary>
		/// Starts the frames in the order their code needs: the counts, the skins, then the
		/// lists; Registry and Files load their drivers before Prison hands them the prisoners.
		/// </summary>
		private void WinFortress_Load(object sender, EventArgs e)
		{
			// Reading Handle forces each frame's window handle to be created before any PreInit or
			// Init call runs. The local variable is not otherwise used.
			foreach (TabPage page in m_tabMain.TabPages)
			{
				IntPtr hFrame = page.Controls[0].Handle;
			}
			// Only the first four frames have a PreInit step.
			m_FrameProcList.PreInit();
			m_FrameAutorun.PreInit();
			m_FrameIE.PreInit();
			m_FrameServices.PreInit();
			LoadFramesSkin();
			m_FrameProcList.Init();
			m_FrameAutorun.Init();
			m_FrameIE.Init();
			m_FrameServices.Init();
			m_FrameRegistry.Init();
			m_FrameFiles.Init();
			m_FramePrison.Init();
			m_onlineSupport.InitWebUpdate(true, true, "http://www.tallatro.com/viewprogram.php?prog=21");
			// Calls the tick once directly so the labels are filled without waiting the first
			// second. The handler ignores its arguments, so passing nulls is fine.
			timerStatus_Tick(null, null);
			m_timerStatus.Start();
		}

		/// <summary>
		/// Reapplies the current skin to every frame. WndProc calls it again after a skin change.
		/// </summary>
		private void LoadFramesSkin()
		{
			m_FrameProcList.LoadSkin();
			m_FrameAutorun.LoadSkin();
			m_FrameIE.LoadSkin();
			m_FrameServices.LoadSkin();
			m_FrameRegistry.LoadSkin();
			m_FrameFiles.LoadSkin();
			m_FramePrison.LoadSkin();
		}

		protected override void WndProc(ref Message m)
		{
			// When the skins-updated message arrives, the skin files are reread before the frames
			// take them. The message then still goes on to the base handler.
			if (m.Msg == WMUserMessages.WM_SKINS_UPDATED)
			{
				LoadSkinFiles();
				LoadFramesSkin();
			}
			base.WndProc(ref m);
		}

		protected override void OnClosed(EventArgs e)
		{
			// The timer is stopped first, so no tick can run against OnlineSupport after it has
			// been disposed.
			m_timerStatus.Stop();
			m_onlineSupport.Dispose();
			base.OnClosed(e);
		}

		private void timerStatus_Tick(object sender, EventArgs e)
		{
			// Runs every 1000 ms, as set in InitializeComponent.
			m_FrameRegistry.UpdateHistoryMonitor();
			m_FrameFiles.UpdateHistoryMonitor();
			int iPercent, iUsed, iTotal;
			// The RAM label shows the used and total values from GetRAM, with "Mb" appended.
			// iPercent is not shown.
			m_sysManager.GetRAM(out iPercent, out iUsed, out iTotal);
			tsslRAM.Text = string.Format("RAM: {0}/{1} Mb", iUsed, iTotal);
			try
			{
				tsslCPU.Text = string.Format("CPU: {0}%", m_sysManager.GetCPUUsage());
			}
			catch (NullReferenceException)
			{
				// No performance data is kept (the perfstats host is not running).
				tsslCPU.Text = "CPU: -";
			}
		}

		#region Settings and skin

		private void LoadSettings()
		{
			// A missing file keeps the defaults from the field initializer.
			string stFile = Application.StartupPath + m_cstSettingsFile;
			if (File.Exists(stFile))
			{
				try
				{
					// XmlSerializer reports malformed or mismatched XML as
					// InvalidOperationException, which resets the settings to their defaults.
					using (StreamReader reader = new StreamReader(stFile))
						Config = (CConfig)new XmlSerializer(typeof(CConfig)).Deserialize(reader);
				}
				catch (InvalidOperationException)
				{
					Config = new CConfig();
				}
			}
			// For example, StartupPath "C:\WF" and stSkin "Default" give "C:\WF\Skins\Default\".
			// The trailing separator lets LoadSkinFiles append file names directly.
			Config.stSkinCurrentPath = Path.Combine(Path.Combine(Application.StartupPath, "Skins"), Config.stSkin) + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// Saves Config; the frames call it after every change, also while they start.
		/// </summary>
		public void SaveSettingsPost()
		{
			// Creates the Data folder when it does not yet exist, so the first save succeeds.
			Directory.CreateDirectory(Application.StartupPath + "\\Data");
			using (StreamWriter writer = new StreamWriter(Application.StartupPath + m_cstSettingsFile))
				new XmlSerializer(typeof(CConfig)).Serialize(writer, Config);
		}

		private void LoadSkinFiles()
		{
			string stSkinFile = Config.stSkinCurrentPath + "skin.xml";
			// skin.xml is optional and, when absent, the colours stay at their defaults. The three
			// image files below are read unconditionally, and FromFile or the Icon constructor
			// throws if one is missing.
			if (File.Exists(stSkinFile))
			{
				using (StreamReader reader = new StreamReader(stSkinFile))
					SkinConfig = (CSkinConfig)new XmlSerializer(typeof(CSkinConfig)).Deserialize(reader);
			}
			BackgroundImage = System.Drawing.Image.FromFile(Config.stSkinCurrentPath + "background.png");
			AlertImage = System.Drawing.Image.FromFile(Config.stSkinCurrentPath + "alert.png");
			Icon = new System.Drawing.Icon(Config.stSkinCurrentPath + "WinFortress.ico");
		}

		#endregion

		#region Processes

		/// <summary>
		/// Looks the process up as Win32_Process reports it; false when it is gone. Called from
		/// the timers and the alert threads.
		/// </summary>
		public bool GetProcessByID(int iPID, out CProcessID proc)
		{
			proc = null;
			// The lookup walks every Win32_Process instance and stops at the first one whose
			// ProcessId matches.
			lock (m_lockProcess)
			{
				using (ManagementClass processes = new ManagementClass("Win32_Process"))
				{
					foreach (ManagementObject mo in processes.GetInstances())
					{
						// WMI gives ProcessId as an unsigned 32-bit value, so iPID is cast to uint
						// to compare with it.
						if ((uint)mo.Properties["ProcessId"].Value != (uint)iPID)
							continue;
						try
						{
							proc = new CProcessID();
							// GetProcessById throws ArgumentException when the process has exited
							// since WMI listed it. In that case the method gives back null and
							// false.
							proc.m_process = System.Diagnostics.Process.GetProcessById(iPID);
						}
						catch (ArgumentException)
						{
							proc = null;
							return false;
						}
						proc.m_stName = mo.Properties["Name"].Value.ToString();
						// ExecutablePath can be null, and then m_stFilename is left empty.
						object oPath = mo.Properties["ExecutablePath"].Value;
						proc.m_stFilename = oPath == null ? string.Empty : oPath.ToString();
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Kills every running process with one of these image names.
		/// </summary>
		public void KillProcess(string[] names)
		{
			// Each process is compared against the names, ignoring case, and the inner break stops
			// a process from being killed twice when the list holds the same name more than once.
			using (ManagementClass processes = new ManagementClass("Win32_Process"))
			{
				foreach (ManagementObject mo in processes.GetInstances())
				{
					string stName = mo.Properties["Name"].Value.ToString();
					foreach (string name in names)
					{
						if (string.Compare(stName, name, true) == 0)
						{
							KillProcess((int)(uint)mo.Properties["ProcessId"].Value);
							break;
						}
					}
				}
			}
		}

		public void KillProcess(int iPID)
		{
			try
			{
				System.Diagnostics.Process proc = System.Diagnostics.Process.GetProcessById(iPID);
				proc.Kill();
				// Waits up to one second for the process to end. The result of the wait is not
				// checked.
				proc.WaitForExit(1000);
			}
			catch (Exception ex)
			{
				// Only these three exceptions are shown to the user: an exited or unknown id, a
				// process that is no longer available, and a refused kill. Anything else is
				// rethrown.
				if (!(ex is ArgumentException) && !(ex is InvalidOperationException) && !(ex is Win32Exception))
					throw;
				MessageBox.Show(ex.Message, "Kill process");
			}
		}

		#endregion

		#region Shell: icons, folders, web

		/// <summary>
		/// Gives the icon's index in the system image list, using the flags the caller passes. An
		/// empty path or a failed call gives false and index 0.
		/// </summary>
		public bool GetIcon(string stPath, uint uiFlags, out int iIconIndex)
		{
			iIconIndex = 0;
			if (stPath == null || stPath.Length == 0)
				return false;
			Win32.SHFILEINFO shfi = new Win32.SHFILEINFO();
			if (Win32.SHGetFileInfo(stPath, Win32.FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), uiFlags) == IntPtr.Zero)
				return false;
			iIconIndex = shfi.iIcon;
			return true;
		}

		/// <summary>
		/// Gives an Icon object that the caller owns, built from the icon handle that SHGetFileInfo
		/// returns.
		/// </summary>
		public bool GetIcon(string stPath, uint uiFlags, out System.Drawing.Icon icon)
		{
			icon = null;
			if (stPath == null || stPath.Length == 0)
				return false;
			Win32.SHFILEINFO shfi = new Win32.SHFILEINFO();
			if (Win32.SHGetFileInfo(stPath, Win32.FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), uiFlags | Win32.SHGFI_ICON) == IntPtr.Zero
				|| shfi.hIcon == IntPtr.Zero)
				return false;
			// Icon.FromHandle does not take ownership of the handle, so the icon is cloned first
			// and the shell's handle is then released with DestroyIcon.
			icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(shfi.hIcon).Clone();
			Win32.DestroyIcon(shfi.hIcon);
			return true;
		}

		/// <summary>
		/// Opens the folder that holds the file.
		/// </summary>
		public void Locate(string stPath)
		{
			string stFolder;
			// Nothing is opened when the path has no folder part, such as a bare "notepad.exe".
			if (!RetrieveExeFolder(stPath, out stFolder))
				return;
			try
			{
				System.Diagnostics.Process.Start(stFolder);
			}
			catch (Win32Exception ex)
			{
				MessageBox.Show(ex.Message, "Locate");
			}
		}

		public void SearchOnWeb(string stPath, SearchSite site)
		{
			string stName;
			RetrieveExeName(stPath, out stName);
			// The query is the bare executable name. When no name can be taken, the whole path is
			// used, and either one is escaped for the URL.
			string stQuery = Uri.EscapeDataString(stName.Length > 0 ? stName : stPath);
			string stURL = string.Empty;
			switch (site)
			{
				case SearchSite.Yandex:		stURL = "http://www.yandex.ru/yandsearch?text=" + stQuery; break;
				case SearchSite.Google:		stURL = "http://www.google.com/search?q=" + stQuery; break;
				case SearchSite.PCPitStop:	stURL = "http://www.pcpitstop.com/search/default.asp?q=" + stQuery; break;
				case SearchSite.Yahoo:		stURL = "http://search.yahoo.com/search?p=" + stQuery; break;
				case SearchSite.MSN:		stURL = "http://search.msn.com/results.aspx?q=" + stQuery; break;
			}
			try
			{
				System.Diagnostics.Process.Start(stURL);
			}
			catch (Win32Exception ex)
			{
				MessageBox.Show(ex.Message, "Search on the web");
			}
		}

		#endregion

		#region Lists

		public bool IsQuestionShowOk(string stCaption, string stText, ListView lv)
		{
			StringBuilder sb = new StringBuilder(stText);
			// Each selected item's text is added after stText on its own line. The method returns
			// true only when Yes is pressed.
			foreach (ListViewItem item in lv.SelectedItems)
				sb.Append(item.Text).Append('\n');
			return MessageBox.Show(sb.ToString(), stCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		/// <summary>
		/// Fits the columns to the list's width, keeping their proportions.
		/// </summary>
		public void ChangeListViewColumnWidth(ListView lv)
		{
			if (lv.Columns.Count == 0)
				return;
			int iTotal = 0;
			foreach (ColumnHeader column in lv.Columns)
				iTotal += Math.Max(column.Width, 1);
			// The 4 pixels held back keep the columns slightly narrower than the client area.
			int iWidth = lv.ClientSize.Width - 4;
			if (iWidth <= 0)
				return;
			int iLeft = iWidth;
			for (int i = 0; i < lv.Columns.Count - 1; i++)
			{
				// Each column keeps its share of the total. For example, columns 100 and 300 in a
				// 204-pixel client give iWidth 200; the first becomes 100*200/400 = 50 and the
				// last becomes the remaining 150.
				int iCol = Math.Max(lv.Columns[i].Width, 1) * iWidth / iTotal;
				lv.Columns[i].Width = iCol;
				iLeft -= iCol;
			}
			// The last column takes whatever integer division left over, and is never narrower
			// than 1.
			lv.Columns[lv.Columns.Count - 1].Width = Math.Max(iLeft, 1);
		}

		/// <summary>
		/// The list of the tab shown, for the detail dialogs' current-row calls.
		/// </summary>
		private ListView CurrentListView()
		{
			// The tab indexes follow the AddTab order. The Registry, Files and Prison tabs give
			// null, so the current-item calls return false there.
			switch (m_tabMain.SelectedIndex)
			{
				case 0: return m_FrameProcList.lv;
				case 1: return m_FrameAutorun.lv;
				case 2: return m_FrameIE.lv;
				case 3: return m_FrameServices.lv;
			}
			return null;
		}

		public bool GetCurrentLVItem(out ListViewItem item)
		{
			item = null;
			ListView lv = CurrentListView();
			// Only the first selected item is used.
			if (lv == null || lv.SelectedItems.Count == 0)
				return false;
			item = lv.SelectedItems[0];
			return true;
		}

		public bool GetCurrentItemData(out object data)
		{
			ListViewItem item;
			// A selected item whose Tag is null still counts as no data, so the method returns
			// false.
			data = GetCurrentLVItem(out item) ? item.Tag : null;
			return data != null;
		}

		public void SetNextItem()
		{
			MoveSelection(1);
		}

		public void SetPrevItem()
		{
			MoveSelection(-1);
		}

		private void MoveSelection(int iStep)
		{
			ListViewItem item;
			if (!GetCurrentLVItem(out item))
				return;
			ListView lv = item.ListView;
			int iIndex = item.Index + iStep;
			// The selection stops at the first and last items and does not wrap around.
			if (iIndex < 0 || iIndex >= lv.Items.Count)
				return;
			// Other selections are cleared first, so exactly one item is left selected.
			lv.SelectedItems.Clear();
			lv.Items[iIndex].Selected = true;
			lv.Items[iIndex].Focused = true;
			lv.EnsureVisible(iIndex);
		}

		/// <summary>
		/// The service selected in the Services list: its command line, its executable and its
		/// Win32_Service object.
		/// </summary>
		public void GetCurrentService_Path(out string stPath, out string stFile, out ManagementObject svc)
		{
			stPath = string.Empty;
			stFile = string.Empty;
			svc = null;
			ListView lv = m_FrameServices.lv;
			if (lv.SelectedItems.Count == 0)
				return;
			string stName = lv.SelectedItems[0].Text;
			// Services are matched by name, ignoring case, and the first match wins. svc is left
			// undisposed so the caller can still use it.
			ManagementClass services = new ManagementClass("Win32_Service");
			foreach (ManagementObject mo in services.GetInstances())
			{
				if (string.Compare(mo.Properties["Name"].Value.ToString(), stName, true) != 0)
					continue;
				svc = mo;
				object oPath = mo.Properties["PathName"].Value;
				stPath = oPath == null ? string.Empty : oPath.ToString();
				stFile = stPath;
				// stPath stays the full command line and stFile becomes just the executable. For
				// example, "C:\Windows\system32\svchost.exe -k netsvcs" gives stFile
				// "C:\Windows\system32\svchost.exe".
				RetrieveExePath(ref stFile);
				break;
			}
			services.Dispose();
		}

		#endregion

		#region Paths

		/// <summary>
		/// Turns a command line into the executable's path: the quoted part, or what ends in
		/// .exe, or up to the first space; %VARIABLES% expanded.
		/// </summary>
		public bool RetrieveExePath(ref string stCmdLine)
		{
			string stPath = Environment.ExpandEnvironmentVariables(stCmdLine.Trim());
			if (stPath.StartsWith("\""))
			{
				int iEnd = stPath.IndexOf('"', 1);
				// An unclosed opening quote gives everything after it.
				stPath = iEnd > 0 ? stPath.Substring(1, iEnd - 1) : stPath.Substring(1);
			}
			else
			{
				int iExe = stPath.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
				// The cut is made after ".exe", so '"C:\App\a.exe" -x' style arguments after an
				// unquoted exe are dropped. ".exe" at position 0 is not treated as a match.
				if (iExe > 0)
					stPath = stPath.Substring(0, iExe + 4);
				else if (!File.Exists(stPath) && stPath.IndexOf(' ') > 0)
					stPath = stPath.Substring(0, stPath.IndexOf(' '));
			}
			stCmdLine = stPath;
			return stPath.Length > 0;
		}

		/// <summary>
		/// The bare file name of a path or command line, e.g. "explorer.exe".
		/// </summary>
		public bool RetrieveExeName(string stCmdLine, out string stName)
		{
			string stPath = stCmdLine;
			RetrieveExePath(ref stPath);
			// When there is no separator, LastIndexOfAny gives -1, and the +1 makes the whole path
			// the name.
			stName = stPath.Substring(stPath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
			return stName.Length > 0;
		}

		/// <summary>
		/// The folder of the executable, with its closing separator.
		/// </summary>
		public bool RetrieveExeFolder(string stExePath, out string stFolder)
		{
			string stPath = stExePath;
			RetrieveExePath(ref stPath);
			// When there is no separator, the folder is empty and the method returns false.
			stFolder = stPath.Substring(0, stPath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
			return stFolder.Length > 0;
		}

		#endregion

		#region Filters beside the exe

		public void Filter_Save(string stFilename, ListView lv)
		{
			// Writes the text of each item as one line in a file next to the executable, replacing
			// any earlier content.
			using (StreamWriter writer = new StreamWriter(Application.StartupPath + "\\" + stFilename))
			{
				foreach (ListViewItem item in lv.Items)
					writer.WriteLine(item.Text);
			}
		}

		public bool Filter_Read(string stFilename, out ArrayList arrItems)
		{
			arrItems = new ArrayList();
			string stFile = Application.StartupPath + "\\" + stFilename;
			// A missing file gives false and an empty list. Empty lines in an existing file are
			// skipped.
			if (!File.Exists(stFile))
				return false;
			foreach (string stLine in File.ReadAllLines(stFile))
			{
				if (stLine.Length > 0)
					arrItems.Add(stLine);
			}
			return true;
		}

		#endregion
	}
}
