/*
 * Keeps a list of applications and stores it as XML in a single file. Each entry is an AppItem
 * holding the application's path and name, a log folder, two LogFile logs and two sorted lists of
 * registry keys and directory paths. The constructor builds the file path, then Init loads the
 * file and rebuilds each item's logs, which are left out of the XML. Find uses a binary search to
 * locate an application by path, then runs a second binary search in that item's registry or
 * directory list, where a list entry also covers values below it in the path. Save writes the
 * whole list back, and Remove drops an item and deletes its log folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Permissions;
using System.Xml.Serialization;

namespace WinFortress {
    /// <summary>
    /// Code that links to members of this class must carry the strong name with the public key
    /// given here; the demand is checked when the calling code is compiled.
    /// </summary>
    [StrongNameIdentityPermissionAttribute(SecurityAction.LinkDemand, PublicKey =
        "0024000004800000940000000602000000240000525341310004000001000100ab9bf8a87463"
        + "c713705a83eec8a6f6f5eeac2578ced901c02a5458ecfc79b2fe18043caebb55ac9a722e8b20"
        + "201cb098a399cd09037e939620dd058e0ccfee106dce1f616a9f3d7cbfb8f171495ac546cc93"
        + "69cecfa1f47fb38b317ad42ad821aa7a086e1b9199cf4d26950c5612a7f1bcd36102c0baaac23"
        + "ed5e7d19c70d3b9"
    )]
    public class PrisonContainer {
        /// <summary>
        /// Holds AppItem objects. Find's binary search works only if the list is ordered by
        /// m_stAppPath without regard to case, the order AppItemComparer gives. Assigning through
        /// List replaces the whole list, so the caller is responsible for that order.
        /// </summary>
        private ArrayList m_list;

        public ArrayList List {
            get { return m_list; }
            set { m_list = value; }
        }

        /// <summary>
        /// Full path of the XML file, set once in the constructor.
        /// </summary>
        private string m_stFilename = string.Empty;

        // ************************************************************************
        // PrisonContainer()
        // ************************************************************************
        public PrisonContainer(string stDir, string stFilename) {
            if (Directory.Exists(stDir) == false) {
                Directory.CreateDirectory(stDir);
            }

            // No separator is inserted, so stDir must end with one: "C:\Data\" plus "apps.xml"
            // gives "C:\Data\apps.xml".
            m_stFilename = stDir + stFilename;
            Init();
        }

        // ************************************************************************
        // Save()
        // ************************************************************************
        public void Save() {
            XmlSerializer xSerializer = null;

            try {
                // AppItem is passed as an extra type because the ArrayList is untyped; the
                // serializer needs it to write AppItem elements. If construction fails, Save
                // returns without writing anything.
                xSerializer = new XmlSerializer(typeof(ArrayList), new Type[1] { typeof(AppItem) });
            }
            catch { }

            if (xSerializer == null) {
                return;
            }

            // The StreamWriter overwrites the file, so each save replaces the stored list as a
            // whole.
            StreamWriter sw = new StreamWriter(m_stFilename);

            xSerializer.Serialize(sw, m_list);
            sw.Close();
        }

        // ************************************************************************
        // Init()
        // ************************************************************************
        private void Init() {
            if (File.Exists(m_stFilename) == true) {
                // Uses the same serializer setup as Save, so a saved file reads back as AppItem
                // objects.
                XmlSerializer xSerializer = new XmlSerializer(typeof(ArrayList), new Type[1] { typeof(AppItem) });
                StreamReader sr = new StreamReader(m_stFilename);

                try {
                    // A file that fails to deserialize leaves m_list null, and the check below
                    // turns that into an empty list.
                    m_list = (ArrayList)xSerializer.Deserialize(sr);
                }
                catch (Exception) {
                }

                sr.Close();
            }

            if (m_list == null) {
                m_list = new ArrayList();
            }
            else {
                // The log fields are XmlIgnore, so every loaded item has null logs until InitLogs
                // rebuilds them from the stored name and log folder.
                foreach (AppItem item in m_list) {
                    item.InitLogs();
                }
            }
        }

        // ************************************************************************
        // Remove()
        // ************************************************************************
        public void Remove(AppItem item) {
            // AppItem does not override Equals, so the match is by reference. item must be the
            // very object held in the list, such as one returned by Find, not a copy with the same
            // path.
            for (int c = 0; c < m_list.Count; c++) {
                AppItem i = (AppItem)m_list[c];

                if (i.Equals(item) == true) {
                    // The log folder is deleted with all its contents before the entry leaves the
                    // list.
                    if (Directory.Exists(item.m_stLogDir) == true) {
                        Directory.Delete(item.m_stLogDir, true);
                    }

                    // Emptying the lists also affects any other holder of this same AppItem
                    // object.
                    i.m_listDirs.Clear();
                    i.m_listRegistry.Clear();
                    m_list.RemoveAt(c);
                    break;
                }
            }
        }

        // ************************************************************************
        // Find()
        // ************************************************************************
        public bool Find(string stFilename, string stValue, EN_SEARCH_TYPE stype, out bool bAllow, out AppItem appItem) {
            // Returns true when an application with path stFilename exists, and sets bAllow to
            // whether stValue matches its chosen list. For example, an item "C:\App\x.exe" whose
            // DirsList holds "C:\Temp", searched with DIRS and "c:\temp\log.txt", gives true with
            // bAllow true. When no application matches, both outs stay null or false.
            appItem = null;
            bAllow = false;

            // ArrayList.BinarySearch passes each list element as x and stFilename as y to the
            // comparer, which is why AppItemComparer accepts a plain string on the right; a
            // negative result means not found.
            int iIndex = m_list.BinarySearch(stFilename, new AppItemComparer());

            if (iIndex < 0) {
                return false;
            }

            appItem = (AppItem)m_list[iIndex];
            bAllow = Find(stValue, appItem, stype);

            return true;
        }

        // ************************************************************************
        // Find()
        // ************************************************************************
        private bool Find(string stValue, AppItem item, EN_SEARCH_TYPE stype) {
            int iIndex = -1;

            switch (stype) {
                case EN_SEARCH_TYPE.REGISTRY:
                    // The chosen list must be sorted in the order AppItemValueComparer gives. Any
                    // stype other than the two cases leaves iIndex at -1, so the result is false.
                    iIndex = item.m_listRegistry.BinarySearch(stValue, new AppItemValueComparer());
                    break;
                case EN_SEARCH_TYPE.DIRS:
                    iIndex = item.m_listDirs.BinarySearch(stValue, new AppItemValueComparer());
                    break;
            }

            if (iIndex >= 0) {
                return true;
            }

            return false;
        }

        public enum EN_SEARCH_TYPE : int {
            REGISTRY,
            DIRS
        }

        [Serializable]
        public class AppItem {
            /// <summary>
            /// Parameterless constructor for XmlSerializer, which needs one to create items; both
            /// lists start empty.
            /// </summary>
            public AppItem()
                : base() {
                m_listRegistry = new ArrayList();
                m_listDirs = new ArrayList();
            }

            public AppItem(
                string stAppPath,
                string stAppName,
                string stLogDir,
                ArrayList listRegistry,
                ArrayList listDirs)
                : base() {
                // The caller's lists are assigned directly rather than copied.
                m_listRegistry = listRegistry;
                m_listDirs = listDirs;
                Init(stAppPath, stAppName, stLogDir);
            }

            public AppItem(
                string stAppPath,
                string stAppName,
                string stLogDir)
                : base() {
                m_listRegistry = new ArrayList();
                m_listDirs = new ArrayList();
                Init(stAppPath, stAppName, stLogDir);
            }

            public string m_stAppPath = string.Empty;
            public string m_stAppName = string.Empty;
            public string m_stLogDir = string.Empty;
            public bool m_bLogRegistry = true;
            public bool m_bLogFiles = true;

            /// <summary>
            /// Kept out of the XML and rebuilt by InitLogs after every load.
            /// </summary>
            [XmlIgnore]
            public LogFile m_logFile;

            [XmlIgnore]
            public LogFile m_logRegistry;

            /// <summary>
            /// IsNullable lets a null list be written as a nil element rather than omitted.
            /// </summary>
            [XmlArray(ElementName = "RegistryList", IsNullable = true)]
            public ArrayList m_listRegistry;

            [XmlArray(ElementName = "DirsList", IsNullable = true)]
            public ArrayList m_listDirs;

            // ************************************************************************
            // Init()
            // ************************************************************************
            private void Init(
                string stAppPath,
                string stAppName,
                string stLogDir) {
                // stLogDir must end with a separator: "C:\Logs\" with the name "notepad" gives
                // "C:\Logs\notepad\".
                m_stLogDir = stLogDir + stAppName + "\\";

                if (Directory.Exists(m_stLogDir) == false) {
                    Directory.CreateDirectory(stLogDir);
                }

                m_stAppPath = stAppPath;
                m_stAppName = stAppName;
                InitLogs();
            }

            // ************************************************************************
            // InitLogs()
            // ************************************************************************
            public void InitLogs() {
                // Recreates the log folder if it has gone missing, for example after a load from
                // XML.
                if (Directory.Exists(m_stLogDir) == false) {
                    Directory.CreateDirectory(m_stLogDir);
                }

                string[] header;
                string stTitle;
                string stFilename;

                header = new string[4];
                header[0] = "Time";
                header[1] = "Module";
                header[2] = "Access";
                header[3] = "Key";
                stTitle = string.Format("'{0}' Registry Log", m_stAppName);
                // Files are named after the application, so the name "notepad" gives
                // "notepad_RegistryLog.html" and "notepad_FileLog.html", and two items with the
                // same name share both files.
                stFilename = string.Format("{0}_RegistryLog.html", m_stAppName);
                m_logRegistry = new LogFile(m_stLogDir, stFilename, stTitle, header);

                header = new string[4];
                header[0] = "Time";
                header[1] = "Module";
                header[2] = "Access";
                header[3] = "File Created/Overwrited";
                stTitle = string.Format("'{0}' File Log", m_stAppName);
                stFilename = string.Format("{0}_FileLog.html", m_stAppName);
                m_logFile = new LogFile(m_stLogDir, stFilename, stTitle, header);
            }
        }

        internal class AppItemComparer : IComparer {
            #region IComparer Members

            /// <summary>
            /// x is cast to AppItem, so it must be the list element. y may be another AppItem or
            /// the path string being searched for. Paths compare without regard to case, so
            /// "C:\APP.EXE" equals "c:\app.exe".
            /// </summary>
            int IComparer.Compare(object x, object y) {
                AppItem item = (AppItem)x;

                if (y is AppItem) {
                    AppItem itemY = (AppItem)y;

                    return (new CaseInsensitiveComparer().Compare(item.m_stAppPath, itemY.m_stAppPath));
                }
                else {
                    return (new CaseInsensitiveComparer().Compare(item.m_stAppPath, y));
                }
            }

            #endregion
        }

        internal class AppItemValueComparer : IComparer {
            #region IComparer Members

            int IComparer.Compare(object x, object y) {
                // x is the stored entry and y the value searched for.
                string stValue = (string)x;
              string stY = (string)y;

              // Only the first stValue.Length characters of y are compared, so an entry matches
              // any value it begins: the entry "HKLM\Software" against "hklm\software\x" gives 0.
              int iCompare = string.Compare(stValue, 0, stY, 0, stValue.Length, true);
              // The entry must end at a separator of the path: "C:\\Data" does not cover
              // "C:\\DataX\\a.txt", which is then ordered by the whole text.
              if (iCompare == 0 && stY.Length > stValue.Length && !stValue.EndsWith("\\") && !stValue.EndsWith("/")
                  && stY[stValue.Length] != '\\' && stY[stValue.Length] != '/')
                  iCompare = string.Compare(stValue, stY, true);

              // A result of zero counts as a match for BinarySearch in Find.
              return iCompare;
            }

            #endregion
        }
    }
}
