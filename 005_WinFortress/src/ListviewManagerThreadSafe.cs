/*
 * Wraps list view reads and edits so that worker threads can call them. Each public static method
 * checks ctrl.InvokeRequired. When it is true, the method calls itself again through ctrl.Invoke
 * with a matching private delegate, so the second pass runs on ctrl's UI thread and does the real
 * work. Invoke is synchronous, so the calling thread waits until the UI thread finishes, and
 * GetSelectedItem gets its result back through the object that Invoke returns. BeginUpdate and
 * EndUpdate forward to the list view methods of the same name, so a caller can bracket a batch of
 * AddListViewItem and Sort calls.
 */
#region Using Directives
using System;
using System.Windows.Forms;
using WCLPro;

#endregion

namespace WinFortress {
    /// <summary>
    /// Each helper re-invokes itself on the thread that owns ctrl when called from another thread,
    /// then does the work there. lv must belong to the same UI thread as ctrl.
    /// </summary>
    internal class ListviewManagerThreadSafe {
        // ************************************************************************
        // GetSelectedItem()
        // ************************************************************************
        private delegate int GetSelectedItemCallback(Control ctrl, ListViewPro lv);

        /// <summary>
        /// Returns the index of the first entry in SelectedItems, or -1 when the list is empty or
        /// nothing is selected; with items 0 to 4 and item 3 selected it returns 3.
        /// </summary>
        public static int GetSelectedItem(Control ctrl, ListViewPro lv) {
            if (ctrl.InvokeRequired) {
                // The delegate points back at this same method, so the marshalled call finds
                // InvokeRequired false and takes the else branch instead of looping.
                GetSelectedItemCallback d = new GetSelectedItemCallback(GetSelectedItem);
                // Invoke hands back the callee's return value boxed as object, so it is unboxed to
                // int here; an exception thrown on the UI thread is rethrown to this caller.
                return ((int)ctrl.Invoke(d, new object[] { ctrl, lv }));
            }
            else {
                if ((lv.Items.Count > 0) &&
                    (lv.SelectedItems.Count > 0)) {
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

        /// <summary>
        /// Selects the item at iIndex and scrolls it into view.
        /// </summary>
        public static void SetSelectedItem(Control ctrl, ListViewPro lv, int iIndex) {
            if (ctrl.InvokeRequired) {
                SetSelectedItemCallback d = new SetSelectedItemCallback(SetSelectedItem);
                ctrl.Invoke(d, new object[] { ctrl, lv, iIndex });
            }
            else {
                // Out-of-range indexes are ignored without error: -1 or 5 in a list of five items
                // changes nothing.
                if ((iIndex < lv.Items.Count) && (iIndex >= 0)) {
                    lv.Items[iIndex].Selected = true;
                    // Scrolls only as far as needed to bring the newly selected row on screen.
                    lv.EnsureVisible(iIndex);
                }
            }
        }

        // ************************************************************************
        // AddListViewItem()
        // ************************************************************************
        private delegate void AddListViewItemCallback(Control ctrl, ListViewPro lv, ListViewItem lvi);

        public static void AddListViewItem(Control ctrl, ListViewPro lv, ListViewItem lvi) {
            if (ctrl.InvokeRequired) {
                AddListViewItemCallback d = new AddListViewItemCallback(AddListViewItem);
                // The caller blocks until the item has been added on the UI thread.
                ctrl.Invoke(d, new object[] { ctrl, lv, lvi });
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
        /// Suspends repainting of lv. Each call needs a matching EndUpdate, made through this class
        /// as well, or lv stays in update mode.
        /// </summary>
        public static void BeginUpdate(Control ctrl, ListViewPro lv) {
            if (ctrl.InvokeRequired) {
                BeginUpdateCallback d = new BeginUpdateCallback(BeginUpdate);
                ctrl.Invoke(d, new object[] { ctrl, lv });
            }
            else {
                lv.BeginUpdate();
            }
        }

        // ************************************************************************
        // EndUpdate()
        // ************************************************************************
        private delegate void EndUpdateCallback(Control ctrl, ListViewPro lv);

        public static void EndUpdate(Control ctrl, ListViewPro lv) {
            if (ctrl.InvokeRequired) {
                EndUpdateCallback d = new EndUpdateCallback(EndUpdate);
                ctrl.Invoke(d, new object[] { ctrl, lv });
            }
            else {
                // Ends the update begun by BeginUpdate so lv repaints once with all changes made
                // in between.
                lv.EndUpdate();
            }
        }

        // ************************************************************************
        // Sort()
        // ************************************************************************
        private delegate void SortCallback(Control ctrl, ListViewPro lv);

        public static void Sort(Control ctrl, ListViewPro lv) {
            if (ctrl.InvokeRequired) {
                SortCallback d = new SortCallback(Sort);
                ctrl.Invoke(d, new object[] { ctrl, lv });
            }
            else {
                // Orders the items with whatever sorter and order lv is set to use; this helper
                // supplies no comparer of its own.
                lv.Sort();
            }
        }

        // ************************************************************************
        // ClearItems()
        // ************************************************************************
        private delegate void ClearItemsCallback(Control ctrl, ListViewPro lv);

        public static void ClearItems(Control ctrl, ListViewPro lv) {
            if (ctrl.InvokeRequired) {
                ClearItemsCallback d = new ClearItemsCallback(ClearItems);
                ctrl.Invoke(d, new object[] { ctrl, lv });
            }
            else {
                // Empties Items only; column headers stay in place.
                lv.Items.Clear();
            }
        }
    }

}
