#region Using Directives
using System;
using System.Windows.Forms;
using WCLPro;

#endregion

namespace WinFortress {
    /// <summary>
    /// Each helper re-invokes itself on the thread that owns crtl when called from another thread,
    /// then does the work there. lv must belong to the same UI thread as crtl.
    /// </summary>
    internal class ListviewManagerThreadSafe {
        // ************************************************************************
        // GetSelectedItem()
        // ************************************************************************
        private delegate int GetSelectedItemCallback(Control ctrl, ListViewPro lv);

        public static int GetSelectedItem(Control crtl, ListViewPro lv) {
            if (crtl.InvokeRequired) {
                GetSelectedItemCallback d = new GetSelectedItemCallback(GetSelectedItem);
                // Invoke blocks until the UI thread runs the call, so the return value is
                // available here. If the UI thread is itself waiting on this thread, both stall.
                return ((int)crtl.Invoke(d, new object[] { crtl, lv }));
            }
            else {
                if ((lv.Items.Count > 0) &&
                    (lv.SelectedItems.Count > 0)) {
                    // Reports only the first selected item; -1 means nothing is selected or the
                    // list is empty.
                    return (lv.SelectedItems[0].Index);
                }
                else {
                    return (-1);
                }
            }
        }

        // ************************************************************************
        // SetSelectedItem()
        // ************************************************************************
        private delegate void SetSelectedItemCallback(Control ctrl, ListViewPro lv, int iIndex);

        public static void SetSelectedItem(Control crtl, ListViewPro lv, int iIndex) {
            if (crtl.InvokeRequired) {
                SetSelectedItemCallback d = new SetSelectedItemCallback(SetSelectedItem);
                crtl.Invoke(d, new object[] { crtl, lv, iIndex });
            }
            else {
                // Out-of-range indexes, including -1 from GetSelectedItem, are ignored. Selecting
                // does not clear other selections in a multi-select list.
                if ((iIndex < lv.Items.Count) && (iIndex >= 0)) {
                    lv.Items[iIndex].Selected = true;
                    lv.EnsureVisible(iIndex);
                }
            }
        }

        // ************************************************************************
        // AddListViewItem()
        // ************************************************************************
        private delegate void AddListViewItemCallback(Control ctrl, ListViewPro lv, ListViewItem lvi);

        public static void AddListViewItem(Control crtl, ListViewPro lv, ListViewItem lvi) {
            if (crtl.InvokeRequired) {
                AddListViewItemCallback d = new AddListViewItemCallback(AddListViewItem);
                crtl.Invoke(d, new object[] { crtl, lv, lvi });
            }
            else {
                lv.Items.Add(lvi);
            }
        }

        // ************************************************************************
        // BeginUpdate()
        // ************************************************************************
        private delegate void BeginUpdateCallback(Control ctrl, ListViewPro lv);

        /// <summary>
        /// Must be paired with EndUpdate, or the list stops repainting.
        /// </summary>
        public static void BeginUpdate(Control crtl, ListViewPro lv) {
            if (crtl.InvokeRequired) {
                BeginUpdateCallback d = new BeginUpdateCallback(BeginUpdate);
                crtl.Invoke(d, new object[] { crtl, lv });
            }
            else {
                lv.BeginUpdate();
            }
        }

        // ************************************************************************
        // EndUpdate()
        // ************************************************************************
        private delegate void EndUpdateCallback(Control ctrl, ListViewPro lv);

        public static void EndUpdate(Control crtl, ListViewPro lv) {
            if (crtl.InvokeRequired) {
                EndUpdateCallback d = new EndUpdateCallback(EndUpdate);
                crtl.Invoke(d, new object[] { crtl, lv });
            }
            else {
                lv.EndUpdate();
            }
        }

        // ************************************************************************
        // Sort()
        // ************************************************************************
        private delegate void SortCallback(Control ctrl, ListViewPro lv);

        public static void Sort(Control crtl, ListViewPro lv) {
            if (crtl.InvokeRequired) {
                SortCallback d = new SortCallback(Sort);
                crtl.Invoke(d, new object[] { crtl, lv });
            }
            else {
                lv.Sort();
            }
        }

        // ************************************************************************
        // ClearItems()
        // ************************************************************************
        private delegate void ClearItemsCallback(Control ctrl, ListViewPro lv);

        public static void ClearItems(Control crtl, ListViewPro lv) {
            if (crtl.InvokeRequired) {
                ClearItemsCallback d = new ClearItemsCallback(ClearItems);
                crtl.Invoke(d, new object[] { crtl, lv });
            }
            else {
                lv.Items.Clear();
            }
        }
    }

}
