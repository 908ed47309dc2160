/*
 * Stores a list of registry key entries in a text file in the application's startup folder and
 * reads it back. Each line holds a sign character, a separator and the key, where "+" marks the
 * entry as filtered. Save writes the lines, and Load parses them into RegistryKeyItem objects.
 * LoadForFilter chains Load with GetItemsForFilter to return only the key strings of flagged
 * entries.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;

namespace WinFortress
{
    internal class RegistryItemsManager
    {

        public class RegistryKeyItem
        {
            public RegistryKeyItem(string stKey, bool bFilter)
            {
                m_stKey = stKey;
                m_bFilter = bFilter;
            }

            public string m_stKey;
            public bool m_bFilter;
        }

        public static void Save(string stFilename, ArrayList arListKeyItem)
        {
            string stFullFilename = Application.StartupPath + @"\" + stFilename;

            FileInfo fi = new FileInfo(stFullFilename);
            StreamWriter sw = fi.CreateText();

            for (int i = 0; i < arListKeyItem.Count; ++i)
            {
                RegistryKeyItem item = (RegistryKeyItem)arListKeyItem[i];
                // For example, key "Software\Run" with the filter flag set is written as
                // "+.Software\Run".
                string stLine = String.Format("{0}.{1}", item.m_bFilter == true ? "+" : "-", item.m_stKey);
                sw.WriteLine(stLine);
            }

            sw.Close();
        }

        public static bool Load(string stFilename, out ArrayList arrListKeyItem)
        {
            arrListKeyItem = new ArrayList();

            string stFullFilename = Application.StartupPath + @"\" + stFilename;
            FileInfo fi = new FileInfo(stFullFilename);
            // A missing file gives false, with the output list already set to a new empty list.
            if (!fi.Exists)
                return false;

            StreamReader sr = fi.OpenText();
            while (sr.Peek() >= 0)
            {
                StringBuilder sbFileLine = new StringBuilder(sr.ReadLine());
                RegistryKeyItem keyItem = new RegistryKeyItem("", true);
                keyItem.m_bFilter = true;

                // remove + (or -) 
                //     and .
                if (sbFileLine.Length > 2)
                {
                    // Lines of two characters or fewer are kept whole as the key with the flag on.
                    // Any first character other than '-' also leaves the flag on.
                    if (sbFileLine.ToString()[0] == '-')
                        keyItem.m_bFilter = false;
                    // Drops the sign and the separator, so "-.Run" yields key "Run" with the flag
                    // off.
                    sbFileLine.Remove(0, 2);
                }
                keyItem.m_stKey = sbFileLine.ToString();
                arrListKeyItem.Add(keyItem);
            }
            sr.Close();
            return true;
        }

        public static bool LoadForFilter(string stFilename, out ArrayList arrListforFilter)
        {
            arrListforFilter = new ArrayList();

            ArrayList arrListKeyItem;
            if (Load(stFilename, out arrListKeyItem))
            {
                GetItemsForFilter(arrListKeyItem, out arrListforFilter);
                return true;
            }

            // The caller still gets the empty, non-null list created above.
            return false;
        }

        public static void GetItemsForFilter(ArrayList arrListKeyItem, out ArrayList arrListforFilter)
        {
            arrListforFilter = new ArrayList();
            for (int i = 0; i < arrListKeyItem.Count; ++i)
            {
                RegistryKeyItem item = (RegistryKeyItem)arrListKeyItem[i];
                // Only flagged entries pass, and the output holds their key strings, not the
                // items.
                if (item.m_bFilter)
                    arrListforFilter.Add(item.m_stKey);
            }
        }
    }
}
